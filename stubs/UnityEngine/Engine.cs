// Stands in for the Unity engine, which cannot run here: objects, components, lifecycle messages,
// game time, Invoke and coroutines. Game time moves only through Time.Step. Instantiate copies no
// components; transforms keep plain world positions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Destroys at once here; Unity's Object.Destroy defers destruction to the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject gameObject)
            {
                gameObject.Destroy();
            }
            else if (o is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The clone starts active even when the original is inactive; Unity copies the
            // original's active state, so an inactive prefab gives an inactive clone.
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            live.Add(this);
        }

        public static GameObject Find(string name) => live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Wake();
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was && !value)
            {
                Send(b => b.Sleep());
            }
            else if (!was && activeInHierarchy)
            {
                Send(b => b.Wake());
            }
        }

        internal void Destroy()
        {
            if (activeInHierarchy)
            {
                Send(b => b.Sleep());
            }
            MarkDestroyed();
            transform.parent = null;
        }

        private void MarkDestroyed()
        {
            destroyed = true;
            activeSelf = false;
            live.Remove(this);
            components.ForEach(c => c.destroyed = true);
            transform.children.ForEach(t => t.gameObject.MarkDestroyed());
        }

        private void Send(Action<MonoBehaviour> message)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                message(behaviour);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Send(message);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() where T : Component =>
            gameObject.components.OfType<T>()
                .Concat(transform.children.Where(t => t.gameObject.activeSelf).SelectMany(t => t.GetComponentsInChildren<T>()))
                .ToArray();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        public Vector3 position;

        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool awoken;

        private bool live;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
                Time.starting.Add(this);
            }
            if (enabled && !live)
            {
                live = true;
                Send("OnEnable");
            }
        }

        /// <summary>
        /// Deactivation leaves pending coroutines running here; Unity stops a behaviour's
        /// coroutines when its GameObject is deactivated.
        /// </summary>
        internal void Sleep()
        {
            if (live)
            {
                live = false;
                Send("OnDisable");
            }
        }

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        public void Invoke(string methodName, float time) => Time.Schedule(time, this, null, () => Send(methodName));

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                // Any yield other than WaitForSeconds resumes after zero game time within the same
                // Step, and nothing is returned; Unity resumes a null yield on the next frame and
                // returns a Coroutine.
                Time.Schedule((routine.Current as WaitForSeconds)?.seconds ?? 0f, this, routine, () => StartCoroutine(routine));
            }
        }

        public void StopAllCoroutines() => Time.pending.RemoveAll(p => p.owner == this && p.routine != null);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;

        public static float fixedDeltaTime = 0.02f;

        private static float time;

        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();

        internal static readonly List<(float due, MonoBehaviour owner, IEnumerator routine, Action call)> pending =
            new List<(float, MonoBehaviour, IEnumerator, Action)>();

        internal static void Schedule(float delay, MonoBehaviour owner, IEnumerator routine, Action call) =>
            pending.Add((time + delay, owner, routine, call));

        // Runs the Starts that are due, then each Invoke and coroutine as it falls due within
        // seconds of scaled game time.
        public static void Step(float seconds)
        {
            foreach (MonoBehaviour behaviour in starting.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    starting.Remove(behaviour);
                    behaviour.Send("Start");
                }
            }
            float end = time + seconds * timeScale;
            while (pending.Count > 0)
            {
                var next = pending.MinBy(p => p.due);
                if (next.due > end)
                {
                    break;
                }
                pending.Remove(next);
                time = next.due;
                if (next.owner)
                {
                    next.call();
                }
            }
            time = end;
        }
    }

    public static class Random
    {
        private static System.Random source = new System.Random();

        /// <summary>
        /// Seeds System.Random, so a seed gives a different sequence from Unity's own generator,
        /// and the seeds the tests pick hold only for this stub.
        /// </summary>
        public static void InitState(int seed) => source = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => source.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (source.Next(0x1000001) / (float)0x1000000);
    }

    public struct Vector3
    {
        public float x;

        public float y;

        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : new Vector3();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>
    /// Holds no rotation; Unity's Quaternion carries x, y, z and w.
    /// </summary>
    public struct Quaternion
    {
    }
}
