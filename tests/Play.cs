using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json.Nodes;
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

    // config, when given, changes the server's config answer (data/adscfg.json) for this game.
    public Play(bool server = false, string board = null, bool showWps = false, bool hint = false, Action<JsonObject> config = null)
    {
        Console.SetOut(TextWriter.Synchronized(log));
        Runner = new Runner(Dir);
        if (server)
        {
            string data = null;
            if (config != null)
            {
                data = Path.Combine(Dir, "server");
                Directory.CreateDirectory(data);
                foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                    File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
                Config(config);
            }
            Server = GameServer.Start("http://127.0.0.1:0", data);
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

    public void Config(Action<JsonObject> change)
    {
        var path = Path.Combine(Dir, "server", "adscfg.json");
        var config = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        change(config);
        File.WriteAllText(path, config.ToJsonString());
    }

    // What another client does on the server, e.g. an offer completed on the offer page.
    public void Post(string path, string json = "{}")
    {
        using (var client = new System.Net.Http.HttpClient())
            client.PostAsync(Url + path, new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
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

    // Frames until done, for up to ten seconds of real time (answers from the server come in real time).
    public bool Until(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 10) Runner.Frames(0.1f);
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
