/*
 * Declares shared types for the particle scripts: serializable minimum/maximum pairs of floats and
 * integers, two callback signatures for collision notifications, and an interface for handling a
 * collision.
 */
using System;
using UnityEngine;

namespace DigitalRuby.PyroParticles
{
    [System.Serializable]
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }

    [System.Serializable]
    public struct RangeOfIntegers
    {
        public int Minimum;
        public int Maximum;
    }

    public delegate void MeteorSwarmCollisionDelegate(MeteorSwarmScript script, GameObject meteor);
    public delegate void FireProjectileCollisionDelegate(FireProjectileScript script, Vector3 pos);

    public interface ICollisionHandler
    {
        void HandleCollision(GameObject obj, Collision c);
    }
}
