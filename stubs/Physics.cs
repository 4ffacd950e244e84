// Stand-in for the Unity engine's physics (not Unity's code): every collider is a sphere about its object.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public float radius;
        public bool isTrigger;
    }

    public class Collision
    {
        public Collision(GameObject gameObject) => this.gameObject = gameObject;
        public GameObject gameObject { get; }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// The position is set at once, unlike Unity, which moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Engine.Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0
                && Vector3.Distance(position, c.transform.position) <= radius + c.radius).ToArray();

        // Whether the ray meets a sphere of those layers within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var d = direction.normalized;
            foreach (var c in Engine.Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                var toCentre = c.transform.position - origin;
                float along = Vector3.Dot(toCentre, d);
                float missSquared = Vector3.Dot(toCentre, toCentre) - along * along;
                if (missSquared > c.radius * c.radius) continue;
                float hit = along - MathF.Sqrt(c.radius * c.radius - missSquared);
                if (hit >= 0 && hit <= maxDistance) return true;
            }
            return false;
        }
    }
}
