// Stand-in for Unity's 2D physics queries, computed from the scene's colliders: circles and
// axis-aligned boxes centred on their transform's position. No simulation runs.
using System;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        // Signed distance from the surface to point (negative inside), with the nearest surface
        // point and the outward normal there.
        internal abstract float Surface(Vector2 point, out Vector2 nearest, out Vector2 normal);

        // pointA lies on this collider, pointB on the other, a circle: moving the other by
        // pointA - pointB just separates them.
        public ColliderDistance2D Distance(Collider2D other)
        {
            var circle = (CircleCollider2D)other;
            Vector2 centre = circle.transform.position;
            float gap = Surface(centre, out var nearest, out var normal);
            return new ColliderDistance2D { isOverlapped = gap < circle.radius, pointA = nearest, pointB = centre - normal * circle.radius };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Surface(Vector2 point, out Vector2 nearest, out Vector2 normal)
        {
            Vector2 centre = transform.position, offset = point - centre;
            normal = offset.magnitude > 0 ? offset.normalized : new Vector2(0, 1);
            nearest = centre + normal * radius;
            return offset.magnitude - radius;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override float Surface(Vector2 point, out Vector2 nearest, out Vector2 normal)
        {
            Vector2 centre = transform.position, half = size / 2, offset = point - centre;
            var inside = new Vector2(Math.Clamp(offset.x, -half.x, half.x), Math.Clamp(offset.y, -half.y, half.y));
            var outside = offset - inside;
            nearest = centre + inside;
            if (outside.magnitude > 0)
            {
                normal = outside.normalized;
                return outside.magnitude;
            }
            // Inside: the nearest face.
            float toSide = half.x - Math.Abs(offset.x), toTop = half.y - Math.Abs(offset.y);
            normal = toSide < toTop ? new Vector2(offset.x < 0 ? -1 : 1, 0) : new Vector2(0, offset.y < 0 ? -1 : 1);
            nearest = toSide < toTop ? new Vector2(centre.x + normal.x * half.x, point.y) : new Vector2(point.x, centre.y + normal.y * half.y);
            return -Math.Min(toSide, toTop);
        }
    }

    public struct ColliderDistance2D
    {
        public bool isOverlapped;
        public Vector2 pointA, pointB;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        // Every enabled collider on an active object that overlaps the circle, triggers included.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Engine.Live<Collider2D>().Where(c => c.Surface(point, out _, out _) < radius).ToArray();

        // The nearest hit on the mask's layers: each collider is reached by stepping along the ray
        // by the distance to its surface.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            var step = direction.normalized;
            foreach (var collider in Engine.Live<Collider2D>().Where(c => (layerMask >> c.gameObject.layer & 1) != 0))
            {
                float travelled = 0;
                for (int steps = 0; steps < 100 && travelled <= distance && travelled < nearest; steps++)
                {
                    float gap = collider.Surface(origin + step * travelled, out _, out _);
                    if (gap < 1e-4f)
                    {
                        nearest = travelled;
                        hit.collider = collider;
                    }
                    travelled += Math.Max(gap, 0);
                }
            }
            return hit;
        }
    }
}
