// Stand-in for the Telbetor cross-promotion and GDPR SDK: answers on later frames through every live TelbetorCallbackBehaviour; setting TELBETOR_GDPR.
using System;
using UnityEngine;

namespace Telbetor
{
    public class TelbetorCallbackBehaviour : MonoBehaviour
    {
        public virtual void OnGDPRResult(TelbetorPromo.OnGDPRResultArgs args) { }
        public virtual void OnPromotionLoadResult(TelbetorPromo.OnPromotionResultArgs args) { }
        public virtual void OnPromotionClosed() { }
    }

    public static class TelbetorPromo
    {
        public class OnGDPRResultArgs { public bool HasBeenAccepted; }

        public class OnPromotionResultArgs
        {
            public enum PromotionResultEnum { DontTry, Loaded }
            public PromotionResultEnum PromotionResult;
        }

        // unset/empty: not a GDPR country; "accepted" or "declined": a GDPR country whose player answers that
        static string Gdpr { get { return Environment.GetEnvironmentVariable("TELBETOR_GDPR"); } }

        public static bool IsInGDPRCountry() { return !string.IsNullOrEmpty(Gdpr); }

        public static void RequestTelbetorPromo(bool forceDontTry)
        {
            Later(1, () =>
            {
                if (IsInGDPRCountry())
                {
                    bool accepted = Gdpr.ToLowerInvariant() == "accepted";
                    Debug.Log("Telbetor: GDPR accepted " + accepted);
                    Each(b => b.OnGDPRResult(new OnGDPRResultArgs { HasBeenAccepted = accepted }));
                }
                Later(1, () =>
                {
                    var args = new OnPromotionResultArgs();
                    args.PromotionResult = forceDontTry ? OnPromotionResultArgs.PromotionResultEnum.DontTry : OnPromotionResultArgs.PromotionResultEnum.Loaded;
                    Debug.Log("Telbetor: promotion " + args.PromotionResult + (forceDontTry ? "" : ", shown"));
                    Each(b => b.OnPromotionLoadResult(args));
                    if (!forceDontTry)
                        Later(3, () => { Debug.Log("Telbetor: promotion closed"); Each(b => b.OnPromotionClosed()); });
                });
            });
        }

        public static void FetchSquare() { Debug.Log("Telbetor: square fetched"); }
        public static void RemoveSquare() { Debug.Log("Telbetor: square removed"); }
        public static void ShowSquare(Vector3 position, Camera camera) { Debug.Log("Telbetor: square shown at " + position); }

        static void Later(int frames, Action action)
        {
            Engine.Post(frames <= 1 ? action : () => Later(frames - 1, action));
        }

        static void Each(Action<TelbetorCallbackBehaviour> call)
        {
            foreach (TelbetorCallbackBehaviour b in UnityEngine.Object.FindObjectsOfType<TelbetorCallbackBehaviour>()) call(b);
        }
    }
}
