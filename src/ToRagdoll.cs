using UnityEngine;

public class ToRagdoll : MonoBehaviour
{
    private Rigidbody[] bodies;

    private CharacterJoint[] joints;

    public Transform rootti;

    public bool isNPC;

    public CapsuleCollider rbCollider;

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

    private float drag;

    public float mass = 7.8f;

    private void Awake()
    {
        // Joints and bodies authored on the rig are stripped at start, so the figure stays
        // animated; CreateRagdoll rebuilds them in code later.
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
        // One heavy, rotation-locked body stands in for the whole figure while it is animated, so
        // pushes barely move it and it cannot tip over.
        Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        rigidbody.mass = 999f;
        rigidbody.drag = 0f;
    }

    public void Release()
    {
        // The Animator must be off before the ragdoll is built, or it would keep posing the bones
        // against the physics.
        rootti.GetComponent<Animator>().enabled = false;
        if (rbCollider)
        {
            // The standing capsule is turned off so it does not collide with the new limb
            // colliders.
            rbCollider.enabled = false;
        }
        CreateRagdoll();
    }

    public void Explode(Vector3 pos)
    {
        if (!exploded && BalanceControl.Instance.balance < 0f)
        {
            // Bodies is re-read here because Awake destroyed the original limb bodies; after
            // Release it holds the ragdoll parts, before Release it holds only the single
            // rotation-locked body.
            bodies = GetComponentsInChildren<Rigidbody>();
            // Explode only acts once per figure, and only while the shared balance is below zero;
            // otherwise repeated or early calls do nothing.
            Camera.main.GetComponent<Camera_point>().Exploded();
            // Slow motion: time runs at 0.3x and the physics step shrinks to 0.006 s so fast
            // ragdoll motion stays stable; nothing in this class restores either value.
            Time.timeScale = 0.3f;
            Time.fixedDeltaTime = 0.006f;
            exploded = true;
            foreach (Rigidbody body in bodies)
            {
                // Every body gets the same velocity, 10 units/s away from pos with one unit of
                // upward lift added before normalizing. Example: pos one unit behind on the ground
                // gives (0,1,1)/√2·10, roughly 7.07 up and 7.07 away.
                body.velocity = (transform.position - pos + Vector3.up * 1f).normalized * 10f;
            }
        }
    }

    private void CreateRagdoll()
    {
        Destroy(GetComponent<Rigidbody>());
        // Every limb named in the inspector must be assigned and carry a Collider, or the
        // GetComponent calls below fail.
        Rigidbody rigidbody = hip.AddComponent<Rigidbody>();
        rigidbody.mass = mass;
        rigidbody.drag = drag;
        rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody.GetComponent<Collider>().isTrigger = false;
        // Limits left at the default value of zero (softJointLimit, the first one) lock that axis;
        // the others are degrees.
        SoftJointLimit softJointLimit = new SoftJointLimit();
        SoftJointLimit softJointLimit2 = new SoftJointLimit();
        SoftJointLimit softJointLimit3 = new SoftJointLimit();
        SoftJointLimit softJointLimit4 = new SoftJointLimit();
        SoftJointLimit softJointLimit5 = new SoftJointLimit();
        SoftJointLimit softJointLimit6 = new SoftJointLimit();
        SoftJointLimit softJointLimit7 = new SoftJointLimit();
        SoftJointLimit softJointLimit8 = new SoftJointLimit();
        // Knees bend one way only, up to 80 degrees.
        softJointLimit2.limit = -80f;
        softJointLimit4.limit = -20f;
        // The spine twists 20 degrees each way.
        softJointLimit3.limit = 20f;
        softJointLimit5.limit = 10f;
        // Forearms bend one way, up to 90 degrees.
        softJointLimit6.limit = -90f;
        // The head tilts 40 degrees one way and 25 the other.
        softJointLimit7.limit = -40f;
        softJointLimit8.limit = 25f;
        Vector3 axis = new Vector3(-1f, 0f, 0f);
        Vector3 swingAxis = new Vector3(0f, 0f, 1f);
        Rigidbody rigidbody2 = lThigh.AddComponent<Rigidbody>();
        // Thighs and shins weigh 0.6 of the hip mass; with the default 7.8 that is 4.68 each.
        rigidbody2.mass = mass * 0.6f;
        CharacterJoint characterJoint = lThigh.AddComponent<CharacterJoint>();
        characterJoint.connectedBody = rigidbody;
        characterJoint.enableProjection = true;
        // Preprocessing is off and projection on so stiff, tightly limited joints pull back to
        // their limits instead of jittering.
        characterJoint.enablePreprocessing = false;
        rigidbody2.drag = drag;
        rigidbody2.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody2.GetComponent<Collider>().isTrigger = false;
        characterJoint.axis = axis;
        characterJoint.swingAxis = swingAxis;
        // Only the left thigh has a fixed anchor on the hip; every other joint uses the anchor
        // Unity computes for it.
        characterJoint.connectedAnchor = new Vector3(-0.1101874f, -0.07192749f, -0.002135926f);
        Rigidbody rigidbody3 = lKnee.AddComponent<Rigidbody>();
        rigidbody3.mass = mass * 0.6f;
        CharacterJoint characterJoint2 = lKnee.AddComponent<CharacterJoint>();
        characterJoint2.connectedBody = rigidbody2;
        characterJoint2.enableProjection = true;
        characterJoint2.enablePreprocessing = false;
        characterJoint2.lowTwistLimit = softJointLimit2;
        characterJoint2.highTwistLimit = softJointLimit;
        characterJoint2.swing1Limit = softJointLimit;
        characterJoint2.swing2Limit = softJointLimit;
        characterJoint2.axis = axis;
        characterJoint2.swingAxis = swingAxis;
        rigidbody3.drag = drag;
        rigidbody3.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody3.GetComponent<Collider>().isTrigger = false;
        Rigidbody rigidbody4 = rThigh.AddComponent<Rigidbody>();
        rigidbody4.mass = mass * 0.6f;
        CharacterJoint characterJoint3 = rThigh.AddComponent<CharacterJoint>();
        characterJoint3.connectedBody = rigidbody;
        characterJoint3.enableProjection = true;
        characterJoint3.enablePreprocessing = false;
        rigidbody4.drag = drag;
        rigidbody4.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody4.GetComponent<Collider>().isTrigger = false;
        characterJoint3.axis = axis;
        characterJoint3.swingAxis = swingAxis;
        Rigidbody rigidbody5 = rKnee.AddComponent<Rigidbody>();
        rigidbody5.mass = mass * 0.6f;
        CharacterJoint characterJoint4 = rKnee.AddComponent<CharacterJoint>();
        characterJoint4.connectedBody = rigidbody4;
        characterJoint4.enableProjection = true;
        characterJoint4.enablePreprocessing = false;
        characterJoint4.lowTwistLimit = softJointLimit2;
        characterJoint4.highTwistLimit = softJointLimit;
        characterJoint4.swing1Limit = softJointLimit;
        characterJoint4.swing2Limit = softJointLimit;
        rigidbody5.drag = drag;
        rigidbody5.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody5.GetComponent<Collider>().isTrigger = false;
        characterJoint4.axis = axis;
        characterJoint4.swingAxis = swingAxis;
        Rigidbody rigidbody6 = spine.AddComponent<Rigidbody>();
        rigidbody6.mass = mass;
        CharacterJoint characterJoint5 = spine.AddComponent<CharacterJoint>();
        characterJoint5.connectedBody = rigidbody;
        characterJoint5.enableProjection = true;
        characterJoint5.enablePreprocessing = false;
        characterJoint5.lowTwistLimit = softJointLimit4;
        characterJoint5.highTwistLimit = softJointLimit3;
        characterJoint5.swing1Limit = softJointLimit5;
        characterJoint5.swing2Limit = softJointLimit;
        rigidbody6.drag = drag;
        rigidbody6.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody6.GetComponent<Collider>().isTrigger = false;
        characterJoint5.swingAxis = swingAxis;
        characterJoint5.axis = new Vector3(1f, 0f, 0f);
        Rigidbody rigidbody7 = head.AddComponent<Rigidbody>();
        // Head and arms weigh 0.4 of the hip mass; with 7.8 that is 3.12 each.
        rigidbody7.mass = mass * 0.4f;
        CharacterJoint characterJoint6 = head.AddComponent<CharacterJoint>();
        characterJoint6.connectedBody = rigidbody6;
        characterJoint6.enableProjection = true;
        characterJoint6.enablePreprocessing = false;
        characterJoint6.lowTwistLimit = softJointLimit7;
        characterJoint6.highTwistLimit = softJointLimit8;
        characterJoint6.swing1Limit = softJointLimit8;
        characterJoint6.swing2Limit = softJointLimit;
        rigidbody7.drag = drag;
        rigidbody7.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody7.GetComponent<Collider>().isTrigger = false;
        characterJoint6.axis = new Vector3(1f, 0f, 0f);
        characterJoint6.swingAxis = new Vector3(0f, 0f, 1f);
        Rigidbody rigidbody8 = lUparm.AddComponent<Rigidbody>();
        rigidbody8.mass = mass * 0.4f;
        CharacterJoint characterJoint7 = lUparm.AddComponent<CharacterJoint>();
        characterJoint7.connectedBody = rigidbody6;
        characterJoint7.enableProjection = true;
        characterJoint7.enablePreprocessing = false;
        rigidbody8.drag = drag;
        rigidbody8.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody8.GetComponent<Collider>().isTrigger = false;
        characterJoint7.axis = new Vector3(0f, 0f, -1f);
        characterJoint7.swingAxis = new Vector3(1f, 0f, 0f);
        Rigidbody rigidbody9 = lForearm.AddComponent<Rigidbody>();
        rigidbody9.mass = mass * 0.4f;
        CharacterJoint characterJoint8 = lForearm.AddComponent<CharacterJoint>();
        characterJoint8.connectedBody = rigidbody8;
        characterJoint8.enableProjection = true;
        characterJoint8.enablePreprocessing = false;
        characterJoint8.lowTwistLimit = softJointLimit6;
        characterJoint8.highTwistLimit = softJointLimit;
        characterJoint8.swing1Limit = softJointLimit;
        characterJoint8.swing2Limit = softJointLimit;
        rigidbody9.drag = drag;
        rigidbody9.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody9.GetComponent<Collider>().isTrigger = false;
        characterJoint8.axis = new Vector3(0f, 0f, -1f);
        characterJoint8.swingAxis = new Vector3(1f, 0f, 0f);
        Rigidbody rigidbody10 = rUparm.AddComponent<Rigidbody>();
        rigidbody10.mass = mass * 0.4f;
        CharacterJoint characterJoint9 = rUparm.AddComponent<CharacterJoint>();
        characterJoint9.connectedBody = rigidbody6;
        characterJoint9.enableProjection = true;
        characterJoint9.enablePreprocessing = false;
        rigidbody10.drag = drag;
        rigidbody10.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody10.GetComponent<Collider>().isTrigger = false;
        characterJoint9.axis = new Vector3(0f, 0f, -1f);
        // The right arm uses a swing axis opposite to the left, since the two arms mirror each
        // other.
        characterJoint9.swingAxis = new Vector3(-1f, 0f, 0f);
        Rigidbody rigidbody11 = rForearm.AddComponent<Rigidbody>();
        rigidbody11.mass = mass * 0.4f;
        CharacterJoint characterJoint10 = rForearm.AddComponent<CharacterJoint>();
        characterJoint10.connectedBody = rigidbody10;
        characterJoint10.enableProjection = true;
        characterJoint10.enablePreprocessing = false;
        characterJoint10.lowTwistLimit = softJointLimit6;
        characterJoint10.highTwistLimit = softJointLimit;
        characterJoint10.swing1Limit = softJointLimit;
        characterJoint10.swing2Limit = softJointLimit;
        rigidbody11.drag = drag;
        rigidbody11.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rigidbody11.GetComponent<Collider>().isTrigger = false;
        characterJoint10.axis = new Vector3(0f, 0f, -1f);
        characterJoint10.swingAxis = new Vector3(-1f, 0f, 0f);
    }
}
