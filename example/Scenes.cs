// The start's part of Unity: builds the three scenes, the prefabs and the sprites as the editor would
// (children in the order the scripts index them, fields set as the inspector sets them).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        // These indices are the ones the buttons navigate to: 1 for the rank scene, 2 for help.
        Engine.RegisterScene(0, BuildGame);
        Engine.RegisterScene(1, BuildRank);
        Engine.RegisterScene(2, BuildHelp);
        // Sprite k sits at index k - 1, so ball 1's sprite is balls[0].
        var balls = new Sprite[7];
        for (var k = 1; k <= 7; k++)
        {
            balls[k - 1] = Blank("ball" + k);
            // Each ball prefab is tagged with its number and starts at scale zero, so it stays
            // invisible until it is grown. Its "Sprite" child is child 0, which BallControl reads
            // through GetChild(0).
            var ball = Obj("Ball" + k, null, k.ToString());
            ball.transform.localScale = new Vector3(0, 0, 0);
            ball.AddComponent<BallControl>();
            var sprite = Obj("Sprite", ball.transform);
            sprite.AddComponent<BallAnimationControl>();
            sprite.AddComponent<Animator>();
            sprite.AddComponent<SpriteRenderer>();
            // Registering detaches the prefab and removes it from the scene lists, so the prefab
            // itself never gets Awake or Update; only its copies do.
            Engine.RegisterAsset("Ball" + k, ball);
        }
        Engine.RegisterAsset("Sprites/Balls", balls);
        // Each sprite is registered under "Sprites/" plus its name.
        foreach (var name in new[] { "btn_hint", "btn_hint_of", "btn_sound", "btn_sound_of", "mode_lines_bg", "mode_squares_bg",
                     "mode_blocks_bg", "mode_lines_down_bg", "mode_squares_down_bg", "mode_blocks_down_bg" })
        {
            Engine.RegisterAsset("Sprites/" + name, Blank(name));
        }
    }

    static Sprite Blank(string name)
    {
        // A 1 by 1 blank texture; the sprite takes the texture's name, which Screen prints in
        // brackets.
        return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The parent is set before SetActive, so an object passed active = false is built inactive and
    /// does not wake with the scene.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, string tag = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        if (tag != null) go.tag = tag;
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "", string tag = null)
    {
        var t = Obj(name, parent, tag).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Listeners run in the order given, so OK on the mode popup calls
    /// CloseConfirmChooseModePopup_OKClick before map.Reset.
    /// </summary>
    static GameObject Btn(string name, Transform parent, params UnityAction[] onClick)
    {
        var go = Obj(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        foreach (var action in onClick) button.onClick.AddListener(action);
        return go;
    }

    static void BuildGame()
    {
        // Tagged MainCamera, with orthographic size 5 at z -10; tap converts board positions
        // through this camera.
        var cam = Obj("Main Camera", null, "MainCamera").AddComponent<Camera>();
        cam.orthographicSize = 5;
        cam.transform.position = new Vector3(0, 0, -10);

        // MapControl, MenuControl and the AudioSource share one object.
        var game = Obj("Game");
        var map = game.AddComponent<MapControl>();
        var menu = game.AddComponent<MenuControl>();
        game.AddComponent<AudioSource>();
        // Each clip carries only a name, which the audio stub prints on playing.
        map.SoundJump = new AudioClip { name = "Jump" };
        map.SoundMove = new AudioClip { name = "Move" };
        map.SoundCantMove = new AudioClip { name = "CantMove" };
        map.SoundDestroy = new AudioClip { name = "Destroy" };

        var topBar = Obj("TopBar");
        map.topBar = topBar.AddComponent<Canvas>();
        Label("Time", topBar.transform, "00 : 00", "Time");
        Label("Score", topBar.transform, "0", "Score");
        // All three next-ball images carry the same NextBall tag.
        for (var k = 1; k <= 3; k++) Obj("NextBall" + k, topBar.transform, "NextBall").AddComponent<Image>();
        map.ScoreText = Obj("ScoreText", topBar.transform).AddComponent<GUIText>();

        var menuCanvas = Obj("Menu");
        menu.menu = menuCanvas.AddComponent<Canvas>();
        var m = menuCanvas.transform;
        Obj("PanelBG", m).AddComponent<Image>();
        // The popups hang under the Menu canvas, and several children repeat names such as
        // CloseButton, MessageTxt, Title and OK, so press needs the Parent/Name form for them.
        var confirm = Obj("ConfirmPopup", m).transform;
        Label("MessageTxt", confirm, "Bắt đầu ván mới?");
        Btn("Yes", confirm, map.Reset);
        Btn("No", confirm, menu.NoPress);
        var over = Obj("GameOverPopup", m).transform;
        Label("Title", over, "Game over");
        Btn("CloseButton", over, menu.CloseGameOverPopup);
        Btn("PlayButton", over, map.Reset);
        Obj("Line", over);
        Label("TimeLabel", over, "Thời gian");
        Label("TimeValue", over);
        Label("MoveLabel", over, "Số lượt");
        Label("MoveValue", over);
        Label("ScoreLabel", over, "Điểm");
        Label("ScoreValue", over);
        var settingPopup = Obj("SettingPopup", m).transform;
        Btn("SoundButton", settingPopup, menu.SoundPress);
        Btn("CloseButton", settingPopup, menu.CloseSetting);
        var chooseMode = Obj("ChooseModePopup", m).transform;
        // Each lambda captures menu and passes the mode index: Line is 0, Square 1, Block 2.
        Btn("Line", chooseMode, () => menu.CloseChooseMode(0));
        Btn("Square", chooseMode, () => menu.CloseChooseMode(1));
        Btn("Block", chooseMode, () => menu.CloseChooseMode(2));
        var confirmMode = Obj("ConfirmChooseModePopup", m).transform;
        Label("Title", confirmMode, "Chế độ chơi");
        Label("MessageTxt", confirmMode);
        Btn("OK", confirmMode, menu.CloseConfirmChooseModePopup_OKClick, map.Reset);
        Btn("Cancel", confirmMode, menu.CloseConfirmChooseModePopup_CancelClick);
        // Unlike the other popups, this one is built inactive.
        var confirmUndo = Obj("ConfirmUndoPopup", m, null, false).transform;
        Label("MessageTxt", confirmUndo);
        Btn("OK", confirmUndo, menu.UndoPopupOK);
        Btn("Cancel", confirmUndo, menu.NoPress);

        var settingCanvas = Obj("Setting");
        menu.setting = settingCanvas.AddComponent<Canvas>();
        var s = settingCanvas.transform;
        // showMenu keeps the SettingButton's Button component rather than its object.
        menu.showMenu = Btn("SettingButton", s, menu.SettingPress).GetComponent<Button>();
        Btn("NewGameButton", s, menu.ShowNewGamePopup);
        Btn("UndoButton", s, map.MoveBackMulti);
        Btn("HintButton", s, menu.HintPress);
        Btn("RankButton", s, () => map.NavigateScene(1));
        Btn("HelpButton", s, () => menu.Navigate(2));
        Btn("PolicyButton", s, map.LoadPrivacyPolicy);
        // ModeLabel is a child of ModeButton, not of the Setting canvas.
        Label("ModeLabel", Btn("ModeButton", s, menu.ShowChooseMode).transform);

        var xuInfo = Obj("XuInfo");
        xuInfo.AddComponent<XuInfo>();
        xuInfo.AddComponent<Text>();
        menu.XuInfo = xuInfo;

        var ads = Obj("Ads");
        var general = ads.AddComponent<General>();
        var sytalin = ads.AddComponent<UnitySytalinAd>();
        ads.AddComponent<RectTransform>();
        ads.AddComponent<CanvasRenderer>();
        general._banner_height = 50;
        general.banner = Btn("Banner", ads.transform);
        Btn("CloseButton", general.banner.transform);
        // The native ad and the PanelFB object start hidden.
        sytalin.native_5play = Btn("Native5play", ads.transform);
        sytalin.native_5play.SetActive(false);
        Btn("Button", sytalin.native_5play.transform);
        sytalin.panel_fb = Obj("PanelFB", ads.transform, null, false);

        Obj("AECanvas").AddComponent<AECanvas>();

        var aeButton = Obj("AEButton");
        // The AE button is 120 by 120 and placed at (1000, 1200), the position that drag commands
        // move the pointer against.
        aeButton.AddComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
        aeButton.transform.position = new Vector3(1000, 1200, 0);
        var ae = aeButton.AddComponent<AEManager>();
        aeButton.AddComponent<Image>();
        aeButton.AddComponent<Button>().onClick.AddListener(ae.AEButton);
        Obj("WebView").AddComponent<UniWebView>().autoShowWhenLoadComplete = true;
        ae.panel_webview = Obj("PanelWebView", null, null, false);
        ae.textHeader = Label("Header", ae.panel_webview.transform);
        Btn("HelpButton", ae.panel_webview.transform, ae.HelpButton);
        // Close runs CloseButton first, then CheckAEButton.
        Btn("CloseButton", ae.panel_webview.transform, ae.CloseButton, ae.CheckAEButton);

        // The HotItem prefab is built as a root, then registered, which takes it out of the scene.
        // prefabHotItem points at its controller, whose copies go under Content.
        var hotItem = Btn("HotItem", null);
        hotItem.AddComponent<RectTransform>();
        var item = hotItem.AddComponent<HotItemController>();
        item.icon = Obj("Icon", hotItem.transform).AddComponent<Image>();
        item.title = Label("Title", hotItem.transform);
        item.des = Label("Des", hotItem.transform);
        Engine.RegisterAsset("HotItem", hotItem);

        var hotGames = Obj("HotGames").AddComponent<HotGamesController>();
        hotGames.prefabHotItem = item;
        // The panel stays hidden until the HotGamesButton calls HotGamesSetActive(true).
        hotGames.panel_hg = Obj("Panel", hotGames.transform, null, false);
        hotGames.contentHotGames = Obj("Content", hotGames.panel_hg.transform).transform;
        Btn("CloseButton", hotGames.panel_hg.transform, () => hotGames.HotGamesSetActive(false));
        var adsButton = Obj("AdsButton").AddComponent<AdsButtonController>();
        adsButton.adsButton = Btn("HotGamesButton", adsButton.transform, () => hotGames.HotGamesSetActive(true));
    }

    static void BuildRank()
    {
        var rank = Obj("Rank");
        rank.AddComponent<Canvas>();
        var control = rank.AddComponent<RankControl>();
        var r = rank.transform;
        Label("Title", r, "Top Score");
        var list = Obj("List", r).transform;
        // Ten rows, Row0 to Row9, each holding Avatar, Name and Score.
        for (var i = 0; i < 10; i++)
        {
            var row = Obj("Row" + i, list).transform;
            Obj("Avatar", row).AddComponent<Image>();
            Label("Name", row);
            Label("Score", row);
        }
        Obj("Board", r).AddComponent<Image>();
        // The no-connection and loading labels start hidden.
        Label("NoConnection", r, "Không có kết nối mạng").gameObject.SetActive(false);
        Label("LoadingTxt", r, "Đang tải...").gameObject.SetActive(false);
        Btn("BackButton", r, control.NavigateToScene);
        // LoginFacebook sits on its own root object and gets the RankControl it reports to.
        Obj("Facebook").AddComponent<LoginFacebook>()._leaderboad = control;
    }

    static void BuildHelp()
    {
        var intro = Obj("Intro");
        var control = intro.AddComponent<IntroControl>();
        Label("HelpText", intro.transform, "Di chuyển bóng để xếp 5 bóng cùng màu thành hàng.");
        Btn("BackButton", intro.transform, control.Back);
    }
}
