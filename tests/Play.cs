using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Scripts;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One game from the start's own scenes, in its own data folder, with the console captured.
public class Play : IDisposable
{
    public readonly Runner Runner;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "ballgame-test-" + Guid.NewGuid().ToString("N"));
    public WebApplication Server;
    public string Url;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Play(bool server = false, string board = null, bool showWps = false, bool hint = false)
    {
        Console.SetOut(TextWriter.Synchronized(log));
        Runner = new Runner(Dir);
        if (server)
        {
            Server = GameServer.Start("http://127.0.0.1:0");
            Url = Server.Urls.First();
            PlayerPrefs.SetString("BaseURL", Url);
            AEGlobals.AE_URL = Url + "/ae";
            AEGlobals.AE_INFO = Url + "/ae/info";
        }
        else
        {
            PlayerPrefs.SetString("BaseURL", "http://127.0.0.1:9");
            AEGlobals.AE_URL = AEGlobals.AE_INFO = string.Empty;
        }
        AEGlobals.SHOW_WPS = showWps;
        if (hint)
        {
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.SetInt("hint", 1);
        }
        if (board != null) Save(board);
    }

    // A board as the screen prints it (top row first): 1-7 full balls, a-g next balls, '.' empty.
    public void Save(string board, int score = 0, float time = 0)
    {
        var rows = board.Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
        var map = new int[81];
        for (var r = 0; r < 9; r++)
            for (var c = 0; c < 9; c++)
            {
                var ch = rows[8 - r][c];
                map[r * 9 + c] = ch >= '1' && ch <= '7' ? ch - '0' : ch >= 'a' && ch <= 'g' ? -(ch - 'a' + 1) : 0;
            }
        using (var file = File.Create(Path.Combine(Dir, "current.dat")))
            new BinaryFormatter().Serialize(file, new SaveModel { map = map, score = score, time = time });
    }

    public string Log => log.ToString();

    public string Board => string.Join("\n", Screen.Split('\n').Take(9).Select(l => l.Trim()));

    public string Screen => Runner.Screen();

    public Play Boot()
    {
        Runner.Boot();
        return this;
    }

    // One command, then a second of frames; the screen after it.
    public string Do(string command, float seconds = 1f)
    {
        Assert.Null(Runner.Do(command));
        Runner.Frames(seconds);
        return Screen;
    }

    public bool Until(Func<bool> done, float seconds = 5f)
    {
        for (var t = 0f; t < seconds && !done(); t += 0.1f) Runner.Frames(0.1f);
        return done();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        if (Server != null) Server.StopAsync().Wait();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

public static class Board
{
    // An empty board with the given cells: (row, col, '1'-'7' full ball or 'a'-'g' next ball).
    public static string Of(params (int r, int c, char ball)[] cells)
    {
        var rows = Enumerable.Range(0, 9).Select(_ => new char[] { '.', '.', '.', '.', '.', '.', '.', '.', '.' }).ToArray();
        foreach (var cell in cells) rows[8 - cell.r][cell.c] = cell.ball;
        return string.Join("\n", rows.Select(r => new string(r)));
    }

    public static BallControl[] Balls => UnityEngine.Object.FindObjectsOfType<BallControl>();

    public static BallControl At(int r, int c) => Balls.Single(b => b.row == r && b.col == c && b.value > 0);
}
