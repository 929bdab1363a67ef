/*
 * Builds the scenes that the example and tests use: a main camera, a lone ToRagdoll, a
 * SpugeManager over a row of spuges, or a single spuge. Both figure types get the same eleven
 * limbs from AddLimbs, written into their public fields by reflection. A spuge's figure is an
 * empty parent whose child body carries the ToRagdollSpuge, its Animator and AudioSource, while a
 * ToRagdoll and its Animator sit on the figure itself. Prefabs are inactive objects, so only the
 * clones Instantiate makes can be found by name.
 */
using UnityEngine;

// Builds the scene as a Unity scene would: each object's inspector fields are filled while it is
// inactive, then it is activated and its behaviours wake. Missing art is a plain object.
public static class Scene
{
    /// <summary>
    /// Creation order, and so the order in which GetComponentsInChildren returns limb bodies and
    /// joints; the tests' mass and connection arrays follow it.
    /// </summary>
    private static readonly string[] limbs = { "hip", "lThigh", "lKnee", "rThigh", "rKnee", "spine", "head", "lUparm", "lForearm", "rUparm", "rForearm" };

    public static GameObject Make(string name, Transform parent, Vector3 position)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.position = position;
        return gameObject;
    }

    public static Camera_point MakeCamera()
    {
        GameObject camera = Make("Main Camera", null, new Vector3(0f, 2f, -10f));
        camera.AddComponent<Camera>();
        return camera.AddComponent<Camera_point>();
    }

    public static ToRagdoll MakeRagdoll(Vector3 position)
    {
        GameObject figure = Make("Ragdoll", null, position);
        figure.SetActive(false);
        ToRagdoll ragdoll = figure.AddComponent<ToRagdoll>();
        figure.AddComponent<Animator>();
        ragdoll.rootti = figure.transform;
        ragdoll.rbCollider = figure.AddComponent<CapsuleCollider>();
        AddLimbs(ragdoll, position);
        figure.SetActive(true);
        return ragdoll;
    }

    public static SpugeManager MakeManager(int count)
    {
        GameObject gameObject = Make("Spuges", null, new Vector3());
        // Inactive while the row is built, so every spuge wakes only when the root is activated,
        // and the manager's Start waits for the next Time.Step, after every spuge has woken.
        gameObject.SetActive(false);
        SpugeManager manager = gameObject.AddComponent<SpugeManager>();
        for (int i = 0; i < count; i++)
        {
            // Spuges stand 2 apart along x at z 5, so spuge 3 is at (6, 0, 5).
            MakeSpuge("spuge " + i, gameObject.transform, new Vector3(2f * i, 0f, 5f));
        }
        gameObject.SetActive(true);
        return manager;
    }

    public static ToRagdollSpuge MakeSpuge(string name, Transform parent, Vector3 position, bool withBottle = true)
    {
        GameObject figure = Make(name, parent, position);
        figure.SetActive(false);
        GameObject body = Make(name + " body", figure.transform, position);
        body.AddComponent<Animator>();
        body.AddComponent<AudioSource>();
        ToRagdollSpuge spuge = body.AddComponent<ToRagdollSpuge>();
        spuge.rootti = body.transform;
        spuge.clips = new[] { Clip("idle a", 3f), Clip("idle b", 5f) };
        spuge.hits = new[] { Clip("hit a", 0.5f), Clip("hit b", 0.8f) };
        if (withBottle)
        {
            // The bottle sits +0.3 in x and 1 up from the spuge, and the bottle-drop test expects
            // the broken bottle at exactly this position; without withBottle the field stays null.
            spuge.bottle = Make(name + " bottle", body.transform, position + new Vector3(0.3f, 1f, 0f));
        }
        spuge.bottleBreak = Prefab(name + " bottleBreak");
        spuge.bloods = new[] { Prefab(name + " blood"), Prefab(name + " splash") };
        AddLimbs(spuge, position);
        figure.SetActive(true);
        return spuge;
    }

    // Limbs as authored on the rig: a trigger capsule, a body and a joint each.
    private static void AddLimbs(MonoBehaviour figure, Vector3 position)
    {
        foreach (string limb in limbs)
        {
            GameObject part = Make(limb, figure.transform, position + Vector3.up);
            part.AddComponent<CapsuleCollider>().isTrigger = true;
            part.AddComponent<Rigidbody>();
            part.AddComponent<CharacterJoint>();
            // SetValue is called on whatever GetField returns, so each figure type needs a public
            // field named after every limb or this throws.
            figure.GetType().GetField(limb).SetValue(figure, part);
        }
    }

    /// <summary>
    /// Samples are seconds times 44100 at 44100 Hz, so the clip's length comes back as the seconds
    /// given: 0.5 s makes 22050 samples.
    /// </summary>
    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    private static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }
}
