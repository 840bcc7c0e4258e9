/*
 * Names which side of a plane something lies on, or whether it is on the plane.
 */
namespace EzySlice {
    public enum SideOfPlane {
        UP,
        DOWN,
        ON
    }
}
