/*
 * Plays the game's levels, shop and settings by sending typed commands to GameHost and checking
 * the text screen it returns, the saved PlayerPrefs and fields on GameController. Each test starts
 * a fresh save through TestGame.Start, optionally seeded with prefs that jump to a given level or
 * pack position. Dispose resets the engine after every test, so no scene or static state carries
 * over. Folds are written as "drag x1 y1 x2 y2" in the paper's coordinates on a sheet that spans
 * -1.5..1.5 on both axes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The game's jobs played through the host: its scene, the player loop and typed commands.
public class JobTests : IDisposable
{
    // The intended folds of the main pack's levels (press point, release point).
    static readonly string[][] MainSolutions =
    {
        new[] { "1.4 1.4 0.6 0.6" },
        new[] { "1.4 1.4 0.6 0.6", "-1.4 -1.4 -0.6 -0.6" },
        new[] { "1.4 1.4 0.6 0.6", "-1.4 1.4 -0.6 0.6", "0 -1.4 0 0.4" },
    };

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test leaves a
    /// reset engine behind.
    /// </summary>
    public void Dispose() => Engine.Reset();

    /// <summary>
    /// Commands run in the given order, and only the screen from the last one is returned. With no
    /// commands the result is null.
    /// </summary>
    static string Run(params string[] commands)
    {
        string screen = null;
        foreach (var c in commands) screen = GameHost.Execute(c);
        return screen;
    }

    static int Pref(string key) => PlayerPrefs.GetInt(key, 0);

    /// <summary>
    /// Takes the digits after "reward: " on the screen. If there is no match, int.Parse gets an
    /// empty string and throws, which fails the test.
    /// </summary>
    static int Reward(string screen) => int.Parse(Regex.Match(screen, @"reward: (\d+)").Groups[1].Value);

    [Fact]
    public void StartShowsLevelOneAndItsTutorial()
    {
        var screen = TestGame.Start();
        Assert.Contains("levelLabel: 关卡 1", screen);
        Assert.Contains("tutorialText: 拖纸折叠", screen);
        Assert.DoesNotContain("[skip]", screen);
        Assert.True(GameController.Instance.playing);
        Assert.StartsWith("paper: Paper x -1.50..1.50 y -1.50..1.50\n", screen);
    }

    [Fact]
    public void RightFoldWinsLevelOne()
    {
        TestGame.Start();
        // Dragging from x = 1.2 to x = -1.2 folds the right half over the left. The wait lets the
        // level finish and the end screen appear.
        var screen = Run("drag 1.2 0 -1.2 0", "wait 2");
        Assert.Contains("gameoverLabel: 关卡 1 完成!", screen);
        Assert.Contains("[claim]", screen);
        Assert.Equal(2, Pref("level"));
        // The accuracy label reads like "99%", so the percent sign is trimmed before parsing.
        int accuracy = int.Parse(GameController.Instance.acc.text.TrimEnd('%'));
        Assert.True(accuracy >= 98);
        // The reward loses 5 per missing percent of accuracy. For example, 98% gives 50 - 5 * 2 =
        // 40, and 100% or more gives the full 50.
        Assert.Equal(50 - 5 * (100 - Math.Min(accuracy, 100)), Reward(screen));
    }

    [Fact]
    public void ClaimAddsTheGemsAndLoadsLevelTwo()
    {
        TestGame.Start();
        int reward = Reward(Run("drag 1.2 0 -1.2 0", "wait 2"));
        // Claiming banks the reward and moves to level 2. The wait lets the next level load.
        var screen = Run("click claim", "wait 2");
        Assert.Equal(reward, Pref("gems"));
        Assert.Contains("levelLabel: 关卡 2", screen);
        Assert.Contains("gemsCounter: " + reward, screen);
    }

    [Fact]
    public void ATapAfterWinningOnTheLastFoldDoesNotFailTheLevel()
    {
        TestGame.Start();
        // Five short drags, each starting inside the sheet's current edge, step the fold leftward.
        // The last of them completes the level.
        int reward = Reward(Run("drag 1.4 0 1.0 0", "drag 1.1 0 0.7 0", "drag 0.8 0 0.4 0", "drag 0.5 0 0.1 0",
            "drag 0.2 0 -0.2 0", "wait 2"));
        // A tap after the win must not count as a sixth move. The absence of the out-of-moves
        // label and a restartCount of 0 show it was ignored.
        var screen = Run("tap 0 -3", "wait 1");
        Assert.DoesNotContain("超出限制", screen);
        Run("click claim", "wait 2");
        Assert.Equal(reward, Pref("gems"));
        Assert.Equal(0, Pref("restartCount"));
    }

    [Fact]
    public void FiveWrongFoldsFailAndRestartReloadsTheLevel()
    {
        TestGame.Start();
        // One fold the wrong way, then four folds back and forth on a vertical line, use up the
        // moves without matching the goal.
        var screen = Run("drag -1.2 0 1.2 0", "drag 0.75 1.2 0.75 -1.2", "drag 0.75 -1.2 0.75 1.2",
            "drag 0.75 1.2 0.75 -1.2", "drag 0.75 -1.2 0.75 1.2", "wait 1");
        Assert.Contains("outOfMoves: 超出限制", screen);
        Assert.DoesNotContain("完成", screen);
        screen = Run("click gameoverRestart", "wait 1");
        Assert.Equal(1, Pref("restartCount"));
        // A failed level is not advanced: restarting reloads level 1 and counts one restart.
        Assert.Equal(1, PlayerPrefs.GetInt("level", 1));
        Assert.Contains("levelLabel: 关卡 1", screen);
        Assert.DoesNotContain("超出限制", screen);
    }

    [Fact]
    public void TwoRestartsBringTheSkipButtonAndSkipAdvances()
    {
        // Seeding both the level and the tutorial pack index lets the test begin at level 2.
        TestGame.Start(("level", 2), ("LevelPack_Tutorial_LevelIndex", 1));
        Assert.DoesNotContain("[skip]", Run("click restart", "wait 1"));
        // While the skip button is hidden, clicking it gives this exact error instead of a screen.
        Assert.Equal("error: no active button 'skip'", Run("click skip"));
        // After the second restart the skip button and its text appear together on the screen.
        Assert.Contains("[skip]\nskipText: 跳过", Run("click restart", "wait 1"));
        Assert.Equal(2, Pref("restartCount"));
        var screen = Run("click skip", "wait 1");
        Assert.Equal(3, Pref("level"));
        // Skipping advances the level and clears the restart counter.
        Assert.Equal(0, Pref("restartCount"));
        Assert.Contains("levelLabel: 关卡 3", screen);
    }

    [Fact]
    public void ClaimMoreMultipliesTheRewardByFive()
    {
        TestGame.Start(("level", 3), ("LevelPack_Tutorial_LevelIndex", 2));
        // These are the two folds that win level 3.
        var screen = Run("drag 1.2 0 -1.2 0", "drag -0.75 1.2 -0.75 -1.2", "wait 2");
        Assert.Contains("[claimMore]", screen);
        int reward = Reward(screen);
        // The claimMore button multiplies the shown reward by five before it is banked.
        screen = Run("click claimMore", "wait 3");
        Assert.Equal(5 * reward, Pref("gems"));
        Assert.Contains("levelLabel: 关卡 4", screen);
    }

    [Fact]
    public void LevelFiveIsABonusRevealedByName()
    {
        // Level 5, with the main pack at index 1, is a bonus level that shows a generic label
        // until it is completed.
        var screen = TestGame.Start(("level", 5), ("LevelPack_Tutorial_LevelIndex", 3), ("LevelPack_Main_LevelIndex", 1));
        Assert.Contains("bonusLevelLabel: 奖励!", screen);
        Assert.Contains("bonusRemainingText: 奖励关卡", screen);
        // The tap dismisses the opening hint. The first fold must leave the paper as one mesh,
        // which the next assertion checks.
        Run("tap 0 -3", "drag 1.2 0 -1.2 0", "wait 1");
        Assert.Single(GameController.Instance.paper.GetComponentsInChildren<MeshFilter>());
        screen = Run("drag -1.4 -1.4 -0.6 -0.6", "wait 1.5", "drag 1.4 -1.4 0.6 -0.6", "wait 3");
        // Completing the bonus level reveals its name in the label and pays a fixed reward of 100.
        Assert.Contains("bonusLevelLabel: 小船", screen);
        Assert.Contains("bonusCaption: 完成关卡!", screen);
        Assert.Equal(100, Reward(screen));
        Assert.Equal(6, Pref("level"));
    }

    [Fact]
    public void PastTheMainPackTheGoalIsRotatedAndFlipped()
    {
        // At level 8, past the main pack, the seeded angle of 90 and the flip flag turn the chosen
        // level's goal.
        TestGame.Start(("level", 8), ("LevelPack_Tutorial_LevelIndex", 3), ("LevelPack_Main_LevelIndex", 3),
            ("randomizedLevelAngle", 90), ("levelFlip", 1));
        var turn = Quaternion.Euler(0, 0, 90);
        // Mirrors x, then turns 90 degrees about z, which maps (x, y) to (-y, -x). For example,
        // (1.4, 1.4) becomes (-1.4, 1.4) and then (-1.4, -1.4).
        Func<Vector3, Vector3> move = p => turn * new Vector3(-p.x, p.y, 0);
        var line = GameController.Instance.level;
        var levels = GameController.Instance.levelPack.levels;
        // Finds which pack level, once moved, matches the drawn goal point for point within 1e-4.
        // Its index then selects the entry in MainSolutions.
        int k = levels.FindIndex(l => l.goalContour.Count == line.positionCount &&
            l.goalContour.Select((p, i) => Vector3.Distance(move(p), line.GetPosition(i))).Max() < 1e-4f);
        Assert.True(k >= 0);
        // Checks that the drawn goal differs from the raw contour, so the rotation and flip really
        // took effect.
        Assert.NotEqual((Vector3)levels[k].goalContour[0], line.GetPosition(0));
        Run("tap 0 -3");
        foreach (var fold in MainSolutions[k])
        {
            // The invariant culture makes "1.4" parse the same whatever the machine's locale.
            var n = fold.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Vector3 from = move(new Vector3(n[0], n[1], 0)), to = move(new Vector3(n[2], n[3], 0));
            // Each fold is moved by the same transform as the goal. It is formatted invariantly so
            // the host reads '.' as the decimal point.
            Run(FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y}"));
        }
        Assert.Contains("关卡 8 完成!", Run("wait 2"));
        Assert.Equal(9, Pref("level"));
    }

    [Fact]
    public void ShopChoosesClosesUnlocksAndGivesGems()
    {
        // The save owns Dragon and holds 600 gems, enough for one 500-gem unlock.
        TestGame.Start(("level", 4), ("LevelPack_Tutorial_LevelIndex", 3), ("Dragon", 1), ("gems", 600));
        var screen = Run("click customize");
        Assert.Contains("[Paper]", screen);
        Assert.Contains("[Dragon]", screen);
        Assert.Contains("[Candy] icon lock", screen);
        // The first click on Dragon selects it. The second click closes the shop, after which the
        // paper is drawn with the Dragon skin.
        Run("click Dragon");
        Assert.Equal("Dragon", PlayerPrefs.GetString("skin", ""));
        screen = Run("click Dragon", "wait 1");
        Assert.Contains("[customize]", screen);
        Assert.DoesNotContain("[Dragon]", screen);
        Assert.StartsWith("paper: Dragon ", screen);

        // Unlocking spends 500 of the 600 gems. A third skin becomes owned and is selected in
        // place of Dragon.
        Run("click customize", "click unlock", "wait 5");
        Assert.Equal(100, Pref("gems"));
        var shop = GameController.Instance.shop;
        Assert.Equal(3, shop.skins.Count(s => Pref(s.name) == 1));
        Assert.NotEqual("Dragon", PlayerPrefs.GetString("skin", ""));
        // The gems button pays gemsPerVideo at once, on top of the 100 left.
        Run("click gems", "wait 1");
        Assert.Equal(100 + GlobalManager.GetInstance().gemsPerVideo, Pref("gems"));
        // Swiping left by 400 moves to pack 2, whose price is 1000 and which does not list the
        // Paper skin.
        screen = Run("swipe -400", "wait 1");
        Assert.Equal(2, shop.packId);
        Assert.Contains("price: 1000", screen);
        Assert.DoesNotContain("[Paper]", screen);
    }

    [Fact]
    public void TenTapsOnTheLevelLabelTurnOnPressMode()
    {
        TestGame.Start();
        // Ten clicks on the level label switch on press mode.
        for (int i = 0; i < 10; i++) Run("click levelLabel");
        Run("click restart", "wait 1", "click restart", "wait 1");
        Assert.True(GameController.Instance.pressBuild);
        // In press mode, skins cannot be unlocked and the tutorial stays hidden.
        Assert.False(GameController.Instance.shop.CanUnlockNewSkins());
        Assert.False(GameController.Instance.tutorial.activeSelf);
        Run("click skip", "wait 1");
        Assert.Equal(2, Pref("level"));
    }

    [Fact]
    public void PauseAndResumeAreSentToTheGame()
    {
        TestGame.Start();
        Run("pause");
        // While paused, commands are refused with an error instead of being played.
        Assert.Equal("error: the game is paused (resume first)", Run("drag 1.2 0 -1.2 0"));
        Assert.False(IronSource.Agent.isInterstitialReady());
        Run("resume");
        Assert.True(IronSource.Agent.isInterstitialReady());
        // The pause and resume events are logged to analytics.json in the shared test folder.
        var events = File.ReadAllText(Path.Combine(TestGame.Folder, "analytics.json"));
        Assert.Contains("app_pause", events);
        Assert.Contains("app_resume", events);
        Assert.Equal(1, PlayerPrefs.GetInt("level", 1));
    }
}
