// Stand-in for the Facebook SDK's sign-in (Facebook.Unity): login succeeds as the user named by the
// environment variables FB_USER_ID and FB_USER_NAME, and is cancelled when FB_USER_ID is unset.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public interface IResult { string RawResult { get; } }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string RawResult { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        /// <summary>
        /// Unlike the Facebook SDK, the permissions are ignored, no login dialog is shown, and the
        /// callback runs before this method returns.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var id = Environment.GetEnvironmentVariable("FB_USER_ID");
            AccessToken.CurrentAccessToken = string.IsNullOrEmpty(id) ? null : new AccessToken { UserId = id };
            var raw = IsLoggedIn ? new JObject { ["user_id"] = id } : new JObject { ["cancelled"] = true };
            callback?.Invoke(new Result { RawResult = raw.ToString(Formatting.None) });
        }

        /// <summary>
        /// Only "/me" gives data here, and only while logged in; any other query gets an error
        /// result, while the SDK sends the request to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var raw = new JObject { ["error"] = "unsupported query" };
            if (query == "/me" && IsLoggedIn)
            {
                var id = AccessToken.CurrentAccessToken.UserId;
                raw = new JObject { ["id"] = id, ["name"] = Environment.GetEnvironmentVariable("FB_USER_NAME") ?? id };
            }
            callback?.Invoke(new Result { RawResult = raw.ToString(Formatting.None) });
        }
    }
}
