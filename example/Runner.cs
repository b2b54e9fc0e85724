// The start's part of Unity: runs frames, turns typed commands into input and prints the screen as text.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each step is 1/30 s of game time, so Frames(1f) runs about 30 steps; accumulating floats can
/// make that 30 or 31.
/// </summary>
public class Runner
{
    const float Frame = 1f / 30f;
    /// <summary>
    /// When set, each step sleeps 33 ms, roughly a real frame; otherwise it sleeps 2 ms, so waits
    /// finish fast.
    /// </summary>
    public bool RealTime;
    public bool Quit;

    /// <summary>
    /// Clears all engine state and the shown popup, then registers the scene builders, which Boot's
    /// LoadScene(0) needs.
    /// </summary>
    public Runner(string dataPath)
    {
        Engine.Reset(dataPath);
        MNPopup.Shown = null;
        Scenes.Register();
    }

    public void Boot()
    {
        SceneManager.LoadScene(0);
        // The following steps let the loaded scene's behaviours awake, start and update before the
        // first screen is printed.
        Frames(1f);
    }

    public void Frames(float seconds)
    {
        // The loop ends early once Quit is set, for example when a step sees QuitRequested partway
        // through a wait.
        for (var t = 0f; t < seconds && !Quit; t += Frame)
        {
            Engine.Step(Frame);
            Thread.Sleep(RealTime ? 33 : 2);
            if (Engine.QuitRequested) Finish();
        }
    }

    /// <summary>
    /// OnApplicationPause(true) reaches every awoken, live behaviour before the prefs are saved, so
    /// whatever they store on pausing is written too.
    /// </summary>
    public void Finish()
    {
        Engine.Pause(true);
        PlayerPrefs.Save();
        Quit = true;
    }

    // One typed line; answers a short message when the line can't be done.
    public string Do(string line)
    {
        // Empty entries are dropped, so "  tap 3  4 " gives ["tap", "3", "4"].
        var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return null;
        int r, c;
        float x, y, s;
        switch (w[0])
        {
            case "tap":
                var map = UnityEngine.Object.FindObjectOfType<MapControl>();
                if (map == null) return "no board here";
                // Rows and columns must lie in 0..8, the 9 by 9 board.
                if (w.Length != 3 || !int.TryParse(w[1], out r) || !int.TryParse(w[2], out c) || r < 0 || r > 8 || c < 0 || c > 8)
                    return "usage: tap R C (0-8)";
                // The board cell's world position becomes a screen point through the main camera,
                // and the press shows up as a mouse-down on the next step. With the camera at (0,
                // 0, -10) and size 5, world (0, 0) maps to the screen centre.
                Engine.Mouse(Camera.main.WorldToScreenPoint(map.Pos[r, c]), true);
                return null;
            case "press":
                if (w.Length != 2) return "usage: press NAME";
                var button = Find<Button>(w[1]);
                if (button == null) return "no button " + w[1];
                // Calls the listeners directly, in the order they were added, with no pointer
                // involved.
                button.onClick.Invoke();
                return null;
            case "drag":
                if (w.Length != 4 || !Num(w[2], out x) || !Num(w[3], out y)) return "usage: drag NAME X Y";
                var ae = Find<AEManager>(w[1]);
                if (ae == null) return "nothing to drag named " + w[1];
                // The pointer is moved without a press before OnDrag and OnDrop run, so both calls
                // read the new position.
                Engine.Mouse(new Vector2(x, y), false);
                ae.OnDrag();
                ae.OnDrop();
                return null;
            case "key":
                if (w.Length != 2 || w[1] != "escape") return "usage: key escape";
                // The key is queued and becomes visible to scripts on the next step.
                Engine.Key(KeyCode.Escape);
                return null;
            case "choose":
                if (MNPopup.Shown == null) return "no popup";
                // The argument must match one of the popup's own actions, and the usage message
                // lists them.
                if (w.Length != 2 || !MNPopup.Shown.Actions.Contains(w[1])) return "usage: choose " + string.Join("|", MNPopup.Shown.Actions);
                MNPopup.Shown.Choose(w[1]);
                return null;
            case "pause":
                Engine.Pause(true);
                return null;
            case "resume":
                Engine.Pause(false);
                return null;
            case "wait":
                if (w.Length != 2 || !Num(w[1], out s)) return "usage: wait S";
                // Runs at the RealTime pace, like the step after every command.
                Frames(s);
                return null;
            case "quit":
                Finish();
                return null;
        }
        // Any unknown command word ends up here.
        return "commands: tap R C, press NAME, drag NAME X Y, key escape, choose ACTION, pause, resume, wait S, quit";
    }

    static bool Num(string s, out float f)
    {
        // The invariant culture means "1.5" parses the same under any locale; Float also accepts a
        // sign and an exponent.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    // The active object of that name ("Parent/Name" where several have it), the latest made when several match.
    static T Find<T>(string name) where T : Component
    {
        // Only the first part is compared with the direct parent, so for "a/b/c" the middle part
        // is ignored; "GameOverPopup/CloseButton" picks that popup's button from the several named
        // CloseButton.
        var parts = name.Split('/');
        return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(item => item.name == parts[parts.Length - 1]
            && (parts.Length == 1 || item.transform.parent != null && item.transform.parent.name == parts[0]));
    }

    public string Screen()
    {
        var sb = new StringBuilder();
        if (UnityEngine.Object.FindObjectOfType<MapControl>() != null)
        {
            // A zero char marks an empty cell, which is printed as '.'.
            var cells = new char[9, 9];
            foreach (var ball in UnityEngine.Object.FindObjectsOfType<BallControl>())
            {
                // Large balls print as digits '1' to '7'. A small ball for the next turn has a
                // negative value and is printed as a letter: -1 gives 'a', -3 gives 'c'. It is
                // printed only while it is scaled above 0.01 and no large ball holds the cell.
                if (ball.value > 0) cells[ball.row, ball.col] = (char)('0' + ball.value);
                else if (ball.transform.localScale.x > 0.01f && cells[ball.row, ball.col] == 0) cells[ball.row, ball.col] = (char)('a' - ball.value - 1);
            }
            // Row 8 prints first, so row 0 is the bottom line.
            for (var r = 8; r >= 0; r--)
            {
                for (var c = 0; c < 9; c++) sb.Append(cells[r, c] == 0 ? '.' : cells[r, c]);
                sb.AppendLine();
            }
        }
        // The remaining lines list every non-empty Text and GUIText, every Image with a sprite,
        // the shown popup and the web view's URL and state.
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
            sb.AppendLine(text.name + ": " + text.text);
        foreach (var text in UnityEngine.Object.FindObjectsOfType<GUIText>().Where(t => !string.IsNullOrEmpty(t.text)))
            sb.AppendLine(text.name + ": " + text.text);
        foreach (var image in UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.sprite != null))
            sb.AppendLine(image.name + " [" + image.sprite.name + "]");
        if (MNPopup.Shown != null)
            sb.AppendLine("Popup: " + MNPopup.Shown.Title + " - " + MNPopup.Shown.Message + " [" + string.Join("] [", MNPopup.Shown.Actions) + "]");
        var web = UnityEngine.Object.FindObjectOfType<UniWebView>();
        if (web != null && web.Url != null) sb.AppendLine("WebView: " + web.Url + " (" + web.State + ")");
        return sb.ToString();
    }
}
