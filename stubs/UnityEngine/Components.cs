// Stands in for the Unity engine's components: bodies and joints keep their settings, and an impulse
// is the only physics; sound and animation keep their state where it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None,
        FreezeRotation = 112
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        ContinuousDynamic = 2
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;

        public float drag;

        public bool isKinematic;

        public Vector3 velocity;

        public RigidbodyConstraints constraints;

        public CollisionDetectionMode collisionDetectionMode;

        /// <summary>
        /// Applies every call as an impulse and ignores isKinematic; in Unity only Impulse adds
        /// force over mass as velocity, and a kinematic body ignores forces.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force * (1f / mass);
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;

        public bool enableProjection;

        public bool enablePreprocessing;

        public Vector3 axis;

        public Vector3 swingAxis;

        public Vector3 connectedAnchor;

        public SoftJointLimit lowTwistLimit;

        public SoftJointLimit highTwistLimit;

        public SoftJointLimit swing1Limit;

        public SoftJointLimit swing2Limit;
    }

    public class Collider : Component
    {
        public bool isTrigger;

        public bool enabled = true;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Collision
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public float time;

        public bool isPlaying { get; private set; }

        public AudioClip lastOneShot { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; private set; }

        public Camera()
        {
            // The first constructed camera becomes main, with no tag check; Unity's Camera.main is
            // the first enabled camera tagged MainCamera.
            if (!main)
            {
                main = this;
            }
        }
    }
}
