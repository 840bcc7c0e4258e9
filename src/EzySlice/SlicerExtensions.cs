/*
 * Extension methods on GameObject that cut its mesh with a plane, with every overload ending in
 * Slicer.Slice. Overloads that take a world-space position and direction first convert both into
 * the object's local space and build the plane there. This means a moved or rotated object is cut
 * where the caller aimed. Overloads that take no texture region pass TextureRegion(0f, 0f, 1f, 1f)
 * as the default. Slice returns the raw SlicedHull. SliceInstantiate also builds upper and lower
 * GameObjects from that hull and returns whichever of them exist, or null.
 */
namespace EzySlice
{
    /// <summary>
    /// A collection of extension functions for MonoBehaviours that
    /// provide slicing functionality.
    /// </summary>
    public static class SlicerExtensions
    {
        /// <summary>
        /// Slices a MonoBehaviour that includes a MeshFilter and an attached MeshRenderer component with a material array containing the
        /// original material and the cross section material.
        /// </summary>
        /// <param name="obj">The obj to be sliced.</param>
        /// <param name="pl">The plane we wish to slice with.</param>
        /// <param name="crossSectionMaterial">The cross section (material to be rendered
        /// at the face of the cross section after slicing.</param>
        /// <returns>A SlicedHull containing the upper and lower portions of the mesh.</returns>
        /// <remarks>If the cross section material is left null then the code defaults to using the original objects material.</remarks>
        public static SlicedHull Slice(this UnityEngine.GameObject obj, Plane pl, UnityEngine.Material crossSectionMaterial = null)
        {
            // The plane goes on with no space conversion. This matches the plane the
            // position/direction overloads build, which is already in the object's local space.
            // The default region is added before the call reaches the region-taking overload.
            return Slice(obj, pl, new TextureRegion(0f, 0f, 1f, 1f), crossSectionMaterial);
        }

        /// <summary>
        /// Slices a MonoBehaviour that includes a MeshFilter and an attached MeshRenderer component with a material array containing the
        /// original material and the cross section material.
        /// </summary>
        /// <remarks>If the cross section material is left null then the code defaults to using the original objects material.</remarks>
        /// <param name="obj">The obj to be sliced.</param>
        /// <param name="position">The world space position that our plane slice will pass through.</param>
        /// <param name="direction">The world space direction that our slice plane will face (normal vector).</param>
        /// <param name="crossSectionMaterial">The cross section (material to be rendered
        /// at the face of the cross section after slicing.</param>
        /// <returns>A SlicedHull containing the upper and lower portions of the mesh.</returns>
        public static SlicedHull Slice(this UnityEngine.GameObject obj, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, UnityEngine.Material crossSectionMaterial = null)
        {
            // Only adds the default region. The conversion from world to local space happens in
            // the overload this call reaches.
            return Slice(obj, position, direction, new TextureRegion(0f, 0f, 1f, 1f), crossSectionMaterial);
        }

        /// <summary>
        /// Slices a MonoBehaviour that includes a MeshFilter and an attached MeshRenderer component with a material array containing the
        /// original material and the cross section material.
        /// </summary>
        /// <param name="obj">The obj to be sliced.</param>
        /// <param name="position">The world space position that our plane slice will pass through.</param>
        /// <param name="direction">The world space direction that our slice plane will face (normal vector).</param>
        /// <param name="textureRegion"></param>
        /// <param name="crossSectionMaterial">The cross section (material to be rendered
        /// at the face of the cross section after slicing.</param>
        /// <returns>A SlicedHull containing the upper and lower portions of the mesh.</returns>
        public static SlicedHull Slice(this UnityEngine.GameObject obj, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, TextureRegion textureRegion, UnityEngine.Material crossSectionMaterial = null)
        {
            // Plane resolves to the EzySlice type, because every UnityEngine type in this file is
            // written fully qualified. It starts empty and is only filled by Compute below.
            Plane inPlane = new Plane();

            //convert position & rotation into model space
            //note: allows this to work with rotated meshes
            var objectTransform = obj.transform;
            // InverseTransformDirection undoes the object's rotation and ignores its position. For
            // example, with the object turned 90 degrees about Y, a world direction of (1,0,0)
            // becomes the local normal (0,0,1).
            var localSpaceNormal = objectTransform.InverseTransformDirection(direction);
            // InverseTransformPoint undoes position, rotation and scale together. For example, for
            // an unrotated, unit-scale object at (0,2,0), the world point (0,3,0) becomes the
            // local point (0,1,0).
            var localSpacePosition = objectTransform.InverseTransformPoint(position);

            //compute the (local space) plane based-off local space position & normal vector
            inPlane.Compute(localSpacePosition, localSpaceNormal);

            //slice!
            return Slice(obj, inPlane, textureRegion, crossSectionMaterial);
        }

        /// <summary>
        /// Slices a MonoBehaviour that includes a MeshFilter and an attached MeshRenderer component with a material array containing the
        /// original material and the cross section material. (all other overloads call this function)
        /// </summary>
        /// <param name="obj">The obj to be sliced.</param>
        /// <param name="pl">The plane we wish to slice with.</param>
        /// <param name="textureRegion">The region of our texture we wish to use to texture the cut face.</param>
        /// <param name="crossSectionMaterial">The cross section (material to be rendered
        /// at the face of the cross section after slicing.</param>
        /// <returns>A SlicedHull containing the upper and lower portions of the mesh.</returns>
        /// <remarks>If the cross section material is left null then the code defaults to using the original objects material.</remarks>
        public static SlicedHull Slice(this UnityEngine.GameObject obj, Plane pl, TextureRegion textureRegion, UnityEngine.Material crossSectionMaterial = null)
        {
            // Every Slice and SliceInstantiate overload reaches Slicer.Slice. Its result can be
            // null, which SliceInstantiate checks before building any objects.
            return Slicer.Slice(obj, pl, textureRegion, crossSectionMaterial);
        }

        /// <summary>
        /// Slices an object, providing (what YOU provide) as the material for the cut-faces, returning both sides as gameobjects.
        /// </summary>
        /// <param name="obj">The gameobject to slice.</param>
        /// <param name="pl">The slicing plane.</param>
        /// <returns>An array of gameobjects (index 0 = upper, index 1 = lower hull) or null.</returns>
        public static UnityEngine.GameObject[] SliceInstantiate(this UnityEngine.GameObject obj, Plane pl)
        {
            // Passes the default region and a null cross-section material, so neither has to be
            // supplied by the caller.
            return SliceInstantiate(obj, pl, new TextureRegion(0f, 0f, 1f, 1f), null);
        }

        /// <summary>
        /// Slices an object, providing (what YOU provide) as the material for the cut-faces, returning both sides as gameobjects.
        /// </summary>
        /// <param name="obj">The gameobject to slice.</param>
        /// <param name="position">A world space position that our slicing plane passes through.</param>
        /// <param name="direction">A world space normal vector to contruct our slicing plane.</param>
        /// <returns>An array of gameobjects (index 0 = upper, index 1 = lower hull) or null.</returns>
        public static UnityEngine.GameObject[] SliceInstantiate(this UnityEngine.GameObject obj, UnityEngine.Vector3 position, UnityEngine.Vector3 direction)
        {
            // The cast fixes the null as a Material, so the call binds to the four-argument
            // Material overload and not to the one taking a TextureRegion.
            return SliceInstantiate(obj, position, direction, (UnityEngine.Material)null);
        }

        /// <summary>
        /// Slices an object, providing a material for the cut-faces, returning both sides as gameobjects.
        /// </summary>
        /// <param name="obj">The gameobject to slice.</param>
        /// <param name="position">A world space position that our slicing plane will pass through.</param>
        /// <param name="direction">A world space normal vector used to contruct our slicing plane.</param>
        /// <param name="crossSectionMat">A cross section material used to texture our revealed faces after slicing.</param>
        /// <returns>An array of gameobjects (index 0 = upper, index 1 = lower hull) or null.</returns>
        public static UnityEngine.GameObject[] SliceInstantiate(this UnityEngine.GameObject obj, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, UnityEngine.Material crossSectionMat)
        {
            return SliceInstantiate(obj, position, direction, new TextureRegion(0f, 0f, 1f, 1f), crossSectionMat);
        }

        /// <summary>
        /// Slices an object, providing a material for the cut-faces, returning both sides as gameobjects.
        /// </summary>
        /// <param name="obj">The gameobject to slice.</param>
        /// <param name="position">A world space position that our slicing plane will pass through.</param>
        /// <param name="direction">A world space normal vector used to contruct our slicing plane.</param>
        /// <param name="cuttingRegion">We can control where the teture is taken from the source mesh with this region</param>
        /// <param name="crossSectionMaterial">A cross section material used to texture our revealed faces after slicing.</param>
        /// <returns>An array of gameobjects (index 0 = upper, index 1 = lower hull) or null.</returns>
        public static UnityEngine.GameObject[] SliceInstantiate(this UnityEngine.GameObject obj, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, TextureRegion cuttingRegion, UnityEngine.Material crossSectionMaterial = null)
        {
            // This repeats the local-space conversion in the position/direction Slice overload.
            // Both must change together, or the two methods will cut at different places for the
            // same input.
            Plane inPlane = new Plane();

            //convert position & rotation into model space
            var objectTransform = obj.transform;
            var localSpaceNormal = objectTransform.InverseTransformDirection(direction);
            var localSpacePosition = objectTransform.InverseTransformPoint(position);

            //compute the (local space) plane based-off local space position & normal vector
            inPlane.Compute(localSpacePosition, localSpaceNormal);

            //slice!
            return SliceInstantiate(obj, inPlane, cuttingRegion, crossSectionMaterial);
        }

        /// <summary>
        /// Slices an object, providing (what YOU provide) as the material for the cut-faces, returning both sides as gameobjects.
        /// </summary>
        /// <param name="obj">The gameobject to slice.</param>
        /// <param name="pl">A slicing plane.</param>
        /// <param name="cuttingRegion">A region on the texture we can take faces from</param>
        /// <param name="crossSectionMaterial">A cross section material used to texture our revealed faces after slicing.</param>
        /// <returns>An array of gameobjects (index 0 = upper, index 1 = lower hull) or null.</returns>
        public static UnityEngine.GameObject[] SliceInstantiate(this UnityEngine.GameObject obj, Plane pl, TextureRegion cuttingRegion, UnityEngine.Material crossSectionMaterial = null)
        {
            // The mesh is sliced once, and both hulls below are built from this single result.
            var sliceResult = Slicer.Slice(obj, pl, cuttingRegion, crossSectionMaterial);

            // A null result returns null before any GameObject is created.
            if(sliceResult == null)
            {
                return null;
            }

            // Each hull is built from the original object and the same cross-section material, and
            // either call may return null.
            var upperHull = sliceResult.CreateUpperHull(obj, crossSectionMaterial);
            var lowerHull = sliceResult.CreateLowerHull(obj, crossSectionMaterial);

            // When both hulls exist, index 0 is always the upper hull and index 1 the lower.
            if(upperHull != null && lowerHull != null)
            {
                return new UnityEngine.GameObject[] { upperHull, lowerHull };
            }

            // When only one hull exists, the array has length 1. Index 0 alone does not tell the
            // caller whether the piece is the upper or the lower hull.
            if(upperHull != null)
            {
                return new UnityEngine.GameObject[] { upperHull };
            }

            if(lowerHull != null)
            {
                return new UnityEngine.GameObject[] { lowerHull };
            }

            // Reached only when neither hull was created.
            return null;
        }
    }
}
