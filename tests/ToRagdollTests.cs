/*
 * Tests ToRagdoll alone: the single heavy body left after loading, the jointed, limited ragdoll
 * that Release builds, and Explode, which depends on BalanceControl's balance and tells the
 * camera. It also holds the limb-order expectations and helpers that the spuge tests use.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// One class over both files: the scenes share the engine stand-in's static time, so tests run one at a time.
public partial class RagdollTests
{
    /// <summary>
    /// Each joint's connected body in limb order: knees hang from thighs, thighs and spine from
    /// hip, head and upper arms from spine, forearms from upper arms; hip has no joint, so ten
    /// entries.
    /// </summary>
    private static readonly string[] connectedTo = { "hip", "lThigh", "hip", "rThigh", "hip", "spine", "spine", "lUparm", "spine", "rUparm" };

    /// <summary>
    /// xUnit makes a new instance per test, so this resets the static time scale that an earlier
    /// Explode may have lowered to 0.3.
    /// </summary>
    public RagdollTests()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Rounded to two places because a float mass such as 7.9f widens to a double like 7.900000095
    /// that would not equal the expected literal.
    /// </summary>
    private static double[] Masses(MonoBehaviour figure) => figure.GetComponentsInChildren<Rigidbody>().Select(b => Math.Round(b.mass, 2)).ToArray();

    private static string[] Connections(MonoBehaviour figure) => figure.GetComponentsInChildren<CharacterJoint>().Select(j => j.connectedBody.gameObject.name).ToArray();

    private static float[] Limits(GameObject limb)
    {
        CharacterJoint joint = limb.GetComponent<CharacterJoint>();
        return new[] { joint.lowTwistLimit.limit, joint.highTwistLimit.limit, joint.swing1Limit.limit, joint.swing2Limit.limit };
    }

    [Fact]
    public void RagdollLoadStripsTheRigAndAddsOneHeavyBody()
    {
        ToRagdoll ragdoll = Scene.MakeRagdoll(new Vector3());

        Assert.Empty(ragdoll.GetComponentsInChildren<CharacterJoint>());
        Rigidbody body = Assert.Single(ragdoll.GetComponentsInChildren<Rigidbody>());
        Assert.Same(ragdoll.gameObject, body.gameObject);
        Assert.Equal(999f, body.mass);
        Assert.Equal(0f, body.drag);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, body.constraints);
    }

    [Fact]
    public void RagdollReleaseBuildsTheLimitedRagdoll()
    {
        ToRagdoll ragdoll = Scene.MakeRagdoll(new Vector3());
        ragdoll.Release();

        Assert.False(ragdoll.GetComponent<Animator>().enabled);
        Assert.False(ragdoll.rbCollider.enabled);
        Assert.Null(ragdoll.GetComponent<Rigidbody>());
        Assert.Equal(new[] { 7.8, 4.68, 4.68, 4.68, 4.68, 7.8, 3.12, 3.12, 3.12, 3.12, 3.12 }, Masses(ragdoll));
        Assert.All(ragdoll.GetComponentsInChildren<Rigidbody>(), b =>
        {
            Assert.Equal(CollisionDetectionMode.ContinuousDynamic, b.collisionDetectionMode);
            Assert.False(b.GetComponent<Collider>().isTrigger);
        });
        Assert.Equal(connectedTo, Connections(ragdoll));
        // Knees bend one way through 80 degrees and forearms through 90, while spine and head also
        // get swing limits.
        Assert.Equal(new[] { -80f, 0f, 0f, 0f }, Limits(ragdoll.lKnee));
        Assert.Equal(new[] { -80f, 0f, 0f, 0f }, Limits(ragdoll.rKnee));
        Assert.Equal(new[] { -20f, 20f, 10f, 0f }, Limits(ragdoll.spine));
        Assert.Equal(new[] { -90f, 0f, 0f, 0f }, Limits(ragdoll.lForearm));
        Assert.Equal(new[] { -90f, 0f, 0f, 0f }, Limits(ragdoll.rForearm));
        Assert.Equal(new[] { -40f, 25f, 25f, 0f }, Limits(ragdoll.head));
        Assert.Equal(new Vector3(-0.1101874f, -0.07192749f, -0.002135926f), ragdoll.lThigh.GetComponent<CharacterJoint>().connectedAnchor);
    }

    [Fact]
    public void RagdollExplodeActsOnlyBelowZeroBalanceAndOnce()
    {
        Camera_point cameraPoint = Scene.MakeCamera();
        BalanceControl balance = Scene.Make("Balance", null, new Vector3()).AddComponent<BalanceControl>();
        ToRagdoll ragdoll = Scene.MakeRagdoll(new Vector3(0f, 0f, 1f));
        ragdoll.Release();
        Rigidbody[] bodies = ragdoll.GetComponentsInChildren<Rigidbody>();

        // The new BalanceControl woke at once because its object is active, became Instance, and
        // holds balance 0, which must leave everything untouched.
        ragdoll.Explode(new Vector3());
        Assert.False(cameraPoint.exploded);
        Assert.Equal(1f, Time.timeScale);
        Assert.All(bodies, b => Assert.Equal(new Vector3(), b.velocity));

        balance.balance = -1f;
        ragdoll.Explode(new Vector3());
        Assert.True(cameraPoint.exploded);
        // The fixed step scales with the time scale: 0.02 × 0.3 = 0.006.
        Assert.Equal(0.3f, Time.timeScale);
        Assert.Equal(0.006f, Time.fixedDeltaTime);
        // Limbs sit at (0, 1, 1) and the blast at the origin, so every body, light or heavy, gets
        // speed 10 along (0, 1, 1)/√2; since AddForce divides by mass, the force must grow with
        // each body's mass.
        Vector3 away = new Vector3(0f, 1f, 1f) * (10f / (float)Math.Sqrt(2));
        Assert.All(bodies, b => Assert.True((b.velocity - away).magnitude < 1E-04f));

        ragdoll.Explode(new Vector3(5f, 0f, 0f));
        Assert.All(bodies, b => Assert.True((b.velocity - away).magnitude < 1E-04f));
    }
}
