// Stand-in for the game's server: the /eco/... config, more-games, install, sign-in and leaderboard
// routes, blank images, and the offer wall (/ae). Data comes from data/*.json; all state is kept in
// memory per app instance.
using System.Net;
using System.Text.Json.Nodes;

// Serves a minimal ASP.NET Core app whose routes read JSON bodies leniently, treating a missing or
// malformed body as an empty object, and keep installs, users, leaderboards and offer earnings in
// one State object guarded by a single lock. Leaderboards keep each fid's highest score and list
// players by score, with ties going to the record stored first, within an inclusive start to end
// window that defaults to 0 to 9. Offer earnings get ids 1, 2, 3 in arrival order, and /ae/info
// adds up a client's xu above a given idmax and returns the newest id of any client as the next
// mark. Start binds the chosen URL and waits until the app has started.
GameServer.Build(args).Run();

public static class GameServer
{
    // A valid 1x1 transparent PNG.
    static readonly byte[] BlankPng = Convert.FromHexString(
        "89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000B49444154789C63600002" +
        "00000500017A5EAB3F0000000049454E44AE426082");

    static readonly string[] ImageKeys = { "appIcon", "popup_vertical", "popup_horizontal", "banner" };

    class Record { public string Fid; public long Score; public long Seq; }
    class Earning { public int Id; public string ClientId; public long Xu; }

    class State
    {
        public readonly object Lock = new object();
        public readonly List<JsonObject> Installs = new List<JsonObject>();
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly Dictionary<string, Dictionary<string, Record>> Boards = new Dictionary<string, Dictionary<string, Record>>();
        public readonly List<Earning> Earnings = new List<Earning>();
        public long Seq;
    }

    // Builds the app on url (data from dataDir, else the shipped data), starts it and returns it; app.Urls then holds the bound address.
    public static WebApplication Start(string url, string dataDir = null)
    {
        var app = Build(new string[0], dataDir);
        app.Urls.Clear();
        app.Urls.Add(url);
        app.StartAsync().Wait();
        return app;
    }

    public static WebApplication Build(string[] args, string dataDir = null)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var s = new State();
        dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");

        app.MapPost("/eco/adscfg", () =>
            Json(new JsonObject { ["config"] = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "adscfg.json"))) }));

        app.MapPost("/eco/morecfg", (HttpRequest req) =>
        {
            var apps = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "morecfg.json"))).AsArray();
            string baseUrl = req.Scheme + "://" + req.Host;
            foreach (var a in apps)
                foreach (var key in ImageKeys)
                {
                    string name = Str(a[key]);
                    if (!string.IsNullOrEmpty(name) && !name.Contains("://"))
                        a[key] = baseUrl + "/img/" + Uri.EscapeDataString(name);
                }
            return Json(apps);
        });

        app.MapGet("/img/{name}", (string name) => Results.Bytes(BlankPng, "image/png"));

        app.MapPost("/eco/check", async (HttpRequest req) =>
        {
            var b = await Body(req);
            var v = Str(b["install"]);
            var entry = new JsonObject
            {
                ["did"] = Str(b["did"]), ["app"] = Str(b["app"]),
                ["install"] = v == "true" || v == "1" || v == "True",
            };
            lock (s.Lock) s.Installs.Add(entry);
            return Json(new JsonObject { ["success"] = true });
        });

        app.MapPost("/eco/pushfb", async (HttpRequest req) =>
        {
            var b = await Body(req);
            string id = Str(b["fb_basic_info"]?["id"]);
            if (string.IsNullOrEmpty(id)) return Json(new JsonObject { ["success"] = false });
            lock (s.Lock) s.Users[id] = Str(b["fb_basic_info"]?["name"]) ?? id;
            return Json(new JsonObject { ["success"] = true, ["uid"] = id });
        });

        app.MapPost("/eco/pushrecord", async (HttpRequest req) =>
        {
            var b = await Body(req);
            string fid = Str(b["fid"]), board = Str(b["boardname"]) ?? "";
            if (string.IsNullOrEmpty(fid) || !long.TryParse(Str(b["score"]), out long score))
                return Json(new JsonObject { ["success"] = false });
            lock (s.Lock)
            {
                if (!s.Boards.TryGetValue(board, out var records)) s.Boards[board] = records = new Dictionary<string, Record>();
                // Descending order: only a higher score replaces the kept one.
                if (!records.TryGetValue(fid, out var r) || score > r.Score)
                    records[fid] = new Record { Fid = fid, Score = score, Seq = ++s.Seq };
            }
            return Json(new JsonObject { ["success"] = true });
        });

        app.MapPost("/eco/pull", async (HttpRequest req) =>
        {
            var b = await Body(req);
            string board = Str(b["boardname"]) ?? "";
            int start = int.TryParse(Str(b["start"]), out int st) ? Math.Max(st, 0) : 0;
            int end = int.TryParse(Str(b["end"]), out int en) ? en : 9;
            var users = new JsonArray();
            lock (s.Lock)
            {
                if (s.Boards.TryGetValue(board, out var records))
                    foreach (var r in records.Values.OrderByDescending(r => r.Score).ThenBy(r => r.Seq)
                                 .Skip(start).Take(Math.Max(end - start + 1, 0)))
                        users.Add(new JsonObject
                        {
                            ["fid"] = r.Fid,
                            ["name"] = s.Users.TryGetValue(r.Fid, out var n) ? n : r.Fid,
                            ["score"] = r.Score,
                        });
            }
            return Json(new JsonObject { ["users"] = users });
        });

        app.MapGet("/ae", (HttpRequest req) =>
        {
            string appid = WebUtility.HtmlEncode(req.Query["appid"].ToString());
            string clientid = WebUtility.HtmlEncode(req.Query["clientid"].ToString());
            string html = "<!DOCTYPE html>\n<html><head><title>Offers</title></head><body>\n" +
                $"<h1>Offers</h1>\n<p>appid: {appid}</p>\n<p>clientid: {clientid}</p>\n<ul>\n" +
                "<li>Install a puzzle game: 500 xu</li>\n<li>Watch a short video: 100 xu</li>\n" +
                "<li>Answer a survey: 300 xu</li>\n</ul>\n</body></html>\n";
            return Results.Content(html, "text/html; charset=utf-8");
        });

        app.MapPost("/ae/earn", (HttpRequest req) =>
        {
            string clientid = req.Query["clientid"].ToString();
            if (string.IsNullOrEmpty(clientid) || !long.TryParse(req.Query["xu"].ToString(), out long xu))
                return Results.BadRequest();
            int id;
            lock (s.Lock)
            {
                id = s.Earnings.Count + 1;
                s.Earnings.Add(new Earning { Id = id, ClientId = clientid, Xu = xu });
            }
            return Json(new JsonObject { ["id"] = id });
        });

        app.MapPost("/ae/info", async (HttpRequest req) =>
        {
            string clientid = req.Query["clientid"].ToString();
            var b = await Body(req);
            int idmax = int.TryParse(Str(b["idmax"]), out int n) ? n : 0;
            long sum;
            int newest;
            lock (s.Lock)
            {
                sum = s.Earnings.Where(e => e.Id > idmax && e.ClientId == clientid).Sum(e => e.Xu);
                newest = s.Earnings.Count > 0 ? s.Earnings[^1].Id : idmax;
            }
            // Both as strings: the script int.Parse-s them.
            return Json(new JsonObject { ["sum"] = sum.ToString(), ["idmax"] = newest.ToString() });
        });

        return app;
    }

    static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");

    // The body as a JSON object; an empty object when it is missing or not a JSON object.
    static async Task<JsonObject> Body(HttpRequest req)
    {
        string text = await new StreamReader(req.Body).ReadToEndAsync();
        try { return JsonNode.Parse(text) as JsonObject ?? new JsonObject(); }
        catch (System.Text.Json.JsonException) { return new JsonObject(); }
    }

    // A JSON value as a string: strings as they are, numbers and booleans as their JSON text.
    static string Str(JsonNode node) =>
        node is JsonValue v ? (v.TryGetValue(out string str) ? str : v.ToJsonString()) : null;
}
