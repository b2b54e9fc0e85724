// Stand-in for the Unity engine's services: Time, Screen, Input, PlayerPrefs (a JSON file in
// persistentDataPath), Application, SceneManager, Resources, WWW (HttpClient), SystemInfo and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the real size of the screen or window.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static bool mouseDown, pendingMouse;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), pendingKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 can report a press here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// In this stub GetKey gives the same answer as GetKeyDown; in Unity GetKey stays true for
        /// every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => keys.Contains(key);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs = new Dictionary<string, object>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        internal static void Load()
        {
            prefs = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                prefs[kv.Key] = kv.Value is long l ? (int)l : kv.Value?.ToString();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, Formatting.Indented));

        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ballgame");

        /// <summary>
        /// Fixed in this stub; Unity returns the version set for the project.
        /// </summary>
        public static string version => "1.0";

        public static void Quit()
        {
            PlayerPrefs.Save();
            Console.WriteLine("Application.Quit");
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Only prints the address, whereas Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
    }

    public static class Resources
    {
        static IEnumerable<Object> At(string path) => Engine.assets.TryGetValue(path, out var list) ? list : Enumerable.Empty<Object>();

        public static Object Load(string path) => At(path).FirstOrDefault();
        public static T Load<T>(string path) where T : Object => At(path).OfType<T>().FirstOrDefault();
        public static T[] LoadAll<T>(string path) where T : Object => At(path).OfType<T>().ToArray();
    }

    // A real request (GET, or POST with a body), sent at once on a background task.
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly string url;
        volatile bool done;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Send(postData, headers));
        }

        async Task Send(byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (body != null) request.Content = new ByteArrayContent(body);
                foreach (var h in headers ?? new Dictionary<string, string>())
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await http.SendAsync(request))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            done = true;
        }

        public bool isDone => done;
        public string error { get; private set; }
        public string text { get; private set; } = "";
        /// <summary>
        /// Unlike Unity's WWW, which decodes the downloaded image, this always returns a new 8 by 8
        /// texture. It is named after the last path part of the URL with the query removed.
        /// </summary>
        public Texture2D texture => new Texture2D(8, 8) { name = url.Split('?')[0].Split('/').Last() };
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
