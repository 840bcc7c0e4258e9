// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass) and the game's Android activity behind UnityPlayer.currentActivity.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>
        /// Only logs the name, where Unity's AndroidJavaObject.Call invokes the named Java method
        /// through JNI.
        /// </summary>
        public virtual void Call(string methodName, params object[] args)
        {
            Debug.Log("Android: unknown method " + methodName);
        }

        /// <summary>
        /// Returns default(T) for every field, where Unity reads the Java static field.
        /// </summary>
        public virtual T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public override T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (T)(object)GameActivity.Current;
            return base.GetStatic<T>(fieldName);
        }
    }

    // The game's activity: shows the ads of the Java side and answers through UnitySendMessage.
    class GameActivity : AndroidJavaObject
    {
        public static readonly GameActivity Current = new GameActivity();

        public override void Call(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "showVideo":
                    string target = (string)args[0];
                    Debug.Log("Activity: rewarded video shown for " + target);
                    Engine.Post(() =>
                    {
                        GameObject go = GameObject.Find(target);
                        if (go != null) go.SendMessage("RewardedVideoCompleted");
                        else Debug.Log("Activity: no object " + target);
                    });
                    break;
                case "showInters":
                    Debug.Log("Activity: interstitial shown");
                    break;
                case "set_unity":
                case "start_music":
                    Debug.Log("Activity: " + methodName);
                    break;
                default:
                    base.Call(methodName, args);
                    break;
            }
        }
    }
}
