using UnityEngine;
using Xunit;

// Seeds pick the random branch of a lone figure: 0 shows and keeps its bottle, 2 drops it, 3 hides
// it, 9 collapses by itself.
public partial class RagdollTests
{
    /// <summary>
    /// Reseeds immediately before building, since the idle clip and its start time are already
    /// chosen when MakeSpuge returns; with no parent the figure wakes at once.
    /// </summary>
    private static ToRagdollSpuge Spuge(string name, int seed, bool withBottle = true)
    {
        Random.InitState(seed);
        return Scene.MakeSpuge(name, null, new Vector3(0f, 0f, 5f), withBottle);
    }

    private static Vector3 HipVelocity(ToRagdollSpuge spuge) => spuge.hip.GetComponent<Rigidbody>().velocity;

    private static bool Standing(ToRagdollSpuge spuge) => spuge.GetComponent<Animator>().enabled;

    [Fact]
    public void SpugeLoadStripsTheRigAndPlaysARandomClip()
    {
        ToRagdollSpuge spuge = Spuge("load", 0);

        Assert.Empty(spuge.GetComponentsInChildren<CharacterJoint>());
        Rigidbody body = Assert.Single(spuge.GetComponentsInChildren<Rigidbody>());
        Assert.Same(spuge.gameObject, body.gameObject);
        Assert.True(body.isKinematic);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, body.constraints);
        AudioSource audio = spuge.GetComponent<AudioSource>();
        Assert.Contains(audio.clip, spuge.clips);
        Assert.True(audio.isPlaying);
        Assert.InRange(audio.time, 0f, audio.clip.length);
    }

    [Fact]
    public void SpugeEnableSetsOneAnimationAndShowsOrHidesTheBottle()
    {
        ToRagdollSpuge shown = Spuge("shown", 0);
        ToRagdollSpuge hidden = Spuge("hidden", 3);
        // Five seconds passes the two-to-four-second window in which seeds 2 and 9 act, so seeds 0
        // and 3 are shown to neither fall nor drop.
        Time.Step(5f);

        Assert.True(shown.bottle.activeSelf);
        Assert.False(hidden.bottle.activeSelf);
        Assert.True(Standing(shown) && Standing(hidden));
        Assert.Null(GameObject.Find("shown bottleBreak(Clone)"));
        Assert.Single(new[] { "first", "sec", "third", "fourth" }, shown.GetComponent<Animator>().GetBool);

        AudioSource audio = shown.GetComponent<AudioSource>();
        // Stopping the audio, then deactivating and reactivating the body, sends OnDisable and
        // OnEnable; the spuge is expected to start its audio again.
        audio.Stop();
        shown.gameObject.SetActive(false);
        shown.gameObject.SetActive(true);
        Assert.True(audio.isPlaying);
    }

    [Fact]
    public void SpugeReleasePushesTheRagdollAwayAndBleeds()
    {
        ToRagdollSpuge spuge = Spuge("hit", 0);
        spuge.Release(new Vector3(0f, 3f, 0f));

        Assert.False(Standing(spuge));
        AudioSource audio = spuge.GetComponent<AudioSource>();
        Assert.False(audio.isPlaying);
        Assert.Contains(audio.lastOneShot, spuge.hits);
        Assert.Null(spuge.GetComponent<Rigidbody>());
        // The masses keep the ratio 1 : 0.6 : 0.4 for hip and spine, thighs and knees, head and
        // arms: 0.6 × 7.9 = 4.74 and 0.4 × 7.9 = 3.16.
        Assert.Equal(new[] { 7.9, 4.74, 4.74, 4.74, 4.74, 7.9, 3.16, 3.16, 3.16, 3.16, 3.16 }, Masses(spuge));
        Assert.All(spuge.GetComponentsInChildren<Rigidbody>(), b => Assert.Equal(0.06f, b.drag));
        Assert.Equal(connectedTo, Connections(spuge));
        Assert.True((HipVelocity(spuge) - new Vector3(0f, 0f, 450f / 7.9f)).magnitude < 1E-03f);
        Assert.Equal(1.4f, GameObject.Find("hit blood(Clone)").transform.position.y, 4);
        // The second blood prefab appears between 0.3 and 0.4 s after the hit, lower than the
        // first one's height of 1.4.
        Time.Step(0.3f);
        Assert.Null(GameObject.Find("hit splash(Clone)"));
        Time.Step(0.1f);
        Assert.Equal(1.3f, GameObject.Find("hit splash(Clone)").transform.position.y, 4);

        ToRagdollSpuge blasted = Spuge("blasted", 0);
        blasted.Explode(new Vector3(0f, 0f, 4f));
        // Explode pushes harder than Release on the same 7.9 hip: 700/7.9, about 88.61, against
        // 450/7.9.
        Assert.True((HipVelocity(blasted) - new Vector3(0f, 0f, 700f / 7.9f)).magnitude < 1E-03f);
    }

    [Fact]
    public void SpugeSecondReleaseOrExplodeDoesNothing()
    {
        ToRagdollSpuge hit = Spuge("twice hit", 0);
        hit.Release(new Vector3());
        Vector3 velocity = HipVelocity(hit);
        hit.Release(new Vector3(0f, 0f, 10f));
        hit.Explode(new Vector3(0f, 0f, 10f));
        Assert.Equal(velocity, HipVelocity(hit));

        ToRagdollSpuge blasted = Spuge("twice blasted", 0);
        blasted.Explode(new Vector3());
        velocity = HipVelocity(blasted);
        blasted.Explode(new Vector3(0f, 0f, 10f));
        Assert.Equal(velocity, HipVelocity(blasted));
    }

    [Fact]
    public void SpugeSelfDropCollapsesAfterTwoToFourSecondsAndDropsTheBottle()
    {
        ToRagdollSpuge spuge = Spuge("self", 9);
        // Still standing at 1.9 s and fallen by 4.1 s, which brackets the window in the test's
        // name.
        Time.Step(1.9f);
        Assert.True(Standing(spuge));
        Assert.True(spuge.bottle.activeSelf);

        Time.Step(2.2f);
        Assert.False(Standing(spuge));
        // A speed of 50/7.9, about 6.33, means the collapse applies an impulse of 50 to the hip.
        Assert.Equal(50f / 7.9f, HipVelocity(spuge).magnitude, 3);
        Assert.False(spuge.bottle.activeSelf);
        Assert.NotNull(GameObject.Find("self bottleBreak(Clone)"));
    }

    [Fact]
    public void SpugeBottleDropBreaksTheBottleWhereItWas()
    {
        ToRagdollSpuge spuge = Spuge("dropper", 2);
        Time.Step(1.9f);
        Assert.True(spuge.bottle.activeSelf);

        Time.Step(2.2f);
        Assert.False(spuge.bottle.activeSelf);
        Assert.Equal(spuge.bottle.transform.position, GameObject.Find("dropper bottleBreak(Clone)").transform.position);
        Assert.True(Standing(spuge));
    }

    [Fact]
    public void SpugeWithoutBottleOrBloodsStillFalls()
    {
        ToRagdollSpuge dropping = Spuge("bottleless self", 9, false);
        ToRagdollSpuge bloodless = Spuge("bloodless", 0, false);
        bloodless.bloods = new GameObject[0];
        bloodless.Release(new Vector3());
        Time.Step(5f);

        Assert.False(Standing(dropping));
        Assert.Null(GameObject.Find("bottleless self bottleBreak(Clone)"));
        Assert.Null(GameObject.Find("bloodless blood(Clone)"));
    }

    [Fact]
    public void SpugeLeavesOnlyWhenDisabledAfterRagdollAndStopsWaiting()
    {
        SpugeManager manager = Scene.MakeManager(2);
        // Step(0) runs the pending Starts, so the manager fills its list, without moving game time
        // on.
        Time.Step(0f);
        ToRagdollSpuge[] spuges = manager.GetComponentsInChildren<ToRagdollSpuge>();
        GameObject downFigure = spuges[0].transform.parent.gameObject;
        GameObject idleFigure = spuges[1].transform.parent.gameObject;
        Assert.Equal(new[] { downFigure, idleFigure }, manager.spuges);

        spuges[0].Release(new Vector3());
        // Deactivating the downed body takes its figure off the list and destroys it, so its
        // implicit bool is false; the idle one stays listed and alive.
        spuges[0].gameObject.SetActive(false);
        spuges[1].gameObject.SetActive(false);
        Assert.Equal(new[] { idleFigure }, manager.spuges);
        Assert.False(downFigure);
        Assert.True(idleFigure);

        ToRagdollSpuge waiting = Spuge("waiting", 2);
        // Deactivated before the seed-2 drop falls due, so five seconds later the bottle must
        // still show and no broken bottle may exist.
        waiting.gameObject.SetActive(false);
        Time.Step(5f);
        Assert.True(waiting.bottle.activeSelf);
        Assert.Null(GameObject.Find("waiting bottleBreak(Clone)"));
    }
}
