// EzySlice's cutting plane: a unit normal and its distance from the origin, in the sliced object's local space.
using UnityEngine;

namespace EzySlice
{
    public class Plane
    {
        const float Epsilon = 0.0001f;

        public Vector3 normal;
        public float dist;

        public void Compute(Vector3 position, Vector3 direction)
        {
            normal = direction.normalized;
            dist = Vector3.Dot(normal, position);
        }

        public float Distance(Vector3 point)
        {
            return Vector3.Dot(normal, point) - dist;
        }

        public SideOfPlane SideOf(Vector3 point)
        {
            float d = Distance(point);
            return d > Epsilon ? SideOfPlane.UP : d < -Epsilon ? SideOfPlane.DOWN : SideOfPlane.ON;
        }
    }
}
