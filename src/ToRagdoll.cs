/*
 * Turns an animated character into a physics ragdoll on demand. Awake strips every child
 * CharacterJoint and Rigidbody and leaves one heavy, rotation-frozen Rigidbody on the root.
 * Release then disables the Animator on rootti and the capsule collider and calls CreateRagdoll,
 * which swaps that root body for a jointed chain: hip to thighs to knees, hip to spine, and spine
 * to head and upper arms, with each upper arm leading to its forearm. Explode runs once, and only
 * while BalanceControl's balance is negative: it slows time and throws every Rigidbody under the
 * object away from a point. Its push reaches the limbs only if Release ran first, because until
 * then the root body is the only one left.
 */
using UnityEngine;

public class ToRagdoll : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake with every child Rigidbody so they can be destroyed, then refilled by
    /// Explode with whatever bodies exist at that time.
    /// </summary>
    private Rigidbody[] bodies;

    private CharacterJoint[] joints;

    public Transform rootti;

    public bool isNPC;

    public CapsuleCollider rbCollider;

    /// <summary>
    /// Set by the first Explode that passes its balance check; later calls then do nothing.
    /// </summary>
    private bool exploded;

    public GameObject hip;

    public GameObject lThigh;

    public GameObject lKnee;

    public GameObject rThigh;

    public GameObject rKnee;

    public GameObject spine;

    public GameObject head;

    public GameObject lUparm;

    public GameObject lForearm;

    public GameObject rUparm;

    public GameObject rForearm;

    /// <summary>
    /// Private and never assigned in this class, so every limb body gets a drag of 0.
    /// </summary>
    private float drag;

    /// <summary>
    /// Base mass for hip and spine; thighs and knees get 0.6 of it and head and arms 0.4, so with
    /// 7.8 that is 4.68 and 3.12.
    /// </summary>
    public float mass = 7.8f;

    /// <summary>
    /// GetComponentsInChildren also returns components on this object itself. Destroy takes effect
    /// at the end of the frame, so the old joints and bodies are gone before the next physics step.
    /// The new root body then moves the whole character as one piece, and mass 999 with frozen
    /// rotation keeps it upright and hard to push.
    /// </summary>
    private void Awake()
    {
        joints = GetComponentsInChildren<CharacterJoint>();
        bodies = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < joints.Length; i++)
        {
            Destroy(joints[i]);
        }
        foreach (Rigidbody body in bodies)
        {
            Destroy(body);
        }
        Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        rigidbody.mass = 999f;
        rigidbody.drag = 0f;
    }

    /// <summary>
    /// Needs an Animator on rootti; turning it off stops animation from overwriting the bone
    /// transforms the ragdoll will drive. rbCollider is optional and, when set, is disabled before
    /// the limb bodies are created.
    /// </summary>
    public void Release()
    {
        rootti.GetComponent<Animator>().enabled = false;
        if (rbCollider)
        {
            rbCollider.enabled = false;
        }
        CreateRagdoll();
    }

    /// <summary>
    /// Needs BalanceControl.Instance and a Camera_point on the main camera.
    /// </summary>
    public void Explode(Vector3 pos)
    {
        if (!exploded && BalanceControl.Instance.balance < 0f)
        {
            // Collected again because Awake's list refers to destroyed bodies and CreateRagdoll
            // added new ones.
            bodies = GetComponentsInChildren<Rigidbody>();
            Camera.main.GetComponent<Camera_point>().Exploded();
            // Neither value is restored in this class. 0.006 is 0.02 × 0.3, so at a time scale of
            // 0.3 physics still steps about every 0.02 real seconds.
            Time.timeScale = 0.3f;
            Time.fixedDeltaTime = 0.006f;
            exploded = true;
            foreach (Rigidbody body in bodies)
            {
                // Every body gets the same velocity of speed 10, aimed from pos toward the root
                // with an upward tilt. Example: root at (0,0,0) and pos (3,0,4) give (-3,0,-4);
                // adding up gives (-3,1,-4), of length about 5.10, so the velocity is about
                // (-5.88, 1.96, -7.84). If pos is exactly one unit above the root, the sum is
                // zero, normalizes to zero, and nothing moves.
                body.velocity = (transform.position - pos + Vector3.up * 1f).normalized * 10f;
            }
        }
    }

    private void CreateRagdoll()
    {
        // Removes the root body added in Awake; the limb bodies below take over.
        Destroy(GetComponent<Rigidbody>());
        // Each bone must already carry a Collider, since isTrigger is set without a null check;
        // the colliders are made solid here so the limbs collide once they have bodies.
        Rigidbody hipRB = hip.AddComponent<Rigidbody>();
        hipRB.mass = mass;
        hipRB.drag = drag;
        // ContinuousDynamic lets fast-moving limbs detect collisions between physics steps instead
        // of passing through thin colliders.
        hipRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        hipRB.GetComponent<Collider>().isTrigger = false;
        // Limits left at the default value of zero (lockedLimit) lock that axis;
        // the others are degrees.
        SoftJointLimit lockedLimit = new SoftJointLimit();
        SoftJointLimit kneeLimit = new SoftJointLimit();
        SoftJointLimit spineHighLimit = new SoftJointLimit();
        SoftJointLimit spineLowLimit = new SoftJointLimit();
        SoftJointLimit spineSwingLimit = new SoftJointLimit();
        SoftJointLimit forearmLimit = new SoftJointLimit();
        SoftJointLimit headLowLimit = new SoftJointLimit();
        SoftJointLimit headHighLimit = new SoftJointLimit();
        // Knees and forearms get a negative low-twist limit while their high twist is locked, so
        // they bend one way only, by up to 80 and 90 degrees.
        kneeLimit.limit = -80f;
        spineLowLimit.limit = -20f;
        spineHighLimit.limit = 20f;
        spineSwingLimit.limit = 10f;
        forearmLimit.limit = -90f;
        headLowLimit.limit = -40f;
        headHighLimit.limit = 25f;
        // Legs twist about -X and spine and head about +X, all swinging about Z. The arms below
        // twist about -Z, with mirrored swing axes: +X on the left, -X on the right.
        Vector3 axis = new Vector3(-1f, 0f, 0f);
        Vector3 swingAxis = new Vector3(0f, 0f, 1f);
        // Thighs and upper arms get no limit assignments, so they keep the CharacterJoint's own
        // default limits.
        Rigidbody lThighRB = lThigh.AddComponent<Rigidbody>();
        lThighRB.mass = mass * 0.6f;
        CharacterJoint lThighCJ = lThigh.AddComponent<CharacterJoint>();
        lThighCJ.connectedBody = hipRB;
        // Projection pulls a body back into place when the joint drifts beyond its tolerance,
        // which keeps the chain from stretching under large forces.
        lThighCJ.enableProjection = true;
        lThighCJ.enablePreprocessing = false;
        lThighRB.drag = drag;
        lThighRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        lThighRB.GetComponent<Collider>().isTrigger = false;
        lThighCJ.axis = axis;
        lThighCJ.swingAxis = swingAxis;
        // Fixed anchor point for the left hip joint, given in the hip body's local space.
        lThighCJ.connectedAnchor = new Vector3(-0.1101874f, -0.07192749f, -0.002135926f);
        Rigidbody lKneeRB = lKnee.AddComponent<Rigidbody>();
        lKneeRB.mass = mass * 0.6f;
        CharacterJoint lKneeCJ = lKnee.AddComponent<CharacterJoint>();
        lKneeCJ.connectedBody = lThighRB;
        lKneeCJ.enableProjection = true;
        lKneeCJ.enablePreprocessing = false;
        lKneeCJ.lowTwistLimit = kneeLimit;
        lKneeCJ.highTwistLimit = lockedLimit;
        lKneeCJ.swing1Limit = lockedLimit;
        lKneeCJ.swing2Limit = lockedLimit;
        lKneeCJ.axis = axis;
        lKneeCJ.swingAxis = swingAxis;
        lKneeRB.drag = drag;
        lKneeRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        lKneeRB.GetComponent<Collider>().isTrigger = false;
        Rigidbody rThighRB = rThigh.AddComponent<Rigidbody>();
        rThighRB.mass = mass * 0.6f;
        CharacterJoint rThighCJ = rThigh.AddComponent<CharacterJoint>();
        rThighCJ.connectedBody = hipRB;
        rThighCJ.enableProjection = true;
        rThighCJ.enablePreprocessing = false;
        rThighRB.drag = drag;
        rThighRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rThighRB.GetComponent<Collider>().isTrigger = false;
        rThighCJ.axis = axis;
        rThighCJ.swingAxis = swingAxis;
        Rigidbody rKneeRB = rKnee.AddComponent<Rigidbody>();
        rKneeRB.mass = mass * 0.6f;
        CharacterJoint rKneeCJ = rKnee.AddComponent<CharacterJoint>();
        rKneeCJ.connectedBody = rThighRB;
        rKneeCJ.enableProjection = true;
        rKneeCJ.enablePreprocessing = false;
        rKneeCJ.lowTwistLimit = kneeLimit;
        rKneeCJ.highTwistLimit = lockedLimit;
        rKneeCJ.swing1Limit = lockedLimit;
        rKneeCJ.swing2Limit = lockedLimit;
        rKneeRB.drag = drag;
        rKneeRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rKneeRB.GetComponent<Collider>().isTrigger = false;
        rKneeCJ.axis = axis;
        rKneeCJ.swingAxis = swingAxis;
        Rigidbody spineRB = spine.AddComponent<Rigidbody>();
        spineRB.mass = mass;
        CharacterJoint spineCJ = spine.AddComponent<CharacterJoint>();
        spineCJ.connectedBody = hipRB;
        spineCJ.enableProjection = true;
        spineCJ.enablePreprocessing = false;
        // The spine twists up to 20 degrees each way and swings up to 10 about swing1; swing2 is
        // locked.
        spineCJ.lowTwistLimit = spineLowLimit;
        spineCJ.highTwistLimit = spineHighLimit;
        spineCJ.swing1Limit = spineSwingLimit;
        spineCJ.swing2Limit = lockedLimit;
        spineRB.drag = drag;
        spineRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        spineRB.GetComponent<Collider>().isTrigger = false;
        spineCJ.swingAxis = swingAxis;
        spineCJ.axis = new Vector3(1f, 0f, 0f);
        Rigidbody headRB = head.AddComponent<Rigidbody>();
        headRB.mass = mass * 0.4f;
        CharacterJoint headCJ = head.AddComponent<CharacterJoint>();
        headCJ.connectedBody = spineRB;
        headCJ.enableProjection = true;
        headCJ.enablePreprocessing = false;
        // The head twists from -40 to 25 degrees and reuses the 25-degree limit for swing1.
        headCJ.lowTwistLimit = headLowLimit;
        headCJ.highTwistLimit = headHighLimit;
        headCJ.swing1Limit = headHighLimit;
        headCJ.swing2Limit = lockedLimit;
        headRB.drag = drag;
        headRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        headRB.GetComponent<Collider>().isTrigger = false;
        headCJ.axis = new Vector3(1f, 0f, 0f);
        headCJ.swingAxis = swingAxis;
        Rigidbody lUparmRB = lUparm.AddComponent<Rigidbody>();
        lUparmRB.mass = mass * 0.4f;
        CharacterJoint lUparmCJ = lUparm.AddComponent<CharacterJoint>();
        lUparmCJ.connectedBody = spineRB;
        lUparmCJ.enableProjection = true;
        lUparmCJ.enablePreprocessing = false;
        lUparmRB.drag = drag;
        lUparmRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        lUparmRB.GetComponent<Collider>().isTrigger = false;
        lUparmCJ.axis = new Vector3(0f, 0f, -1f);
        lUparmCJ.swingAxis = new Vector3(1f, 0f, 0f);
        Rigidbody lForearmRB = lForearm.AddComponent<Rigidbody>();
        lForearmRB.mass = mass * 0.4f;
        CharacterJoint lForearmCJ = lForearm.AddComponent<CharacterJoint>();
        lForearmCJ.connectedBody = lUparmRB;
        lForearmCJ.enableProjection = true;
        lForearmCJ.enablePreprocessing = false;
        lForearmCJ.lowTwistLimit = forearmLimit;
        lForearmCJ.highTwistLimit = lockedLimit;
        lForearmCJ.swing1Limit = lockedLimit;
        lForearmCJ.swing2Limit = lockedLimit;
        lForearmRB.drag = drag;
        lForearmRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        lForearmRB.GetComponent<Collider>().isTrigger = false;
        lForearmCJ.axis = new Vector3(0f, 0f, -1f);
        lForearmCJ.swingAxis = new Vector3(1f, 0f, 0f);
        Rigidbody rUparmRB = rUparm.AddComponent<Rigidbody>();
        rUparmRB.mass = mass * 0.4f;
        CharacterJoint rUparmCJ = rUparm.AddComponent<CharacterJoint>();
        rUparmCJ.connectedBody = spineRB;
        rUparmCJ.enableProjection = true;
        rUparmCJ.enablePreprocessing = false;
        rUparmRB.drag = drag;
        rUparmRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rUparmRB.GetComponent<Collider>().isTrigger = false;
        rUparmCJ.axis = new Vector3(0f, 0f, -1f);
        rUparmCJ.swingAxis = new Vector3(-1f, 0f, 0f);
        Rigidbody rForearmRB = rForearm.AddComponent<Rigidbody>();
        rForearmRB.mass = mass * 0.4f;
        CharacterJoint rForearmCJ = rForearm.AddComponent<CharacterJoint>();
        rForearmCJ.connectedBody = rUparmRB;
        rForearmCJ.enableProjection = true;
        rForearmCJ.enablePreprocessing = false;
        rForearmCJ.lowTwistLimit = forearmLimit;
        rForearmCJ.highTwistLimit = lockedLimit;
        rForearmCJ.swing1Limit = lockedLimit;
        rForearmCJ.swing2Limit = lockedLimit;
        rForearmRB.drag = drag;
        rForearmRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rForearmRB.GetComponent<Collider>().isTrigger = false;
        rForearmCJ.axis = new Vector3(0f, 0f, -1f);
        rForearmCJ.swingAxis = new Vector3(-1f, 0f, 0f);
    }
}
