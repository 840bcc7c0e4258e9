/*
 * Runs one round of a paper-folding puzzle and everything around it: it picks a level or a
 * multi-stage bonus level, draws its goal outline, counts folds, scores overlap through
 * WinChecker, and moves between menu, play, win, fail and shop screens. Progress, gems, restart
 * count and per-level randomisation live in PlayerPrefs, because every exit path calls Restart,
 * which reloads scene 0 and rebuilds this component from scratch through Awake and Start. Paper
 * reports each finished fold to FoldComplete, Update scores overlap every frame while playing, and
 * WinRoutine or FailRoutine lead to GameoverAction and the reload. Rewarded videos and
 * interstitials are requested from the Android activity, and RewardedVideoCompleted pays out
 * according to rewardedVideoTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TapticPlugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameAnalyticsSDK;
using Telbetor;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Records what a rewarded video was requested for, so RewardedVideoCompleted knows whether to
    /// skip the level, pay shop gems or multiply the end-of-level reward.
    /// </summary>
    public enum RewardedVideoTarget
    {
        SKIP,
        GEMS_SHOP,
        GEMS_GAMEOVER
    }
    /// <summary>
    /// Set in Awake to the component in the freshly loaded scene, so after each reload it points at
    /// the new controller.
    /// </summary>
    public static GameController Instance;
    public LineRenderer level;
    public LineRenderer levelCompletedLine;
    public LineRenderer levelStartLine;
    public Paper paper;
    public GameObject remainingUi;
    public GameObject bonusRemainingUi;
    public Text levelLabelField;
    public Text bonusLevelLabelField;
    public GameObject gameoverUI;
    public Text gameoverUI_Label;
    public GameObject gameoverUI_noAdsButton;
    public GameObject gameoverRewardGemsContainer;
    public GameObject restartButton;
    public GameObject skipButton;
    public GameObject outOfMovesLabel;
    public GameObject bonusLevelLabel;
    public GameObject customizeButton;
    public GameObject noAdsButton;
    public GameObject restoreButton;
    public ParticleSystem winParticle;
    public ParticleSystem gemsBumpParticle;
    public TextMesh acc;
    public GameObject tutorial;
    public GameObject menuUI;
    public GameObject shopUI;
    public GameObject shopUI_GemsButton;
    public GameObject shopUI_UnlockRandomButton;
    public GameObject gameplayUI;
    /// <summary>
    /// True from the first tap on the menu until the level is won or failed; overlap scoring and
    /// the accuracy label only update while it is set.
    /// </summary>
    public bool playing;

    #region Sinking body timers
    /// <summary>
    /// Grace window in seconds: Update sets it to 0.5 whenever overlap reaches the pass rate and
    /// then counts it down to 0, and FoldComplete accepts a fold as winning while it is still above
    /// 0.
    /// </summary>
    private float sinceWinTime;
    #endregion

    public List<Vector3> accuracyDots;

    #region levels

    public List<LevelData> levels;

    #endregion

    #region level packs
    public LevelPack tutorialPack;
    public LevelPack levelPack;

    #endregion

    #region bonus levels

    public List<BonusLevel> bonusLevels;

    #endregion

    #region active level packs
    /// <summary>
    /// Level pack the current level comes from: the tutorial pack while the saved level number is
    /// within its level count, otherwise levelPack.
    /// </summary>
    private LevelPack pickFrom;

    [SerializeField] private MeshFilter m_goalMeshDebug;

    [SerializeField] private RenderTexture m_goalTexture;
    [SerializeField] private RenderTexture m_paperTexture;

    /// <summary>
    /// Compares the goal shape and the paper through the two render textures; created in Start and
    /// fed a new goal in each SetupLevel call.
    /// </summary>
    private WinChecker m_winChecker;

    [SerializeField] private LevelPack m_levelPack;
    [SerializeField] private GameObject m_rateUsPrefab;

    private LevelData m_currentLevel;
    /// <summary>
    /// Set by the first FailRoutine call and used so the interstitial and the failure analytics
    /// event are sent once per failed attempt, while the label and restart button can be shown
    /// again on later taps.
    /// </summary>
    private bool m_levelFailed;
    #endregion

    public GameObject pressFinger;
    private float targetFingerScale;
    public ParticleSystem gemsEmitter;
    public Text gemsCounter;
    public GameObject ui_InputLocker;
    public ShopController shop;
    public GameObject shopSkinGodRays;
    /// <summary>
    /// Saved level number, read from PlayerPrefs key "level" and defaulting to 1; it is not changed
    /// during the round, since IncrementLevelRoutine writes only to PlayerPrefs.
    /// </summary>
    private int levelNumber;
    /// <summary>
    /// Index into bonusLevels chosen in Start.
    /// </summary>
    private int bonusLevelNumber;
    /// <summary>
    /// True when the pack reports IsExceededLoop on a normal level; such levels get the saved
    /// rotation and flip in SetupLevel and no tutorial.
    /// </summary>
    private bool levelOverdose;
    private bool isPlayingBonus;
    /// <summary>
    /// Centre of the goal outline's renderer bounds at the end of a bonus level; Update moves the
    /// paper towards its negation so the finished shape ends up centred.
    /// </summary>
    private Vector3 levelCompletePaperPosDiff;
    private bool canLerpPaper;
    /// <summary>
    /// Index of the current stage within the bonus level; FoldComplete increments it on every
    /// winning fold and the bonus is done when it reaches the stage count.
    /// </summary>
    private int bonusLevelStep;
    public SpriteRenderer bonusLevelSkin;
    private bool multipliedGemsByWatchingVideo;
    public GameObject hiddenItem;
    [HideInInspector] public bool hiddenItemCollected;
    private RewardedVideoTarget rewardedVideoTarget;
    public GameObject bgPrefab;
    public Sprite[] bgSprites;
    public Image[] foldIcons;
    public Image[] bossHp;
    public RectTransform telbetorSquarePos;
    /// <summary>
    /// Gems the win screen shows and GameoverAction pays out, set in WinRoutine and multiplied by 5
    /// after a rewarded video.
    /// </summary>
    private int remainingRewardGems;
    /// <summary>
    /// Set in Start once the restart count reaches skipAttempts; Update then slides the skip button
    /// from y 155 down to y -55.
    /// </summary>
    private bool suggestSkip;
    public GameObject gameoverRestartButton;
    public GameObject gameoverClaimButton;
    public GameObject gameoverClaimMoreButton;
    public Sprite[] moreButtonSkins;
    public GameObject gameoverNoThanksButton;
    /// <summary>
    /// Overwritten in Start with whether pressTaps is at least 10; when true the tutorial is
    /// hidden, skipping needs no video and a finger marker follows the pointer.
    /// </summary>
    public bool pressBuild = true;
    /// <summary>
    /// Folds left on a normal level; each fold reported to FoldComplete takes one, and reaching 0
    /// without a win fails the level.
    /// </summary>
    private int folds = 5;
    /// <summary>
    /// Pass rate in percent; SetupLevel replaces the value 90 with GlobalManager's passrate before
    /// any scoring happens.
    /// </summary>
    private int completePercentage = 90;

    #region Shop camera position

    private float shopCameraScale = 6;
    private float defaultCameraSize = 5;
    /// <summary>
    /// Screen aspect over the reference aspect, left at 1 on wider screens; each camera zoom is
    /// divided by it so narrower screens get a larger orthographic size.
    /// </summary>
    private float cameraSizeAspectMultiplier = 1;

    #endregion

    public void TryRemoveAds()
    {
        Debug.Log("remove ads");
    }

    public void TryRestore()
    {
        Debug.Log(" restore");
    }

    /// <summary>
    /// Hides both no-ads buttons and, on iPhone, removes the TelbetorPromo square.
    /// </summary>
    public void AdsRemoved()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            TelbetorPromo.RemoveSquare();
        }

        noAdsButton.SetActive(false);
        gameoverUI_noAdsButton.SetActive(false);
    }

    /// <summary>
    /// The input locker is an overlay that is shown to block UI input, so passing false activates
    /// it.
    /// </summary>
    public void ToggleUIInput(bool allow)
    {
        ui_InputLocker.SetActive(!allow);
    }

    public LevelData CurrentLevel
    {
        get { return m_currentLevel; }
    }

    /// <summary>
    /// Adds count gems and plays the fly-to-counter effect from source's position, keeping the
    /// emitter's own depth. Each of 13 bursts spaced 0.1 s emits 2 * max(1, count / 50) particles,
    /// so 100 gems gives 4 per burst and 40 gems gives 2. Thirteen light taptic pulses run at 0.2 s
    /// to 1.4 s to match. Returns 1.5 s, which GameoverAction uses as the delay before reloading
    /// the scene so the effect can finish.
    /// </summary>
    public float RewardGems(GameObject source, int count, string evtItemType, string evtItemId)
    {
        RefreshGems(count, evtItemType, evtItemId);

        var pos = source.transform.position;
        pos.z = gemsEmitter.transform.position.z;
        gemsEmitter.transform.position = pos;

        var em = gemsEmitter.emission;
        em.enabled = true;
        float offset = 1.3f;
        em.SetBursts(new[] { new ParticleSystem.Burst(0.0f, 2 * Mathf.Max(1, count / 50), 13, 0.1f) });
        for (int i = 0; i < 13; i++)
        {
            Invoke("TopUpGems", 0.2f + 0.1f * i);
        }
        gemsEmitter.Play();

        gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>().Animate(count, 0);
        return offset + 0.2f;
    }

    /// <summary>
    /// Smaller version of RewardGems for the hidden item: always adds 5 gems and emits a single
    /// burst of 5 particles, with no haptics and no counter animation on the win screen.
    /// </summary>
    public void RewardGemsOnce(GameObject source, string evtItemType, string evtItemId)
    {
        RefreshGems(5, evtItemType, evtItemId);

        var pos = source.transform.position;
        pos.z = gemsEmitter.transform.position.z;
        gemsEmitter.transform.position = pos;

        var em = gemsEmitter.emission;
        em.enabled = true;
        em.SetBursts(new[] { new ParticleSystem.Burst(0.0f, 5.0f, 1, 0.1f) });
        gemsEmitter.Play();
    }

    /// <summary>
    /// Called by name through Invoke from RewardGems, once per particle burst.
    /// </summary>
    public void TopUpGems()
    {
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Light);
    }

    /// <summary>
    /// Applies diff to the saved "gems" total and animates the counter from the old to the new
    /// value, so RefreshGems(0) just shows the current balance. An analytics resource event is sent
    /// only when an item type is given and diff is not 0: gains as a Source, losses as a Sink with
    /// the absolute amount.
    /// </summary>
    public void RefreshGems(int diff, string evtItemType = "", string evtItemId = "")
    {
        int currentCoins = PlayerPrefs.GetInt("gems", 0);
        var newValue = currentCoins + diff;
        if (evtItemType != String.Empty)
        {
            if (diff > 0)
            {
                GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", diff, evtItemType,
                    evtItemId);
            }
            else if (diff < 0)
            {
                GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", Mathf.Abs(diff), evtItemType,
                    evtItemId);
            }
        }

        PlayerPrefs.SetInt("gems", newValue);
        gemsCounter.GetComponent<TextCounterController>().Animate(currentCoins, newValue);
    }

    /// <summary>
    /// Asks the Android activity for a rewarded video after marking the result as shop gems; the
    /// reward is paid later in RewardedVideoCompleted, not here.
    /// </summary>
    public void TryGetGems()
    {
        rewardedVideoTarget = RewardedVideoTarget.GEMS_SHOP;
        Debug.Log("视频TryGetGems="+transform.name);
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
         .GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("showVideo", transform.name);
    }
    /// <summary>
    /// Logs that the player accepted the offer, separately for bonus and normal levels, then
    /// requests a rewarded video that multiplies the end-of-level reward.
    /// </summary>
    public void TryGetMoreGems()
    {
        if (isPlayingBonus)
        {
            GameAnalytics.NewDesignEvent("ClaimMoreBonus:Accept");
        }
        else
        {
            GameAnalytics.NewDesignEvent("ClaimMore:Accept");
        }

        rewardedVideoTarget = RewardedVideoTarget.GEMS_GAMEOVER;

        Debug.Log("视频TryGetMoreGems="+transform.name);
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
         .GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("showVideo", transform.name);
    }

    /// <summary>
    /// Switches to the shop view: moves the camera down to y -3.45, shows the paper at half size
    /// under the god rays, locks folding and hides the goal outline and the other UI. Nothing is
    /// restored on closing; CloseShop reloads the scene instead.
    /// </summary>
    public void OpenShop()
    {
        hiddenItem.gameObject.SetActive(false);

        GameAnalytics.NewDesignEvent("shop_opened");
        var camPos = Camera.main.transform.position;
        camPos.y = -3.45f;
        Camera.main.transform.position = camPos;
        paper.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        shopSkinGodRays.SetActive(true);
        shopSkinGodRays.transform.localScale = new Vector3(0.625f, 0.625f, 1);
        shopSkinGodRays.GetComponent<Animator>().speed = 0.25f;
        paper.Lock();
        level.gameObject.SetActive(false);
        menuUI.SetActive(false);
        gameplayUI.SetActive(false);
        shopUI.SetActive(true);
    }

    /// <summary>
    /// Resets both shop buttons to the Idle animation and full scale, then highlights and enables
    /// random unlock only when the current pack still has locked skins. The price shown is
    /// gemsPerSkin * packId, for example 100 * 3 = 300 in pack 3.
    /// </summary>
    public void RefreshUnlockSkinButtonState()
    {
        shopUI_GemsButton.GetComponent<Animator>().Play("Idle", -1, 0);
        shopUI_GemsButton.transform.localScale = Vector3.one;
        shopUI_UnlockRandomButton.GetComponent<Animator>().Play("Idle", -1, 0);
        shopUI_UnlockRandomButton.transform.localScale = Vector3.one;
        if (shop.CanUnlockNewSkinsInCurrentPack())
        {
            shopUI_UnlockRandomButton.GetComponent<Animator>().Play("Feature", -1, 0);
            shopUI_UnlockRandomButton.GetComponent<Button>().interactable = true;
        }
        else
        {
			shopUI_UnlockRandomButton.GetComponent<Button>().interactable = false;
        }

		shopUI_UnlockRandomButton.transform.GetChild(0).GetComponent<Text>().text = "" + GlobalManager.GetInstance().gemsPerSkin * (1 + (shop.packId - 1));
		shopUI_GemsButton.transform.GetChild(0).GetComponent<Text>().text = "+" + GlobalManager.GetInstance().gemsPerVideo;
    }

    /// <summary>
    /// Previews a skin on the paper. Setting the zoom to 5.75 (scaled for narrow screens) gives a
    /// bump that Update eases back to the default size; a locked skin is shown through
    /// paper.Die(true).
    /// </summary>
    public void ApplySkin(Material skin, bool locked = false)
    {
        Camera.main.orthographicSize = 5.75f / cameraSizeAspectMultiplier;
        paper.SetSkin(skin);
        paper.ResetShaders();

        if (locked)
        {
            paper.Die(true);
        }
    }

    /// <summary>
    /// Leaves the shop by reloading the scene, which undoes every camera, scale and UI change made
    /// in OpenShop.
    /// </summary>
    public void CloseShop()
    {
        Restart();
    }

    /// <summary>
    /// Even-odd ray test on x and y only, ignoring z. Each edge that straddles the point's y flips
    /// inside when the point lies to the left of where the edge crosses that y. A horizontal edge
    /// never straddles, so the &amp;&amp; keeps the division by zero from being evaluated. The
    /// polygon must have at least one point, because the first edge closes from the last point back
    /// to the first.
    /// </summary>
    public bool IsPointInPolygon(Vector3 point, Vector3[] polygon)
    {
        int polygonLength = polygon.Length, i = 0;
        bool inside = false;

        // x, y for tested point.
        float pointX = point.x, pointY = point.y;

        // start / end point for the current polygon segment.
        float startX, startY, endX, endY;
        Vector3 endPoint = polygon[polygonLength - 1];
        endX = endPoint.x;
        endY = endPoint.y;

        while (i < polygonLength)
        {
            startX = endX;
            startY = endY;
            endPoint = polygon[i++];
            endX = endPoint.x;
            endY = endPoint.y;
            inside ^= (endY > pointY ^ startY > pointY) /* ? pointY inside [startY;endY] segment ? */
                      && /* if so, test if it is under the segment */
                      ((pointX - endX) < (pointY - endY) * (startX - endX) / (startY - endY));
        }


        return inside;
    }

    /// <summary>
    /// Rotates point around pivot by Euler angles in degrees.
    /// </summary>
    Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angle)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angle) * dir; // rotate it
        point = dir + pivot; // calculate rotated point

        return point; // return it
    }

    /// <summary>
    /// Runs before Start and before any other script's Start, so other components can use Instance
    /// from their own Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        noAdsButton.SetActive(false);
        gameoverUI_noAdsButton.SetActive(false);
    }

    /// <summary>
    /// Counts taps toward pressTaps; Start turns on pressBuild once that count reaches 10.
    /// </summary>
    public void PressRoutine()
    {
        GlobalManager.GetInstance().pressTaps += 1;
    }

    /// <summary>
    /// Pays out according to the target set just before the video was requested; exactly one branch
    /// matches the enum value.
    /// </summary>
    private void RewardedVideoCompleted()
    {
        // This will be invoked only if the shown video is a rewarded video
        // and user was not skipping the video.
        if (rewardedVideoTarget == RewardedVideoTarget.SKIP)
        {
            SkipLevel();
        }

        if (rewardedVideoTarget == RewardedVideoTarget.GEMS_SHOP)
        {
            RewardGems(shopUI_GemsButton, GlobalManager.GetInstance().gemsPerVideo, "Shop",
                "gems-for-video");
            RefreshUnlockSkinButtonState();
        }

        if (rewardedVideoTarget == RewardedVideoTarget.GEMS_GAMEOVER)
        {
            // A reward of 40 becomes 200; the counter animates between the two values and
            // GameoverAction pays the new amount a second later, after the No Thanks timer is
            // cancelled so that button cannot appear in the meantime.
            int currentReward = remainingRewardGems;
            remainingRewardGems = remainingRewardGems * 5;

            multipliedGemsByWatchingVideo = true;

            gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>()
                .Animate(currentReward, remainingRewardGems);
            gameoverClaimMoreButton.SetActive(false);
            gameoverNoThanksButton.SetActive(false);
            CancelInvoke("ShowNoThanks");
            Invoke("GameoverAction", 1);
        }
    }

    /// <summary>
    /// Builds the round: Android hooks, localised labels, screen fitting, level choice (normal or
    /// bonus), tutorial, background colour, skip offer, skin and bonus HP icons. SetupLevel must
    /// run after isPlayingBonus and levelOverdose are known, since it reads both.
    /// </summary>
    void Start()
    {
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
         .GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("set_unity");
        currentActivity.Call("start_music");
        // Everything after this line that depends on pressBuild (tutorial, skip without video,
        // finger marker) uses the value computed here.
        pressBuild = GlobalManager.GetInstance().pressTaps >= 10;
        m_winChecker = new WinChecker(m_goalTexture, m_paperTexture);
        // Each child whose name contains "Text" gets the built-in Arial font and a localised
        // string; the same pattern repeats for the other panels below.
        foreach (Transform child in menuUI.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "皮肤";
            }
        }
        foreach (Transform child in gameplayUI.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                if (child.GetComponent<Text>().text == "skip")
                {
                    child.GetComponent<Text>().text = "跳过";
                }
            }
        }
        foreach (Transform child in shopUI.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "随机解锁";
            }
        }
        foreach (Transform child in bonusRemainingUi.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                child.GetComponent<Text>().text = "奖励关卡";
            }
        }
        gameplayUI.SetActive(true);
        menuUI.SetActive(true);
        shopUI.SetActive(false);
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;

        // Adapt UI to the screen
        float safeAspectRatio = 0.5633803f; // Width / Height
        // Aspect is width over height, for example 1080 x 1920 gives 0.5625.
        float currentAspectRatio = (1.0f * Screen.width) / Screen.height;

        // Wider screens than the reference make the canvas match height. Narrower ones keep width
        // matching and store the ratio, so 0.5625 gives about 0.9985, which enlarges shop and
        // default camera sizes slightly.
        if (currentAspectRatio > safeAspectRatio)
        {
            gameoverUI.transform.parent.parent.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
        else
        {
            var camPosFactor = currentAspectRatio / safeAspectRatio;
            cameraSizeAspectMultiplier = camPosFactor;
        }

        shopCameraScale /= cameraSizeAspectMultiplier;
        defaultCameraSize /= cameraSizeAspectMultiplier;
        // The round opens at the shop zoom and Update eases it towards defaultCameraSize, giving
        // an intro zoom.
        Camera.main.orthographicSize = shopCameraScale;

        // Adapt UI to the screen END //

        levelNumber = PlayerPrefs.GetInt("level", 1);

        pickFrom = levelPack;
        if (levelNumber <= tutorialPack.levels.Count)
        {
            pickFrom = tutorialPack;
        }

        // is Bonus
        if ((levelNumber % GlobalManager.GetInstance().levelsPerBonus) == 0)
        {
            isPlayingBonus = true;

            remainingUi.SetActive(false);
            bonusRemainingUi.SetActive(true);

            // Integer division gives the zero-based bonus index, for example level 10 with 5
            // levels per bonus gives 10 / 5 - 1 = 1.
            var bonusSeed = Mathf.Max(0,
                Mathf.FloorToInt((levelNumber / GlobalManager.GetInstance().levelsPerBonus) - 1));

            // Past the end of the list, the bonus levels are reshuffled for each full cycle. With
            // 4 bonus levels and bonusSeed 9, the shuffle is seeded with 9 / 4 = 2 and entry 9 % 4
            // = 1 is taken. The same level number always maps to the same bonus, and no bonus
            // repeats within a cycle.
            if (bonusSeed >= bonusLevels.Count)
            {
                var randomSeed = Mathf.FloorToInt(bonusSeed / bonusLevels.Count);
                // The global Random state is saved and restored around the seeded shuffle so later
                // random calls are not tied to the level number.
                var savedState = UnityEngine.Random.state;
                UnityEngine.Random.InitState(randomSeed);
                var seed = new List<int>();
                var picked = new List<int>();
                for (var i = 0; i < bonusLevels.Count; i++)
                {
                    seed.Add(i);
                }

                for (var i = 0; i < bonusLevels.Count; i++)
                {
                    var newIndex = UnityEngine.Random.Range(0, seed.Count);
                    newIndex = Mathf.Clamp(newIndex, 0, seed.Count - 1);
                    picked.Add(seed[newIndex]);
                    seed.RemoveAt(newIndex);
                }

                bonusLevelNumber = picked[bonusSeed % bonusLevels.Count];

                UnityEngine.Random.state = savedState;
            }
            else
            {
                bonusLevelNumber = bonusSeed;
            }

            acc.gameObject.SetActive(false);
        }
        else
        {
            isPlayingBonus = false;

            remainingUi.SetActive(true);
            bonusRemainingUi.SetActive(false);
        }

        // Bonus levels are never transformed, even when the normal pack has run past its loop.
        levelOverdose = pickFrom.IsExceededLoop() && !isPlayingBonus;

        // A bonus level starts at its current stage, which is 0 after a scene load.
        SetupLevel(!isPlayingBonus ? pickFrom.GetCurrentLevel() : bonusLevels[bonusLevelNumber].stages[bonusLevelStep]);

        if (!levelOverdose)
        {
            // Tutorial only on levels 1 and 3, and only before pressBuild is on and before the
            // pack has looped.
            if (levelNumber == 3 || levelNumber == 1)
            {

                if (!pressBuild)
                {
                    foreach (Transform child in tutorial.GetComponentsInChildren<Transform>())
                    {
                        if (child.name.Contains("Text"))
                        {
                            child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                            child.GetComponent<Text>().text = "拖纸折叠";
                        }
                    }
                    tutorial.SetActive(true);

                    if (levelNumber == 3)
                    {
                        tutorial.transform.GetChild(0).GetComponent<Animator>().Play("Tutorial2_1");
                        tutorial.transform.GetChild(2).GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                        tutorial.transform.GetChild(2).GetComponent<Text>().text = "折叠多次\n适应目标";
                    }
                }
                else
                {
                    tutorial.SetActive(false);
                }
            }
            else
            {
                tutorial.SetActive(false);
            }
        }
        else
        {
            tutorial.SetActive(false);
        }

        float bgHue;
        float bgSaturation;
        float bgValue;
        Color.RGBToHSV(Camera.main.backgroundColor, out bgHue, out bgSaturation, out bgValue);

        // From level 2 on, the background keeps the camera's saturation and value but takes the
        // hue saved by IncrementLevelRoutine.
        if (PlayerPrefs.GetInt("level", 1) > 1)
        {
            Camera.main.backgroundColor = Color.HSVToRGB(PlayerPrefs.GetFloat("levelColor"), bgSaturation, bgValue);
        }

        levelLabelField.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        levelLabelField.text = "关卡 " + PlayerPrefs.GetInt("level", 1);

        // After skipAttempts restarts of the same normal level, the skip button is offered and the
        // offer is logged.
        if (!isPlayingBonus && PlayerPrefs.GetInt("restartCount", 0) >= GlobalManager.GetInstance().skipAttempts)
        {
            suggestSkip = true;
            Analytics.LevelSkipSuggestedEvent(m_currentLevel);
            GameAnalytics.NewDesignEvent("skipoffer_level_" + levelNumber);
        }

        shop.RefreshSelectedSkin(true);

        if (shop.CanUnlockNewSkins())
        {
            customizeButton.transform.GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            customizeButton.GetComponent<Animator>().Play("Idle");
        }

        paper.SetSkin(shop.GetSelectedSkin().mat);
        paper.ResetShaders();

        if (isPlayingBonus)
        {
            Invoke("BonusLevelRoutine", 0.25f);
            // HP slots start dimmed; FoldComplete turns one white per completed stage.
            for (var i = 0; i < bossHp.Length; i++)
            {
                bossHp[i].color = new Color(0, 0, 0, 0.25f);
            }

            float pushRightOffset = 0;

            // Slots beyond the bonus level's stage count are hidden, and each hidden slot adds
            // 37.5 to a shift applied to every slot, so 5 slots and 3 stages hide 2 and shift all
            // by 75.
            for (var i = 0; i < bossHp.Length; i++)
            {
                if (i >= bonusLevels[bonusLevelNumber].stages.Length)
                {
                    pushRightOffset += 37.5f;
                    bossHp[i].gameObject.SetActive(false);
                }
            }

            for (var i = 0; i < bossHp.Length; i++)
            {
                var targetPos = bossHp[i].GetComponent<RectTransform>().anchoredPosition;
                targetPos.x += pushRightOffset;
                bossHp[i].GetComponent<RectTransform>().anchoredPosition = targetPos;
            }

            GenerateBg();
        }

        // Shows the saved gem balance without sending analytics.
        RefreshGems(0);

        noAdsButton.SetActive(false);
        if (Application.platform == RuntimePlatform.Android)
        {
            restoreButton.SetActive(false);
        }

        hiddenItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads a level or bonus stage into the goal outline and WinChecker. positionCount must be set
    /// before SetPosition. On a looped level each point is optionally mirrored in x and then turned
    /// by the saved angle of 90, 180 or 270 degrees about the origin. The average of the final
    /// points places the accuracy label and the gem bump particle.
    /// </summary>
    private void SetupLevel(LevelData currLevel)
    {
        m_currentLevel = currLevel;
        level.positionCount = m_currentLevel.goalContour.Count;
        completePercentage = GlobalManager.GetInstance().passrate;
        var randomAngle = PlayerPrefs.GetInt("randomizedLevelAngle", 90);
        var hFlip = PlayerPrefs.GetInt("levelFlip", 0) == 1;
        Vector3 average = Vector3.zero;
        for (int i = 0; i < m_currentLevel.goalContour.Count; i++)
        {
            if (!levelOverdose || isPlayingBonus)
            {
                level.SetPosition(i, m_currentLevel.goalContour[i]);
            }
            else
            {
                var levelPos = m_currentLevel.goalContour[i];
                if (hFlip)
                {
                    levelPos.x *= -1;
                }

                level.SetPosition(i, Quaternion.Euler(0, 0, randomAngle) * levelPos);
            }

            average += level.GetPosition(i);
        }

        // The goal must be handed to WinChecker only after every outline position is written,
        // because it reads the line renderer.
        var goalMesh = m_winChecker.UpdateGoal(level, m_currentLevel);
        m_goalMeshDebug.mesh = goalMesh;
        average /= level.positionCount;
        acc.transform.position = average;
        acc.color = new Color(1, 1, 1, 0);

        gemsBumpParticle.transform.position = average;
        // Later bonus stages hide the goal outline and play the start-line fill animation instead,
        // resetting the outline's scrolling texture.
        if (isPlayingBonus && bonusLevelStep > 0)
        {
            level.gameObject.SetActive(false);
            levelStartLine.gameObject.SetActive(true);
            levelStartLine.loop = false;
            levelStartLine.GetComponent<FillingLineController>().Animate();
            level.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0));
        }
        else
        {
            levelStartLine.gameObject.SetActive(false);

        }
    }

    /// <summary>
    /// Starts the outline's texture scroll from zero by recording the time Update measures from,
    /// and shows the outline.
    /// </summary>
    public void LevelStarted()
    {
        timeOffset = Time.time;
        level.gameObject.SetActive(true);
    }

    /// <summary>
    /// Tiles the background with an 11 by 11 grid of prefab copies (both loops include gridCount)
    /// spaced 1.4 apart from -7 to 7, every even row shifted right by 0.7. Each copy sits at z 400
    /// and is 0.05 darker in value than the camera background; the template is hidden afterwards.
    /// </summary>
    void GenerateBg()
    {
        var bgOffsetX = 7.0f;
        var bgOffsetY = 7.0f;
        var gridCount = 10;

        // The sprite is picked by level number, wrapping with modulo.
        bgPrefab.GetComponent<SpriteRenderer>().sprite = bgSprites[levelNumber % bgSprites.Length];

        for (var i = 0; i <= gridCount; i++)
        {
            for (var j = 0; j <= gridCount; j++)
            {
                var generated = Instantiate(bgPrefab);
                generated.transform.position = new Vector3(-bgOffsetX + (bgOffsetX * 2f / gridCount) * i +
                                                           ((j % 2 != 0 ? 0 : (bgOffsetX * 2f / gridCount) / 2)),
                    -bgOffsetY + (bgOffsetY * 2f / gridCount) * j, 400f);
                var hue = 0f;
                var saturation = 0f;
                var value = 0f;
                Color.RGBToHSV(Camera.main.backgroundColor, out hue, out saturation, out value);
                generated.GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, saturation, value - 0.05f);
            }
        }

        bgPrefab.SetActive(false);
    }

    /// <summary>
    /// Called after each fold. It updates the tutorial and fold counter, then decides between win,
    /// next bonus stage, failure or, in a bonus level, undoing the fold.
    /// </summary>
    public void FoldComplete()
    {
        if (!levelOverdose)
        {
            if (levelNumber == 1 || levelNumber == 3)
            {
                if (!pressBuild)
                {
                    // The tutorial checks run before folds is decremented, so on level 3 the first
                    // fold sees 5 and plays the second hint, and the second fold sees 4 and hides
                    // it; level 1 hides it on the first fold.
                    if (levelNumber == 3 && folds == 5)
                    {
                        tutorial.transform.GetChild(0).GetComponent<Animator>().Play("Tutorial2_2");
                    }

                    if (folds < 5 || levelNumber == 1)
                    {
                        tutorial.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Bonus levels do not use the fold limit, so only normal levels lose a fold here.
        if (!isPlayingBonus)
        {
            TapticManager.Impact(ImpactFeedback.Light);

            folds--;

            for (var i = 0; i < foldIcons.Length; i++)
            {
                foldIcons[i].color = folds > i ? Color.white : new Color(1, 1, 1, 0.25f);
            }
        }

        // A fold wins if the overlap is at the pass rate now or was within the last 0.5 s.
        if (CheckOverlapPercentage() >= completePercentage || sinceWinTime > 0)
        {
            if (isPlayingBonus)
            {
                var stage = bonusLevels[bonusLevelNumber].stages[bonusLevelStep];

                // Holding Space or a zero goal position leaves the paper where it is instead of
                // snapping it to the stage's goal.
                if (!Input.GetKey(KeyCode.Space) && !stage.bonusGoalPosition.Equals(Vector3.zero))
                {
                    paper.FinishFold(stage.bonusGoalPosition, stage.bonusGoalPinPosition);
                }
            }

            // Incremented on normal levels too; there the condition below is true through
            // !isPlayingBonus anyway.
            bonusLevelStep++;
            if (!isPlayingBonus || bonusLevelStep == bonusLevels[bonusLevelNumber].stages.Length)
            {
                if (isPlayingBonus)
                {
                    // On the final stage the finished shape is centred and the reward texture is
                    // placed 0.75 above the paper, scaled by the larger side of the paper's
                    // bounds.
                    levelCompletePaperPosDiff = level.GetComponent<Renderer>().bounds.center;
                    canLerpPaper = true;
                    paper.OnBossFinished();

                    Vector3 bonusPos = paper.transform.position + Vector3.up * 0.75f;
                    bonusPos.x = 0;
                    bonusPos.z = Camera.main.transform.position.z + 10;

                    bonusLevelSkin.transform.position = bonusPos;
                    var bonusSprite = bonusLevels[bonusLevelNumber].texture;
                    bonusLevelSkin.sprite = bonusSprite;
                    Bounds bounds = paper.GetBounds();
                    float biggerSide = Mathf.Max(bounds.size.x, bounds.size.y);
                    var xScaleOffset = 1.04f * (biggerSide / 3.022673f);
                    bonusLevelSkin.transform.localScale = bonusLevelSkin.transform.localScale * xScaleOffset;

                    if (hiddenItem.activeSelf)
                    {
                        hiddenItem.SetActive(false);
                    }
                }
                levelCompletedLine.GetComponent<FillingLineController>().Animate();
                paper.Lock();
                playing = false;
                level.startColor = level.endColor = Color.green;
                GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game");
            }
            else
            {
                // Not the final stage: the next stage's goal replaces the current one and play
                // continues.
                SetupLevel(bonusLevels[bonusLevelNumber].stages[bonusLevelStep]);
            }
            if (isPlayingBonus)
            {
                TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);

                for (var i = 0; i < bossHp.Length; i++)
                {
                    bossHp[i].color = bonusLevelStep > i ? Color.white : new Color(0, 0, 0, 0.25f);
                }

                // Zooms in on each bonus stage; Update eases the camera back.
                Camera.main.orthographicSize = 4.85f / cameraSizeAspectMultiplier;

                gemsBumpParticle.Emit(10);
            }
        }
        else
        {
            // Out of folds without reaching the pass rate: the paper dies and is locked and the
            // fail screen is shown. With folds left on a bonus level the fold is undone instead,
            // so a bonus level cannot be failed this way.
            if (folds == 0)
            {
                paper.Die(false);
                paper.Lock();
                playing = false;
                FailRoutine();
                restartButton.GetComponent<Animator>().Play("Feature", -1, 0);
                GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game");
                GameAnalytics.NewDesignEvent("failed_percentage", CheckOverlapPercentage());
                GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, "game",
                    "level" + levelNumber, (int)CheckOverlapPercentage());
            }
            else
            {
                if (isPlayingBonus)
                {
                    paper.RevertFold();
                }
            }
        }
    }

    /// <summary>
    /// Shows the out-of-moves label and the restart button. Update also calls it on each tap after
    /// a failure, so only the first call shows the interstitial and logs the failure.
    /// </summary>
    public void FailRoutine()
    {
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
         .GetStatic<AndroidJavaObject>("currentActivity");
        foreach (Transform child in gameoverRestartButton.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "重新开始";
            }
        }
        if (!m_levelFailed)
        {
            currentActivity.Call("showInters");
            Analytics.LevelFailedEvent(m_currentLevel);
        }

        m_levelFailed = true;
        outOfMovesLabel.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); outOfMovesLabel.GetComponent<Text>().text = "超出限制"; 
        outOfMovesLabel.SetActive(true);
        outOfMovesLabel.GetComponent<Animator>().Play("Appear", -1, 0);
        gameoverRestartButton.SetActive(true);
    }

    /// <summary>
    /// Invoked 0.25 s after Start on bonus levels to show the bonus banner.
    /// </summary>
    public void BonusLevelRoutine()
    {
        bonusLevelLabel.SetActive(true);
        bonusLevelLabel.GetComponent<Animator>().Play("Appear", -1, 0);
        bonusLevelLabel.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); bonusLevelLabel.GetComponent<Text>().text = "奖励!";
    }

    /// <summary>
    /// Shows message in the bonus banner; hide is passed to the Animator's "hide" parameter.
    /// </summary>
    public void BonusLevelReveal(string message, bool hide = true)
    {
        bonusLevelLabel.SetActive(true);
        bonusLevelLabel.GetComponent<Animator>().SetBool("hide", hide);
        bonusLevelLabel.GetComponent<Animator>().Play("Appear", -1, 0);
        Debug.Log("奖励显示=="+ message);
        bonusLevelLabel.GetComponent<Text>().text = message;
    }

    /// <summary>
    /// Runs the win screen: interstitial, zoom, particles, the level label coloured like the
    /// background, then saves progress through IncrementLevelRoutine and sets up the reward buttons
    /// and gem amount.
    /// </summary>
    public void WinRoutine()
    {
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
         .GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("showInters");
        foreach (Transform child in gameoverClaimMoreButton.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                Debug.Log("游戏结束111=="+ child.GetComponent<Text>().text);
                if (child.GetComponent<Text>().text == "claim   5")
                {
                    child.GetComponent<Text>().text = "领取   5";
                }
            }
        }
        foreach (Transform child in gameoverClaimButton.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "领取";
            }
        }
        foreach (Transform child in gameoverUI.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "奖励关卡";
            }
        }
        restartButton.GetComponent<Button>().interactable = false;
        // The promo square appears only on iPhone, on normal levels that are a multiple of
        // levelsPerTelbetorSquare.
        if ((Application.platform == RuntimePlatform.IPhonePlayer) && (levelNumber % GlobalManager.GetInstance().levelsPerTelbetorSquare == 0) && !isPlayingBonus)
        {
            TelbetorPromo.ShowSquare(telbetorSquarePos.transform.position, Camera.main);
        }
        Camera.main.orthographicSize = 4.5f / cameraSizeAspectMultiplier;

        Analytics.LevelCompleteEvent(m_currentLevel, (int)CheckOverlapPercentage());

        var paperPosition = winParticle.transform.position;
        paperPosition.x = 0;
        paperPosition.y = -0.93f;
        winParticle.transform.position = paperPosition;
        winParticle.Play();
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);

        gameoverUI.SetActive(true);
        gameoverUI_Label.font = Resources.GetBuiltinResource<Font>("Arial.ttf"); gameoverUI_Label.text =
            "关卡 " + PlayerPrefs.GetInt("level", 1) + "\n<color='#" +
            (ColorUtility.ToHtmlStringRGB(Camera.main.backgroundColor) + "'>完成!</color>");
        if (!isPlayingBonus && UnityEngine.Random.value > 0.25f && levelNumber > 3)
        {
            gameoverUI_noAdsButton.SetActive(false);
        }

        IncrementLevelRoutine();
        Invoke("SecondaryTaptic", 0.1f);
        // The claim-more offer is shown every levelsPerEarnMore levels and on all bonus levels,
        // with No Thanks appearing after 3 s; other levels get the plain claim button.
        if (levelNumber % GlobalManager.GetInstance().levelsPerEarnMore == 0 || isPlayingBonus)
        {
            if (isPlayingBonus)
            {
                GameAnalytics.NewDesignEvent("ClaimMoreBonus:Suggest");
            }
            else
            {
                GameAnalytics.NewDesignEvent("ClaimMore:Suggest");
            }

            gameoverClaimMoreButton.SetActive(true);
            Invoke("ShowNoThanks", 3);
        }
        else
        {
            gameoverClaimButton.SetActive(true);
        }


        remainingRewardGems = GlobalManager.GetInstance().gemsPerLevel;

        // Normal levels lose 10 percent of gemsPerLevel for each point below 100 percent overlap,
        // counting at most 2 points. With 50 gems, 98 percent or less gives 50 - 10 = 40, 99 gives
        // 45 and 100 gives 50. Bonus levels pay double instead.
        if (!isPlayingBonus)
        {
            remainingRewardGems -= (int)(GlobalManager.GetInstance().gemsPerLevel * 0.1f *
                                         (100 - Mathf.Clamp((int)CheckOverlapPercentage(), 98, 100)));
        }
        else
        {
            remainingRewardGems = remainingRewardGems * 2;
        }

        gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>().Animate(0, remainingRewardGems);

        if (isPlayingBonus)
        {
            // Swaps each known English bonus name for its localised label in place; names not
            // listed stay unchanged, and an already renamed entry matches no branch.
            for (int i = 0; i < bonusLevels.Count; i++)
            {
                Debug.Log("皮肤="+ bonusLevels[i].name);
                if (bonusLevels[i].name == "Phone")
                {
                    bonusLevels[i].name = "电话";
                }
                else if (bonusLevels[i].name == "Crown")
                {
                    bonusLevels[i].name = "王冠";
                }
                else if (bonusLevels[i].name == "Boat")
                {
                    bonusLevels[i].name = "小船";
                }
                else if (bonusLevels[i].name == "Rose")
                {
                    bonusLevels[i].name = "玫瑰";
                }
                else if (bonusLevels[i].name == "Penguin")
                {
                    bonusLevels[i].name = "企鹅";
                }
                else if (bonusLevels[i].name == "Swan")
                {
                    bonusLevels[i].name = "天鹅";
                }
                else if (bonusLevels[i].name == "Dog")
                {
                    bonusLevels[i].name = "小狗";
                }
                else if (bonusLevels[i].name == "Stingray")
                {
                    bonusLevels[i].name = "黄貂鱼";
                }
                else if (bonusLevels[i].name == "Butterfly")
                {
                    bonusLevels[i].name = "蝴蝶";
                }
                else if (bonusLevels[i].name == "Mustache")
                {
                    bonusLevels[i].name = "胡子";
                }
                else if (bonusLevels[i].name == "Whale")
                {
                    bonusLevels[i].name = "鲸鱼";
                }
                else if (bonusLevels[i].name == "Magnet")
                {
                    bonusLevels[i].name = "磁铁";
                }
                else if (bonusLevels[i].name == "Plane")
                {
                    bonusLevels[i].name = "飞机";
                }
                else if (bonusLevels[i].name == "Tetris")
                {
                    bonusLevels[i].name = "俄罗斯方块";
                }
                else if (bonusLevels[i].name == "Cat")
                {
                    bonusLevels[i].name = "猫";
                }
                else if (bonusLevels[i].name == "Strawberry")
                {
                    bonusLevels[i].name = "草莓";
                }
                else if (bonusLevels[i].name == "Heart")
                {
                    bonusLevels[i].name = "心";
                }
                else if (bonusLevels[i].name == "Bird")
                {
                    bonusLevels[i].name = "鸟";
                }
                else if (bonusLevels[i].name == "Shoe")
                {
                    bonusLevels[i].name = "鞋";
                }
                else if (bonusLevels[i].name == "Letter T")
                {
                    bonusLevels[i].name = "字母 T";
                }
                else if (bonusLevels[i].name == "Snail")
                {
                    bonusLevels[i].name = "蜗牛";
                }
                else if (bonusLevels[i].name == "Knife")
                {
                    bonusLevels[i].name = "刀";
                }
                else if (bonusLevels[i].name == "Shirt")
                {
                    bonusLevels[i].name = "衬衫";
                }
                else if (bonusLevels[i].name == "Crane")
                {
                    bonusLevels[i].name = "吊车";
                }
                else if (bonusLevels[i].name == "Flag")
                {
                    bonusLevels[i].name = "旗帜";
                }
                else if (bonusLevels[i].name == "Sombrero")
                {
                    bonusLevels[i].name = "墨西哥帽";
                }
                else if (bonusLevels[i].name == "Zigzag")
                {
                    bonusLevels[i].name = "之字";
                }
                else if (bonusLevels[i].name == "Fox")
                {
                    bonusLevels[i].name = "狐狸";
                }
            }
            // Bonus wins show the shape's name in the banner and the reward texture in place of
            // the paper.
            BonusLevelReveal(bonusLevels[bonusLevelNumber].name, false);
            gameoverUI_Label.gameObject.SetActive(false);
            bonusLevelLabelField.font = Resources.GetBuiltinResource<Font>("Arial.ttf"); bonusLevelLabelField.text = "完成关卡!";
            gameoverUI.GetComponent<Image>().enabled = false;
            paper.gameObject.SetActive(false);
            bonusLevelSkin.gameObject.SetActive(true);
        }
    }

    public void ShowRateUsAndroid()
    {
        Instantiate(m_rateUsPrefab);
    }

    /// <summary>
    /// Invoked 3 s after the claim-more offer; RewardedVideoCompleted cancels it if the video was
    /// watched first.
    /// </summary>
    void ShowNoThanks()
    {
        foreach (Transform child in gameoverNoThanksButton.GetComponentsInChildren<Transform>())
        {
            if (child.name.Contains("Text"))
            {
                child.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf"); child.GetComponent<Text>().text = "不，谢谢";
            }
        }
        gameoverNoThanksButton.SetActive(true);
    }

    public void OnRewardFreeGemsForNotification()
    {
    }

    /// <summary>
    /// Waits delay seconds before NotificationBoss.Init is called.
    /// </summary>
    IEnumerator AskForNotificationWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        NotificationBoss.Init();
    }

    /// <summary>
    /// Saves the move to the next level: asks for notification permission from level 3 on if not
    /// yet allowed, bumps the level, resets the restart count and stores a new background hue, a
    /// rotation of 90, 180 or 270 degrees and a 50 percent mirror flip for the next level. The pack
    /// only advances on normal levels, so a bonus level does not use up a pack level.
    /// </summary>
    void IncrementLevelRoutine()
    {
        if (levelNumber >= 3)
        {
            if (!NotificationBoss.IsAllowedToNotify())
            {
                StartCoroutine(AskForNotificationWithDelay(1.8f));
            }
        }

        GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game",
            "level" + levelNumber);

        PlayerPrefs.SetInt("level", PlayerPrefs.GetInt("level", 1) + 1);
        PlayerPrefs.SetFloat("levelColor", UnityEngine.Random.value);
        PlayerPrefs.SetInt("restartCount", 0);
        // Random.Range with ints excludes the upper bound, so this gives 1 to 3 times 90.
        PlayerPrefs.SetInt("randomizedLevelAngle", UnityEngine.Random.Range(1, 4) * 90);
        PlayerPrefs.SetInt("levelFlip", UnityEngine.Random.value <= 0.5 ? 0 : 1);
        if (!isPlayingBonus)
        {
            pickFrom.SwitchToNextLevel();
        }
    }

    void SecondaryTaptic()
    {
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Analytics.ApplicationPauseEvent();
        }
        else
        {
            Analytics.ApplicationResumeEvent();
        }
    }

    void OnApplicationQuit()
    {
        Analytics.ApplicationQuitEvent();
    }

    /// <summary>
    /// Ends the round by reloading scene 0, which rebuilds this component and reads the saved
    /// progress. On iPhone the promo square is removed and a new one fetched when the level number
    /// is a multiple of levelsPerTelbetorSquare.
    /// </summary>
    public void Restart()
    {
        Debug.Log("插屏+"+transform.name);
        
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            TelbetorPromo.RemoveSquare();
            if (((levelNumber % GlobalManager.GetInstance().levelsPerTelbetorSquare) == 0))
            {
                TelbetorPromo.FetchSquare();
            }
        }
        System.GC.Collect();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Counts the restart so Start can offer a skip after skipAttempts tries.
    /// </summary>
    public void RestartLevel()
    {
        Analytics.LevelRestartEvent(m_currentLevel);
        GameAnalytics.NewDesignEvent("restart_level_" + levelNumber);
        PlayerPrefs.SetInt("restartCount", PlayerPrefs.GetInt("restartCount", 0) + 1);
        Restart();
    }

    /// <summary>
    /// Pays the end-of-level reward and reloads once the gem effect is done; after a failure it
    /// restarts the level instead. The analytics id tells normal from bonus and plain from
    /// video-multiplied rewards.
    /// </summary>
    public void GameoverAction()
    {
        if (m_levelFailed)
        {
            RestartLevel();
            return;
        }

        var evtItemId = "lvl-complete-reward";

        if (isPlayingBonus)
        {
            evtItemId = "lvl-complete-reward-bonus";
        }

        if (multipliedGemsByWatchingVideo)
        {
            evtItemId = "lvl-complete-mult-reward";

            if (isPlayingBonus)
            {
                evtItemId = "lvl-complete-mult-reward-bonus";
            }
        }

        var delay = RewardGems(gameoverRewardGemsContainer.transform.GetChild(1).GetChild(0).gameObject
            , remainingRewardGems, "Gameplay", evtItemId);
        Invoke("Restart", delay);

        // No Thanks being visible here means the player declined the multiplier; after a watched
        // video it was hidden first, so no denial is logged.
        if (gameoverNoThanksButton.activeSelf)
        {
            if (isPlayingBonus)
            {
                GameAnalytics.NewDesignEvent("ClaimMoreBonus:Deny");
            }
            else
            {
                GameAnalytics.NewDesignEvent("ClaimMore:Deny");
            }
        }

        gameoverClaimButton.SetActive(false);
        gameoverClaimMoreButton.SetActive(false);
        gameoverNoThanksButton.SetActive(false);
    }

    /// <summary>
    /// The target is set first so that RewardedVideoCompleted skips the level once the video ends;
    /// with pressBuild the skip happens at once with no video.
    /// </summary>
    public void TrySkipLevel()
    {

        rewardedVideoTarget = RewardedVideoTarget.SKIP;

        if (pressBuild)
        {
            SkipLevel();
        }
        else
        {
            Debug.Log("视频Skip=" + transform.name);
            AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
             .GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("showVideo", transform.name);
        }
    }

    /// <summary>
    /// Skipping saves progress like a win, without a reward, and reloads.
    /// </summary>
    public void SkipLevel()
    {
        Analytics.LevelSkippedEvent(m_currentLevel);
        GameAnalytics.NewDesignEvent("skip_level_" + levelNumber);
        IncrementLevelRoutine();
        Restart();
    }

    /// <summary>
    /// Overlap between paper and goal in percent, compared against completePercentage.
    /// </summary>
    float CheckOverlapPercentage()
    {
        return m_winChecker.CalculateWinPercentage(paper);
    }

    #region Camera position lerp

    float levelTime = 0.0f;
    float timeOffset;

    #endregion

    /// <summary>
    /// Per-frame work: starting play on tap, scrolling the outline, easing the camera back to its
    /// default size, centring a finished bonus shape, live overlap scoring with the win grace
    /// window, the accuracy label, the skip button, the fail fade, the finger marker and collecting
    /// the hidden item.
    /// </summary>
    void Update()
    {
        levelTime += Time.deltaTime;
        bool noSelectedUi = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null;
        // After a failure every tap outside selected UI shows the fail label and restart button
        // again.
        if (folds == 0 && m_levelFailed && noSelectedUi)
        {
            if (Input.GetMouseButtonDown(0))
            {
                FailRoutine();
            }
        }

        if (!playing)
        {
            // Levels 1 to 3 start without a tap; later levels start on a tap that does not land on
            // selected UI, and only from the menu, not the shop.
            if ((Input.GetMouseButtonDown(0) && noSelectedUi) || levelNumber <= 3)
            {
                if (!shopUI.activeSelf && menuUI.activeSelf)
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer && levelNumber > 3)
                    {
                        GlobalManager.GetInstance().LockTelbetorPromo();
                    }
                    menuUI.SetActive(false);
                    Analytics.LevelStartEvent(m_currentLevel);
                    GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game");
                    GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game",
                        "level" + levelNumber);
                    restartButton.SetActive(true);
                    playing = true;
                }
            }
        }

        if (!m_levelFailed)
        {
            if (level.gameObject.activeSelf)
            {
                // Scrolls the outline texture left by the seconds since LevelStarted; it stops
                // once the level is failed.
                level.GetComponent<Renderer>().material.SetTextureOffset("_MainTex",
                    new Vector2(-(Time.time - timeOffset), 0));
            }
        }

        if (shopUI.activeSelf)
        {
            // The shop eases at twice the speed of the other screens.
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, defaultCameraSize, Time.deltaTime * 8);
        }
        else
        {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, defaultCameraSize, Time.deltaTime * 4);
        }

        if (canLerpPaper)
        {
            Vector3 targetPaperPosition = Vector3.Lerp(paper.transform.position,
                levelCompletePaperPosDiff * -1 + Vector3.up * 0.75f, Time.deltaTime * 4);
            targetPaperPosition.z = 0;
            paper.transform.position = targetPaperPosition;

            // The outline and completed line follow the paper at z -499 so they are drawn in front
            // of it.
            targetPaperPosition.z = -499f;
            level.transform.position = levelCompletedLine.transform.position = targetPaperPosition;
        }

        Color targetColor = acc.color;
        if (playing)
        {
            var targetPercentage = CheckOverlapPercentage();
            // Reaching the pass rate turns the outline green and opens a 0.5 s grace window;
            // dropping below counts that window down to 0 and turns the outline white.
            if (targetPercentage >= completePercentage)
            {
                sinceWinTime = 0.5f;
                level.startColor = level.endColor = targetColor = Color.green;
            }
            else
            {
                if (sinceWinTime >= 0)
                {
                    sinceWinTime -= Time.deltaTime;
                    sinceWinTime = Mathf.Clamp(sinceWinTime, 0.0f, float.MaxValue);
                }

                level.startColor = level.endColor = targetColor = Color.white;
            }

            acc.text = (int)targetPercentage + "%";
        }


        // Hide the accuracy if the user hold the mouse button for longer time
        if (playing && Input.GetMouseButton(0) && noSelectedUi)
        {
            targetColor.a = 1;
        }
        else
        {
            targetColor.a = 0;
        }

        acc.color = Color.Lerp(acc.color, targetColor, Time.deltaTime * 8);

        var skipTargetY = 155f;

        if (suggestSkip)
        {
            skipTargetY = -55f;
        }

        skipButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,
            Mathf.Lerp(skipButton.GetComponent<RectTransform>().anchoredPosition.y, skipTargetY, Time.deltaTime * 4));
        // After a failure the outline fades towards dark grey.
        if (!playing && folds == 0 && m_levelFailed)
        {
            level.endColor = Color.Lerp(level.endColor, 
                new Color(0.25f, 0.25f, 0.25f), Time.deltaTime);
            level.startColor = level.endColor;
        }

        // The finger marker grows to 0.5 at the press point, follows the pointer while held, and
        // shrinks on release or when not playing.
        if (pressBuild)
        {
            if (Input.GetMouseButtonUp(0))
            {
                targetFingerScale = 0;
            }

            if (Input.GetMouseButtonDown(0))
            {
                var fingerPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                fingerPosition.z = -499.5f;
                pressFinger.transform.position = fingerPosition;
                targetFingerScale = 0.5f;
            }

            if (!playing)
            {
                targetFingerScale = 0;
            }

            if (Input.GetMouseButton(0))
            {
                var fingerPosition = pressFinger.transform.position;
                fingerPosition = Vector3.Lerp(fingerPosition, Camera.main.ScreenToWorldPoint(Input.mousePosition),
                    Time.deltaTime * 16);
                fingerPosition.z = -499.5f;
                pressFinger.transform.position = fingerPosition;
            }

            pressFinger.transform.localScale = Vector3.Lerp(pressFinger.transform.localScale,
                Vector3.one * targetFingerScale, Time.deltaTime * 8);
        }

        // The hidden item counts as found once its position is no longer inside the paper's
        // outline; the flag makes it trigger only once, and the gems follow a second later in
        // RewardHidden.
        if (playing && !menuUI.activeSelf && hiddenItem.activeSelf)
        {
            if (!paper.IsPointInsidePaper(new Vector2(hiddenItem.transform.position.x, hiddenItem.transform.position.y)))
            {
                if (!hiddenItemCollected)
                {
                    TapticManager.Impact(ImpactFeedback.Heavy);
                    hiddenItemCollected = true;
                    Invoke("RewardHidden", 1);
                    hiddenItem.transform.GetChild(0).gameObject.SetActive(true);
                    var hPos = hiddenItem.transform.position;
                    hPos.z = -100;
                    hiddenItem.transform.position = hPos;
                    var spriteRenderer = hiddenItem.transform.GetChild(1).GetComponent<SpriteRenderer>();
                    spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 5;
                    var spriteRenderer2 = hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>();
                    spriteRenderer2.sortingOrder = spriteRenderer2.sortingOrder + 5;
                }
            }

            if (hiddenItemCollected)
            {
                hiddenItem.transform.localScale = Vector3.Lerp(hiddenItem.transform.localScale,
                    Vector3.one * 1.75f, Time.deltaTime * 4);
                hiddenItem.transform.GetChild(1).localScale = Vector3.Lerp(hiddenItem.transform.GetChild(1).localScale,
                    Vector3.one * 0.2f, Time.deltaTime * 8);
                hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>().color = Color.Lerp(
                    hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>().color, Color.white,
                    Time.deltaTime * 6);
            }
        }
    }

    /// <summary>
    /// Hides the hidden item and pays its fixed 5-gem reward from where it was.
    /// </summary>
    void RewardHidden()
    {
        TapticManager.Impact(ImpactFeedback.Medium);
        hiddenItem.SetActive(false);
        RewardGemsOnce(hiddenItem, "Gameplay", "hidden-item");
    }
}
