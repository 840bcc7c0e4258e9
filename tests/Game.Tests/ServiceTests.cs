/*
 * Tests game start-up and the services behind it through the scene, with environment variables and
 * a temporary config file standing in for the outside world. StartWith writes the remote config
 * and sets the GDPR answer before the game starts, because both are read at launch. Dispose clears
 * every variable these tests set and restores static values such as the ad cooldown and the
 * purchased-items list, since these outlive a scene reset. Some tests use the loopback analytics
 * collector or a relaunch to check what happens across sessions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameAnalyticsSDK;
using Prime31;
using UnityEngine;
using UnityEngine.iOS;
using Xunit;

// Start-up, consent, remote config, analytics, notifications, ads and billing (GlobalManager, Analytics,
// NotificationBoss, CustomUtils, CustomIAP) through the scene.
public class ServiceTests : IDisposable
{
    /// <summary>
    /// A GUID keeps each instance's config file apart from any other run.
    /// </summary>
    readonly string m_Config = Path.Combine(Path.GetTempPath(), "command-center-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        foreach (var key in new[] { "TELBETOR_GDPR", "GA_COMMAND_CENTER", "ANALYTICS_URL", "DEVICE_MODEL", "NOTIFICATIONS" })
            Environment.SetEnvironmentVariable(key, null);
        File.Delete(m_Config);
        // 30 is reset here because two tests change this static field (to 45 through remote config
        // and to 1 directly).
        CustomUtils.SECONDS_PER_AD = 30;
        IAP.androidPurchasedItems.Clear();
        Engine.Reset();
    }

    void StartWith(string gdpr, string numbers)
    {
        // The config gives inter_timer in seconds and numbers as underscore-separated values.
        File.WriteAllText(m_Config, "inter_timer=45\nnumbers=" + numbers + "\n");
        Environment.SetEnvironmentVariable("GA_COMMAND_CENTER", m_Config);
        Environment.SetEnvironmentVariable("TELBETOR_GDPR", gdpr);
        TestGame.Start();
    }

    [Fact]
    public void GdprAnswerIsKeptAndRemoteConfigSetsTheNumbers()
    {
        StartWith("accepted", "30_60_700_95");
        var manager = GlobalManager.GetInstance();
        Assert.Equal(1, PlayerPrefs.GetInt("GDPRConsent", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("GDPRConfirmed", 0));
        Assert.Equal((30, 60, 700, 95), (manager.gemsPerVideo, manager.gemsPerLevel, manager.gemsPerSkin, manager.passrate));
        Assert.Equal(45, CustomUtils.SECONDS_PER_AD);
    }

    [Fact]
    public void DeclinedConsentSendsNoGameAnalyticsEvents()
    {
        // With consent declined, the level still plays, but GameAnalytics receives no events.
        StartWith("declined", "30_60_700_95");
        Assert.Equal(0, PlayerPrefs.GetInt("GDPRConsent", 1));
        GameHost.Execute("drag 1.2 0 -1.2 0");
        GameHost.Execute("wait 2");
        Assert.Equal(2, PlayerPrefs.GetInt("level", 1));
        Assert.Empty(GameAnalytics.Events);
        Assert.Equal(50, GlobalManager.GetInstance().gemsPerLevel);
    }

    [Fact]
    public void OutsideGdprStartsTheSdksAndMalformedNumbersChangeNothing()
    {
        // Without a GDPR answer no confirmation is saved. A numbers value with three parts instead
        // of four leaves all four defaults as they are, while inter_timer still applies.
        StartWith(null, "1_2_3");
        var manager = GlobalManager.GetInstance();
        Assert.False(PlayerPrefs.HasKey("GDPRConfirmed"));
        Assert.Equal(45, CustomUtils.SECONDS_PER_AD);
        Assert.Equal((25, 50, 500, 98), (manager.gemsPerVideo, manager.gemsPerLevel, manager.gemsPerSkin, manager.passrate));
    }

    [Fact]
    public void OldSaveIsMigratedToSkinNames()
    {
        // An old save that stores the skin as the integer 3 is converted. Four skins become owned,
        // Candy does not, and PirateMap is selected by name.
        TestGame.Start(("level", 120), ("skin", 3));
        foreach (var skin in new[] { "Dragon", "PirateMap", "Newspaper", "Cloth" })
            Assert.Equal(1, PlayerPrefs.GetInt(skin, 0));
        Assert.Equal(0, PlayerPrefs.GetInt("Candy", 0));
        Assert.Equal("PirateMap", PlayerPrefs.GetString("skin", ""));
        Assert.Equal("PirateMap", GameController.Instance.shop.GetSelectedSkin().name);
    }

    [Fact]
    public void AnalyticsEventsAreKeptUntilTheCollectorAcknowledgesThem()
    {
        TestGame.Start();
        var file = Path.Combine(TestGame.Folder, "analytics.json");
        // Pausing writes the app_pause event to the analytics file.
        Engine.Pause(true);
        Assert.Contains("app_pause", File.ReadAllText(file));

        // Binding to port 0 makes the system pick a free port. The listener is stopped so that the
        // collector can use that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var log = new StringWriter();
        // The writer is synchronized because the collector writes to the log while this thread
        // reads it.
        var collector = Collector.Start(port, TextWriter.Synchronized(log));
        try
        {
            Environment.SetEnvironmentVariable("ANALYTICS_URL", "http://127.0.0.1:" + port + "/");
            Engine.Pause(false);
            // Runs up to 500 frames about 10 ms apart and stops as soon as the file no longer
            // holds any app_ event, meaning the collector accepted them.
            for (int i = 0; i < 500 && File.ReadAllText(file).Contains("app_"); i++)
            {
                Thread.Sleep(10);
                Engine.Frame();
            }
            Assert.DoesNotContain("app_", File.ReadAllText(file));
            Assert.Contains("app_pause", log.ToString());
            Assert.Contains("app_resume", log.ToString());
        }
        finally
        {
            collector.Stop();
        }
    }

    static void WinLevelThree()
    {
        TestGame.Start(("level", 3), ("LevelPack_Tutorial_LevelIndex", 2));
        // The final long wait lets level 3 finish and the permission request after it run.
        foreach (var command in new[] { "drag 1.2 0 -1.2 0", "drag -0.75 1.2 -0.75 -1.2", "wait 13" })
            GameHost.Execute(command);
    }

    [Fact]
    public void PermissionGivenAfterLevelThreeReschedulesTheReminderAtRelaunch()
    {
        WinLevelThree();
        Assert.True(NotificationBoss.IsAllowedToNotify());
        GameHost.Execute("quit");
        // Relaunch clears the static init flags, so the scheduling that runs at start happens
        // again.
        TestGame.Relaunch();
        var scheduled = Assert.Single(NotificationServices.scheduledLocalNotifications);
        // The reminder fires about one day later, between 23.9 and 24 hours from now.
        Assert.InRange((scheduled.fireDate - DateTime.Now).TotalHours, 23.9, 24);
    }

    [Fact]
    public void RefusedPermissionIsReportedAndNothingIsScheduled()
    {
        // With permission denied, the refusal is sent as an analytics dimension and nothing is
        // scheduled.
        Environment.SetEnvironmentVariable("NOTIFICATIONS", "denied");
        WinLevelThree();
        Assert.Contains("dimension01 notification_disabled", GameAnalytics.Events);
        Assert.Empty(NotificationServices.scheduledLocalNotifications);
    }

    [Fact]
    public void ClosedInterstitialRestartsTheAdCooldown()
    {
        TestGame.Start();
        // A one-second cooldown, and a wait just past it, make ads allowed again.
        CustomUtils.SECONDS_PER_AD = 1;
        Thread.Sleep(1100);
        Assert.True(CustomUtils.CanShowAds());
        Assert.False(CustomUtils.IsInterstitielReady());
        // The interstitial becomes ready only after some frames, so it is shown after two frames.
        // Two more frames let it close, and closing restarts the cooldown.
        Engine.Frames(2);
        CustomUtils.ShowInterstitiel();
        Engine.Frames(2);
        Assert.False(CustomUtils.CanShowAds());
    }

    [Fact]
    public void BillingAnswersUnpaidAndAnOwnedProductRemovesAds()
    {
        TestGame.Start();
        var iap = UnityEngine.Object.FindObjectsOfType<CustomIAP>()[0];
        // Buying without a purchased record in the store leaves ads on.
        iap.Purchase("remove_ads");
        Assert.True(CustomUtils.AdsEnabled());

        // Once the store reports remove_ads as purchased, the purchase turns ads off.
        IAP.androidPurchasedItems.Add(new GooglePurchase { productId = "remove_ads", purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
        iap.Purchase("remove_ads");
        Assert.False(CustomUtils.AdsEnabled());

        // Restoring while remove_ads is still recorded as purchased keeps ads off even after the
        // ads pref is set to 1.
        PlayerPrefs.SetInt("ads", 1);
        iap.Restore();
        Assert.False(CustomUtils.AdsEnabled());
    }

    [Fact]
    public void RateUsDialogShaderGlobalsAndIphoneXCheck()
    {
        TestGame.Start();
        Assert.DoesNotContain("rateUsText", GameHost.Show());
        GameController.Instance.ShowRateUsAndroid();
        Assert.Contains("rateUsText: rate us", GameHost.Show());

        // The global hue changes from frame to frame, so ten frames must move it.
        float hue = Shader.GetGlobalFloat("SlimeColorHue");
        Engine.Frames(10);
        Assert.NotEqual(hue, Shader.GetGlobalFloat("SlimeColorHue"));

        Assert.False(iPhoneXPanelFix.isIphoneX());
        // Setting DEVICE_MODEL to this identifier makes the check return true.
        Environment.SetEnvironmentVariable("DEVICE_MODEL", "iPhone11,2");
        Assert.True(iPhoneXPanelFix.isIphoneX());
    }
}
