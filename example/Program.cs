using System;
using System.Linq;
using UnityEngine;

// Plays Unity's part: builds the scene, steps game time and makes the calls the rest of the game would.
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            // int.Parse throws on a non-numeric argument; with no argument Random keeps its
            // unseeded source, so which spuges fall or drop bottles can vary between runs.
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }
        Camera_point cameraPoint = Scene.MakeCamera();
        BalanceControl balance = Scene.Make("Balance", null, new Vector3()).AddComponent<BalanceControl>();
        // Set to 1 so the first ToRagdoll.Explode below runs with a non-negative balance, which
        // the tests expect to leave the camera and time scale alone.
        balance.balance = 1f;

        ToRagdoll ragdoll = Scene.MakeRagdoll(new Vector3());
        Rigidbody own = ragdoll.GetComponent<Rigidbody>();
        Console.WriteLine($"ToRagdoll loaded: {ragdoll.GetComponentsInChildren<Rigidbody>().Length} body, {ragdoll.GetComponentsInChildren<CharacterJoint>().Length} joints; mass {own.mass}, {own.constraints}");

        SpugeManager manager = Scene.MakeManager(8);
        ToRagdollSpuge[] spuges = manager.GetComponentsInChildren<ToRagdollSpuge>();
        foreach (ToRagdollSpuge spuge in spuges)
        {
            AudioSource audio = spuge.GetComponent<AudioSource>();
            // First throws if none of the four animation bools is set; the tests expect exactly
            // one of them to be true.
            string anim = new[] { "first", "sec", "third", "fourth" }.First(spuge.GetComponent<Animator>().GetBool);
            Console.WriteLine($"{Name(spuge)}: idle '{audio.clip.name}' from {audio.time:F2} s, {anim}, bottle {(spuge.bottle.activeSelf ? "shown" : "hidden")}");
        }

        Time.Step(5f);
        foreach (ToRagdollSpuge spuge in spuges)
        {
            bool down = Down(spuge);
            bool dropped = GameObject.Find(spuge.bottleBreak.name + "(Clone)");
            if (down || dropped)
            {
                Console.WriteLine($"after 5 s, {Name(spuge)}: {(down ? "collapsed by itself" : "still standing")}{(dropped ? ", bottle dropped and broken" : "")}");
            }
        }

        // Indexing throws if fewer than two spuges still stand after the five seconds, and that
        // depends on the seed.
        ToRagdollSpuge[] standing = spuges.Where(s => !Down(s)).ToArray();
        ToRagdollSpuge hit = standing[0];
        // The hit point shares the spuge's x but lies at z 0, in front of the spuge at z 5, so the
        // push runs along +z as in the Release test.
        Rigidbody hip = Hit(hit, () => hit.Release(new Vector3(hit.transform.position.x, 0f, 0f)), "hit (Release) from the front");
        // 0.4 s because the tests find the second blood prefab's clone only after more than 0.3 s.
        Time.Step(0.4f);
        Console.WriteLine($"  0.4 s later: '{hit.bloods[1].name}' {(GameObject.Find(hit.bloods[1].name + "(Clone)") ? "spawned" : "missing")}");
        hit.Release(new Vector3(10f, 0f, 0f));
        Console.WriteLine($"  a second hit changes nothing: hip velocity {hip.velocity}");
        ToRagdollSpuge blasted = standing[1];
        Hit(blasted, () => blasted.Explode(blasted.hip.transform.position + new Vector3(-1f, 0f, 0f)), "Explode from the left");

        ragdoll.Explode(new Vector3(0f, 0f, -1f));
        Console.WriteLine($"ToRagdoll.Explode with balance 1: camera told {cameraPoint.exploded}, time scale {Time.timeScale}");
        ragdoll.Release();
        balance.balance = -1f;
        ragdoll.Explode(new Vector3(0f, 0f, -1f));
        Rigidbody[] bodies = ragdoll.GetComponentsInChildren<Rigidbody>();
        Console.WriteLine($"ToRagdoll released, then Explode with balance -1: {bodies.Length} bodies ({string.Join(" ", bodies.Select(b => b.mass.ToString("0.##")))}), {ragdoll.GetComponentsInChildren<CharacterJoint>().Length} joints, "
            + $"time scale {Time.timeScale}, fixed step {Time.fixedDeltaTime}, camera told {cameraPoint.exploded}, head velocity {ragdoll.head.GetComponent<Rigidbody>().velocity}");

        Console.WriteLine($"manager lists {manager.spuges.Count} spuges");
        // Only downed spuges are deactivated; the tests expect that to drop the figure from the
        // manager's list, while a standing spuge that is deactivated stays listed.
        foreach (ToRagdollSpuge spuge in spuges.Where(Down))
        {
            spuge.gameObject.SetActive(false);
        }
        Console.WriteLine($"downed spuges disabled: manager lists {manager.spuges.Count}: {string.Join(", ", manager.spuges.Select(s => s.name))}");
    }

    private static string Name(ToRagdollSpuge spuge) => spuge.transform.parent.gameObject.name;

    /// <summary>
    /// A spuge counts as down once its Animator is disabled, which Release and the self-collapse
    /// both do in the tests.
    /// </summary>
    private static bool Down(ToRagdollSpuge spuge) => !spuge.GetComponent<Animator>().enabled;

    /// <summary>
    /// Returns the hip body so the caller can later check that a repeated hit leaves its velocity
    /// as it was.
    /// </summary>
    private static Rigidbody Hit(ToRagdollSpuge spuge, Action call, string how)
    {
        call();
        Rigidbody hip = spuge.hip.GetComponent<Rigidbody>();
        bool blood = GameObject.Find(spuge.bloods[0].name + "(Clone)");
        Console.WriteLine($"{Name(spuge)} {how}: hip velocity {hip.velocity}, sound '{spuge.GetComponent<AudioSource>().lastOneShot.name}', blood {(blood ? "spawned" : "missing")}");
        return hip;
    }
}
