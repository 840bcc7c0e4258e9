// Stand-in for the TapticPlugin haptics plugin: no device to vibrate, so it does nothing (and prints nothing: it is called very often).
namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy }

    public static class TapticManager
    {
        public static void Impact(ImpactFeedback feedback) { }
    }
}
