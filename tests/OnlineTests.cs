/*
 * Runs the game against the local test server, or with no server, and checks its online parts: the
 * ads config and its saved fallbacks, forced updates, the more-games list and its cross-promotion
 * popup, leaderboard sign-in and ranking, the offer wall and its xu credit, and the policy link.
 * Play(server: true) gives the game a server whose config answer a lambda can edit. play.Until is
 * asserted true for conditions that only hold once an answer has arrived. Results are read from
 * PlayerPrefs, General's static fields, the screen text and the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class OnlineTests
{
    static GameObject AdsButton => Object.FindObjectOfType<AdsButtonController>().adsButton;

    [Fact]
    public void ConfigAnswerIsUsedAndSaved()
    {
        using (var play = new Play(server: true).Boot())
        {
            // The banner and popup ids and the 40/40/20 weights come from the server's config
            // answer, and each is kept in PlayerPrefs as well as in General.
            Assert.True(play.Until(() => PlayerPrefs.GetString("FB_banner") == "fb-banner-placeholder-001"));
            Assert.Equal("gg-popup-placeholder-001", PlayerPrefs.GetString("GG_popup"));
            Assert.Equal(new[] { 40, 40, 20 }, new[] { "FB_pro", "GG_pro", "GM_pro" }.Select(k => PlayerPrefs.GetInt(k)));
            Assert.Equal(new[] { 40, 40, 20 }, General.weights);
            Assert.Matches(@"\[ad\] (Facebook banner fb-banner|Google banner gg-banner)-placeholder-001 shown", play.Log);
            Assert.True(AdsButton.activeSelf);
            Assert.Null(MNPopup.Shown);
        }
    }

    [Fact]
    public void ConfigCanForceAnUpdateAndHideOrShowTheAdsButton()
    {
        using (var play = new Play(server: true, config: c =>
        {
            // force_update 1 with a newer version makes the game open an update popup at start,
            // and show_popup 0 hides the ads button.
            c["android_update"]["force_update"] = "1";
            c["android_update"]["version"] = "2.0";
            c["android_ads_enable"]["show_popup"] = "0";
        }).Boot())
        {
            Assert.True(play.Until(() => MNPopup.Shown != null));
            Assert.Equal("Cập nhật", MNPopup.Shown.Title);
            Assert.False(AdsButton.activeSelf);
            play.Do("choose Ok");
            Assert.Contains("OpenURL: http://store.example/app", play.Log);
            // GetConfigServer is called again directly, so the changed answer shows the ads button
            // without a restart.
            play.Config(c => c["android_ads_enable"]["show_popup"] = "1");
            Object.FindObjectOfType<General>().GetConfigServer();
            Assert.True(play.Until(() => AdsButton.activeSelf));
        }
    }

    [Fact]
    public void ConfigServerDownOrAnswerMissingKeysKeepsTheSavedSettings()
    {
        using (var play = new Play())
        {
            PlayerPrefs.SetString("FB_banner", "saved-banner");
            PlayerPrefs.SetString("GG_banner", "saved-banner");
            PlayerPrefs.SetInt("FB_pro", 70);
            play.Boot();
            // With no server, the saved banner and FB_pro stay in use and the board still starts.
            Assert.True(play.Until(() => play.Log.Contains("GET CONFIG error")));
            Assert.Matches(@"\[ad\] (Facebook|Google) banner saved-banner shown", play.Log);
            Assert.Equal(70, General.FB_pro);
            Assert.Equal(5, play.Board.Count(char.IsDigit));
        }
        // An empty config answer has none of the expected keys, so saved values must stay and
        // nothing may throw.
        using (var play = new Play(server: true, config: c => c.Clear()))
        {
            PlayerPrefs.SetString("FB_banner", "saved-banner");
            PlayerPrefs.SetInt("GG_pro", 70);
            play.Boot();
            // The sum 45 + 70 + 10 includes the saved GG_pro of 70; the other two are the values
            // the game uses when a key is neither in the answer nor saved.
            Assert.True(play.Until(() => General.weights.Sum() == 45 + 70 + 10));
            Assert.Equal("saved-banner", PlayerPrefs.GetString("FB_banner"));
            Assert.Equal(70, PlayerPrefs.GetInt("GG_pro"));
            Assert.Equal(5, play.Board.Count(char.IsDigit));
            Assert.DoesNotContain("Exception", play.Log);
        }
    }

    [Fact]
    public void MoreGamesLeaveOutInstalledAppsAndOpenTheStore()
    {
        using (var play = new Play(server: true))
        {
            AndroidJavaObject.InstalledPackages.Add("com.example.chess");
            play.Boot();
            Assert.True(play.Until(() => General.listApp.Count == 1 && play.Log.Split("{\"success\":true}").Length == 3));
            Assert.Equal("com.example.sudoku", General.listApp[0].install_id);
            var screen = play.Do("press HotGamesButton");
            Assert.Contains("Title: Sudoku", screen);
            // The icon loads after the panel opens; the server turns image names into /img/
            // addresses, and the sprite keeps the file name.
            Assert.True(play.Until(() => play.Screen.Contains("Icon [sudoku_icon.png]")));
            Assert.DoesNotContain("Chess", screen);
            play.Do("press HotItem");
            Assert.Contains("OpenURL: http://store.example/details?id=com.example.sudoku", play.Log);
            Assert.DoesNotContain("Title: Sudoku", play.Do("press Panel/CloseButton"));

            // Half an hour later a resume fetches the list again, and the odds stay those of the new list.
            var first = General.listApp;
            // Setting the private Timer field to 0 makes the next resume fetch the list again.
            typeof(General).GetField("Timer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Object.FindObjectOfType<General>(), 0f);
            play.Do("pause");
            play.Do("resume");
            Assert.True(play.Until(() => General.listApp != first && General.listApp.Count == 1));
            // With one app left, the total of the odds must equal that app's percent, not a sum
            // carried over from the first list.
            Assert.Equal(General.listApp[0].percent, General.totalPercent);
        }
        using (var play = new Play(server: true))
        {
            // A pref named after the package and set to 1 keeps Sudoku in listApp but out of the
            // Hot Games panel.
            PlayerPrefs.SetInt("com.example.sudoku", 1);
            play.Boot();
            Assert.True(play.Until(() => General.listApp.Count == 2));
            var screen = play.Do("press HotGamesButton");
            Assert.Contains("Title: Chess", screen);
            Assert.DoesNotContain("Sudoku", screen);
        }
    }

    [Fact]
    public void BannerClosesAndRoundsShowTheNetworkOrTheCrossPromotionPopup()
    {
        using (var play = new Play(server: true).Boot())
        {
            Assert.True(play.Until(() => General.weights.Sum() == 100));
            play.Do("press Banner/CloseButton");
            Assert.False(Object.FindObjectOfType<General>().banner.activeSelf);
            play.Do("press NewGameButton");
            play.Do("press Yes");
            // A round must then show either the cross-promotion popup or a network interstitial.
            Assert.True(Object.FindObjectOfType<UnitySytalinAd>().native_5play.activeSelf || play.Log.Contains(" interstitial "));
        }
        using (var play = new Play(server: true, config: c =>
        {
            // All the weight goes to the cross-promotion network, so rounds keep being started
            // until its popup is ready.
            c["android_prob"]["android_fb_pro"] = "0";
            c["android_prob"]["android_gg_pro"] = "0";
            c["android_prob"]["android_sytalin_pro"] = "100";
        }).Boot())
        {
            var sytalin = Object.FindObjectOfType<UnitySytalinAd>();
            Assert.True(play.Until(() => General.listApp.Count == 2 && General.weights.Sum() == 100));
            // Each new game shows what the round has ready; the popup's image comes from the server in real time.
            Assert.True(play.Until(() =>
            {
                if (!sytalin.native_5play.activeSelf)
                {
                    play.Runner.Do("press NewGameButton");
                    play.Runner.Do("press Yes");
                }
                return sytalin.native_5play.activeSelf;
            }));
            Assert.Matches(@"Native5play \[(sudoku|chess)_vertical.png\]", play.Screen);
            // shown is kept for the last check, where Unity's object truth test turns false once
            // the sprite is destroyed.
            var shown = sytalin.native_5play.GetComponent<Image>().sprite;
            play.Do("press Native5play");
            // The tap opens the app that the last round picked, whose picture may not be the one shown yet.
            Assert.Matches(@"OpenURL: http://store.example/details\?id=com.example.(sudoku|chess)", play.Log);
            Assert.False(sytalin.native_5play.activeSelf);
            Assert.False(MapControl.MenuShow);
            // The next round's picture takes the shown one's place, which is let go.
            Assert.True(play.Until(() => !shown));
        }
    }

    [Fact]
    public void LeaderboardSignsInPostsTheBestScoreAndRanksThePlayers()
    {
        try
        {
            using (var play = new Play(server: true))
            {
                // These variables let sign-in succeed as the given user; the finally block clears
                // them because they are shared by the whole process.
                Environment.SetEnvironmentVariable("FB_USER_ID", "1001");
                Environment.SetEnvironmentVariable("FB_USER_NAME", "Lan");
                PlayerPrefs.SetInt("highScore", 120);
                play.Boot();
                play.Do("press RankButton");
                Assert.True(play.Until(() => play.Screen.Contains("Name: Lan\nScore: 120")));
                // The best score of 120 is posted and shown under the signed-in name, and the id
                // is kept as uid.
                Assert.Equal("1001", PlayerPrefs.GetString("uid"));

                // A second Runner in its own folder acts as a second player; BaseURL points it at
                // the same server, whose boards are kept in memory.
                new Runner(Path.Combine(play.Dir, "second"));
                PlayerPrefs.SetString("BaseURL", play.Url);
                PlayerPrefs.SetInt("highScore", 300);
                Environment.SetEnvironmentVariable("FB_USER_ID", "1002");
                Environment.SetEnvironmentVariable("FB_USER_NAME", "Minh");
                play.Boot();
                play.Do("press RankButton");
                Assert.True(play.Until(() => play.Screen.Contains("Name: Minh\nScore: 300\nName: Lan\nScore: 120")));
                play.Do("key escape");
                Assert.NotNull(Object.FindObjectOfType<MapControl>());

                new Runner(Path.Combine(play.Dir, "third"));
                PlayerPrefs.SetString("BaseURL", play.Url);
                // With no user id, sign-in is cancelled, yet the board is still fetched and shown.
                Environment.SetEnvironmentVariable("FB_USER_ID", null);
                play.Boot();
                play.Do("press RankButton");
                Assert.True(play.Until(() => play.Screen.Contains("Name: Minh\nScore: 300\nName: Lan\nScore: 120")));
                Assert.Contains("User cancelled login", play.Log);
                play.Do("press BackButton");
                Assert.NotNull(Object.FindObjectOfType<MapControl>());
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("FB_USER_ID", null);
            Environment.SetEnvironmentVariable("FB_USER_NAME", null);
        }
    }

    [Fact]
    public void LeaderboardWithTheServerDownStillReturnsToTheBoard()
    {
        using (var play = new Play().Boot())
        {
            // With no server, the Top Score panel opens with no names, and escape returns to the
            // five-ball board.
            play.Do("press RankButton", 3);
            Assert.Contains("Title: Top Score", play.Screen);
            Assert.DoesNotContain("Name: ", play.Screen);
            play.Do("key escape");
            Assert.Equal(5, play.Board.Count(char.IsDigit));
        }
    }

    [Fact]
    public void OfferButtonSnapsOpensThePageAndCreditsTheXuEarned()
    {
        using (var play = new Play(server: true, showWps: true).Boot())
        {
            var button = Object.FindObjectOfType<AEManager>().transform;
            play.Do("drag AEButton 300 100");
            Assert.Equal(new Vector3(300, 210, 0), button.position);
            // The offer id is line98_eco_ plus the device id, and it names both the server's
            // client and the PlayerPrefs key.
            var client = "line98_eco_" + SystemInfo.deviceUniqueIdentifier;
            // This 700 xu earning gets id 1 on the server before the page is ever opened.
            play.Post("/ae/earn?clientid=" + client + "&xu=700");
            play.Do("press AEButton");
            Assert.Contains("WebView: " + play.Url + "/ae?appid=line98&clientid=" + client, play.Screen);
            Assert.True(play.Until(() => play.Screen.Contains("(shown)")));
            Assert.Matches(@"\[ad\] (Facebook|Google) banner \S+ hidden", play.Log);
            // Opening stores id 1 under the client key yet credits nothing, so the 700 earned
            // before the first open is not added.
            Assert.True(play.Until(() => PlayerPrefs.GetInt(client) == 1));
            Assert.Equal(0, PlayerPrefs.GetInt("player_xu"));

            // The 1500 earning gets id 2, above the kept 1, so /ae/info adds only it and the
            // player ends with 1500 xu.
            play.Post("/ae/earn?clientid=" + client + "&xu=1500");
            Assert.Contains("Header: Hướng dẫn", play.Do("press PanelWebView/HelpButton"));
            Assert.Contains("(hidden)", play.Screen);
            Assert.Contains("(shown)", play.Do("press PanelWebView/CloseButton"));
            Assert.True(play.Until(() => PlayerPrefs.GetInt("player_xu") == 1500));
            // Banner shows are counted before the second close, so the check below can see that a
            // banner was shown again.
            var shown = play.Log.Split(" shown").Length;
            play.Do("press PanelWebView/CloseButton");
            Assert.Equal("1500 xu", Object.FindObjectOfType<AEManager>().textHeader.text);
            Assert.Contains("XuInfo: Bạn có: 1500 xu", play.Screen);
            Assert.Contains("[webview] stopped", play.Log);
            Assert.Contains("(hidden)", play.Screen);
            Assert.True(play.Log.Split(" shown").Length > shown);
            Assert.False(Object.FindObjectOfType<AEManager>().panel_webview.activeSelf);
        }
    }

    [Fact]
    public void OfferButtonWithoutAnAddressOpensNothing()
    {
        using (var play = new Play().Boot())
        {
            play.Do("press AEButton");
            Assert.DoesNotContain("WebView", play.Screen);
            Assert.False(Object.FindObjectOfType<AEManager>().panel_webview.activeSelf);
        }
    }

    [Fact]
    public void PolicySavesTheGameAndOpensThePolicy()
    {
        using (var play = new Play().Boot())
        {
            // The policy button writes current.dat as well as opening the policy page.
            play.Do("press PolicyButton");
            Assert.Contains("OpenURL: http://privacy-policy.example/ecopolicy/policy.html", play.Log);
            Assert.True(File.Exists(Path.Combine(play.Dir, "current.dat")));
        }
    }
}
