// The game's one scene (build index 0), built as its scene file would be: objects, components, serialized fields, button wiring.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build recreates every object of the scene on each load, while MakeAssets and GameData.Load
/// supply what outlives loads; both must run before the first Build, as GameHost.Start does.
/// </summary>
public static class SceneBuilder
{
    // The size of the goal and paper render textures, fine enough that one row of WinChecker's cells along a goal edge stays inside the pass margin.
    public const int RenderTextureSize = 512;

    /// <summary>
    /// Written by MakeAssets and only read by Build, so every load of the scene shares these
    /// instances.
    /// </summary>
    static GameObject s_ShopButtonPrefab, s_RateUsPrefab;
    static Sprite[] s_BgSprites, s_MoreButtonSkins;

    // The prefabs and sprites the scene refers to: made once after each Engine.Reset, untouched by scene loads.
    public static void MakeAssets()
    {
        // The shop button prefab is a root object with an Image and a Button; its icon and lock
        // children are attached before Engine.Asset receives it.
        s_ShopButtonPrefab = UI("ShopButton", null, typeof(Image), typeof(Button));
        UI("icon", s_ShopButtonPrefab.transform, typeof(Image));
        UI("lock", s_ShopButtonPrefab.transform, typeof(Image));
        Engine.Asset(s_ShopButtonPrefab);
        s_RateUsPrefab = UI("RateUs", null, typeof(Image));
        Label("rateUsText", s_RateUsPrefab.transform, "rate us");
        Engine.Asset(s_RateUsPrefab);
        s_BgSprites = new[] { new Sprite("bg0"), new Sprite("bg1") };
        s_MoreButtonSkins = new[] { new Sprite("moreButton0"), new Sprite("moreButton1") };
    }

    public static void Build()
    {
        Make("GlobalManager", null, typeof(GlobalManager), typeof(GlobalShaders));

        // The camera also carries GameController, whose public fields, and through Set its
        // non-public ones, are filled below the way a scene file's serialized values would be.
        var cam = Make("Main Camera", null, typeof(Camera), typeof(GameController));
        // Along z, the camera at -500 sits just behind the line renderers at -499, and the
        // background at 400 lies far beyond them.
        cam.transform.position = new Vector3(0, 0, -500);
        cam.GetComponent<Camera>().backgroundColor = new Color(0.36f, 0.55f, 0.85f);
        var gc = cam.GetComponent<GameController>();
        gc.pressBuild = false;
        gc.tutorialPack = GameData.tutorialPack;
        gc.levelPack = GameData.levelPack;
        gc.levels = GameData.levelPack.levels;
        gc.bonusLevels = GameData.bonusLevels;
        gc.accuracyDots = new List<Vector3>();
        // Set reaches non-public fields by reflection; here m_levelPack gets the same pack object
        // as the public levelPack field.
        Set(gc, "m_levelPack", GameData.levelPack);
        // Goal and paper each get their own RenderTextureSize-square render texture with no depth
        // buffer.
        Set(gc, "m_goalTexture", new RenderTexture(RenderTextureSize, RenderTextureSize, 0));
        Set(gc, "m_paperTexture", new RenderTexture(RenderTextureSize, RenderTextureSize, 0));
        Set(gc, "m_rateUsPrefab", s_RateUsPrefab);
        gc.bgSprites = s_BgSprites;
        gc.moreButtonSkins = s_MoreButtonSkins;

        // GameHost.Show reports this Paper's bounds and the name of its child MeshRenderer's
        // material.
        gc.paper = Make("Paper", null, typeof(Paper)).GetComponent<Paper>();
        // Only the two progress lines get a FillingLineController; the plain Level line has none.
        gc.level = Line("Level", false);
        gc.levelCompletedLine = Line("LevelCompletedLine", true);
        gc.levelStartLine = Line("LevelStartLine", true);
        Set(gc, "m_goalMeshDebug", Make("GoalMeshDebug", null, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>());
        gc.acc = Make("acc", null, typeof(TextMesh)).GetComponent<TextMesh>();
        gc.winParticle = Make("WinParticle", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        gc.gemsBumpParticle = Make("GemsBumpParticle", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        gc.gemsEmitter = Make("GemsEmitter", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        gc.pressFinger = Make("PressFinger", null, typeof(SpriteRenderer));
        gc.pressFinger.transform.localScale = Vector3.zero;
        gc.bgPrefab = Make("Bg", null, typeof(SpriteRenderer));
        gc.bgPrefab.transform.position = new Vector3(0, 0, 400);
        // Off deactivates the object and returns it, so creating and hiding fit in one expression.
        gc.bonusLevelSkin = Off(Make("BonusLevelSkin", null, typeof(SpriteRenderer))).GetComponent<SpriteRenderer>();
        gc.shopSkinGodRays = Off(Make("ShopSkinGodRays", null, typeof(SpriteRenderer), typeof(Animator)));
        // HiddenItem starts inactive; its item and shine children are active themselves but stay
        // inactive in the hierarchy until it is activated, and glow is off on its own as well.
        gc.hiddenItem = Off(Make("HiddenItem", null));
        gc.hiddenItem.transform.position = new Vector3(0.9f, 0.9f, -1);
        Off(Make("glow", gc.hiddenItem.transform));
        Make("item", gc.hiddenItem.transform, typeof(SpriteRenderer));
        Make("shine", gc.hiddenItem.transform, typeof(SpriteRenderer));

        // The Canvas has no RectTransform parent, so GameHost.Layout gives it the whole screen;
        // SafeArea and the stretched panels below take that same rect.
        var canvas = UI("Canvas", null, typeof(Canvas), typeof(CanvasScaler)).transform;
        var panel = Stretch(UI("SafeArea", canvas, typeof(iPhoneXPanelFix))).transform;

        var menu = (gc.menuUI = Stretch(UI("menu", panel))).transform;
        // Btn returns the button's GameObject with its listener already wired, so a GameHost click
        // on 'customize' calls gc.OpenShop.
        gc.customizeButton = Btn("customize", menu, gc.OpenShop, typeof(Animator));
        UI("icon", gc.customizeButton.transform, typeof(Image));
        Label("customizeText", gc.customizeButton.transform, "skins");
        Off(UI("badge", gc.customizeButton.transform, typeof(Image)));
        gc.noAdsButton = Btn("noAds", menu, gc.TryRemoveAds);
        gc.restoreButton = Btn("restore", menu, gc.TryRestore);

        var play = (gc.gameplayUI = Stretch(UI("gameplay", panel))).transform;
        gc.levelLabelField = Label("levelLabel", play, "");
        // The added Button makes the label clickable by name: GameHost.Show lists it as
        // '[levelLabel]', and also as a text line once its text is non-empty; a click runs
        // gc.PressRoutine.
        gc.levelLabelField.gameObject.AddComponent<Button>().onClick.AddListener(gc.PressRoutine);
        gc.restartButton = Off(Btn("restart", play, gc.RestartLevel, typeof(Animator)));
        gc.skipButton = Btn("skip", play, gc.TrySkipLevel);
        var skip = gc.skipButton.GetComponent<RectTransform>();
        // With anchors and pivot at the parent's top centre and y 155, GameHost.Layout puts the
        // button's top 155 pixels above the parent's top edge; a 100-pixel-high button spans 55 to
        // 155 above the screen, so Showing reports it hidden until it is moved.
        skip.anchorMin = skip.anchorMax = skip.pivot = new Vector2(0.5f, 1);
        skip.anchoredPosition = new Vector2(0, 155);
        Label("skipText", gc.skipButton.transform, "skip");
        gc.remainingUi = UI("remaining", play);
        // fold1 to fold5 are created in order, so foldIcons[0] is fold1; bossHp below likewise
        // holds hp1 to hp3.
        gc.foldIcons = Enumerable.Range(1, 5).Select(i => UI("fold" + i, gc.remainingUi.transform, typeof(Image)).GetComponent<Image>()).ToArray();
        gc.bonusRemainingUi = UI("bonusRemaining", play);
        Label("bonusRemainingText", gc.bonusRemainingUi.transform, "bonus level");
        gc.bossHp = Enumerable.Range(1, 3).Select(i => UI("hp" + i, gc.bonusRemainingUi.transform, typeof(Image)).GetComponent<Image>()).ToArray();
        // Label returns the Text, so .gameObject is taken so that Off hides the whole label.
        gc.outOfMovesLabel = Off(Label("outOfMoves", play, "out of moves", typeof(Animator)).gameObject);
        gc.bonusLevelLabel = Off(Label("bonusLevelLabel", play, "bonus!", typeof(Animator)).gameObject);

        gc.tutorial = Stretch(UI("tutorial", panel));
        UI("hand", gc.tutorial.transform, typeof(Image), typeof(Animator));
        Label("tutorialText", gc.tutorial.transform, "drag to fold");
        Label("tutorialText2", gc.tutorial.transform, "fold several times");

        // The gameover panel starts inactive, which leaves every child inactive in the hierarchy
        // until the panel is activated.
        gc.gameoverUI = Off(Stretch(UI("gameover", panel, typeof(Image))));
        var over = gc.gameoverUI.transform;
        gc.gameoverUI_Label = Label("gameoverLabel", over, "");
        gc.bonusLevelLabelField = Label("bonusCaption", over, "");
        gc.gameoverRewardGemsContainer = UI("rewardGems", over);
        UI("gemIcon", gc.gameoverRewardGemsContainer.transform, typeof(Image));
        // The reward label carries a TextCounterController and a child gem Image, and its text
        // starts at 0.
        var reward = Label("reward", gc.gameoverRewardGemsContainer.transform, "0", typeof(TextCounterController));
        UI("gem", reward.transform, typeof(Image));
        gc.gameoverClaimButton = Off(Btn("claim", over, gc.GameoverAction));
        Label("claimText", gc.gameoverClaimButton.transform, "claim");
        gc.gameoverClaimMoreButton = Off(Btn("claimMore", over, gc.TryGetMoreGems));
        Label("claimMoreText", gc.gameoverClaimMoreButton.transform, "claim   5");
        gc.gameoverNoThanksButton = Off(Btn("noThanks", over, gc.GameoverAction));
        Label("noThanksText", gc.gameoverNoThanksButton.transform, "no thanks");
        gc.gameoverUI_noAdsButton = Btn("gameoverNoAds", over, gc.TryRemoveAds);
        gc.telbetorSquarePos = UI("telbetorSquarePos", over).GetComponent<RectTransform>();
        // This restart button hangs from the safe area, not from the gameover panel, so whether it
        // is active does not depend on that panel.
        gc.gameoverRestartButton = Off(Btn("gameoverRestart", panel, gc.GameoverAction));
        Label("gameoverRestartText", gc.gameoverRestartButton.transform, "restart");

        var shopPanel = (gc.shopUI = Stretch(UI("shopPanel", panel))).transform;
        var shopGo = UI("shop", shopPanel, typeof(ShopController));
        // The shop is not stretched: it keeps the anchors RectTransform starts with, at an 800 by
        // 600 size.
        shopGo.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
        var content = UI("content", Stretch(UI("viewport", shopGo.transform)).transform).GetComponent<RectTransform>();
        // The content rect is anchored and pivoted at the middle of its viewport's left edge.
        content.anchorMin = content.anchorMax = content.pivot = new Vector2(0, 0.5f);
        Off(UI("roulette", shopGo.transform, typeof(Image)));
        Off(UI("rouletteFrame", shopGo.transform, typeof(Image)));
        var shop = gc.shop = shopGo.GetComponent<ShopController>();
        shop.skins = GameData.skins;
        shop.skins2 = GameData.skins2;
        shop.shopButtonPrefab = s_ShopButtonPrefab;
        shop.pageIndicators = UI("pageIndicators", shopPanel).transform;
        UI("page1", shop.pageIndicators, typeof(Image));
        UI("page2", shop.pageIndicators, typeof(Image));
        gc.shopUI_GemsButton = Btn("gems", shopPanel, gc.TryGetGems, typeof(Animator));
        Label("gemsAmount", gc.shopUI_GemsButton.transform, "");
        // The unlock button calls the ShopController made in this same build, not one from an
        // earlier load.
        gc.shopUI_UnlockRandomButton = Btn("unlock", shopPanel, shop.PrepareSkinUnlock, typeof(Animator));
        Label("price", gc.shopUI_UnlockRandomButton.transform, "");
        Label("unlockText", gc.shopUI_UnlockRandomButton.transform, "unlock random");

        gc.gemsCounter = Label("gemsCounter", panel, "0", typeof(TextCounterController));
        // inputLocker starts inactive; GameHost.Click refuses every click whenever GameObject.Find
        // returns it.
        gc.ui_InputLocker = Off(UI("inputLocker", panel, typeof(Image)));

        Make("CustomIAP", null, typeof(CustomIAP)).GetComponent<CustomIAP>().products = new List<Prime31.IAPProduct>();
        Make("EventSystem", null, typeof(EventSystem));
    }

    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        // With worldPositionStays false, the local position, rotation and scale stay as created
        // instead of being adjusted to keep the world pose.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// RectTransform is appended after the requested types, so every UI object has one for
    /// GameHost.Layout to place.
    /// </summary>
    static GameObject UI(string name, Transform parent, params Type[] types) => Make(name, parent, types.Append(typeof(RectTransform)).ToArray());

    static Text Label(string name, Transform parent, string text, params Type[] more)
    {
        // Text is prepended, so it precedes any extra types such as Animator or
        // TextCounterController.
        var t = UI(name, parent, more.Prepend(typeof(Text)).ToArray()).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static GameObject Btn(string name, Transform parent, UnityEngine.Events.UnityAction onClick, params Type[] more)
    {
        // The two Prepends give the order Image, Button, then the extras.
        var go = UI(name, parent, more.Prepend(typeof(Button)).Prepend(typeof(Image)).ToArray());
        go.GetComponent<Button>().onClick.AddListener(onClick);
        return go;
    }

    // Anchored to its parent's corners with no margin: the parent's rect, whatever its size.
    static GameObject Stretch(GameObject go)
    {
        var r = go.GetComponent<RectTransform>();
        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        // With zero anchor margins and sizeDelta, GameHost.Layout gives the parent's size times
        // localScale; at unit scale and zero anchoredPosition the rect equals the parent's, e.g.
        // (0, 0, 1920, 1080) under a 1920 by 1080 canvas.
        r.sizeDelta = Vector2.zero;
        return go;
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static LineRenderer Line(string name, bool filling)
    {
        var go = Make(name, null, typeof(LineRenderer));
        go.transform.position = new Vector3(0, 0, -499);
        var line = go.GetComponent<LineRenderer>();
        // Points are read in this object's local space, and loop joins the last point back to the
        // first.
        line.useWorldSpace = false;
        line.loop = true;
        line.sharedMaterial = new Material(name);
        if (filling) go.AddComponent<FillingLineController>();
        return line;
    }

    /// <summary>
    /// Only fields are found, public or not; a misspelled name makes GetField return null, so the
    /// SetValue call throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
