/*
 * Sets up the game's banner ads and cross-promotion list, and keeps the first instance across
 * scene loads. Awake loads cached ad IDs and weights from PlayerPrefs. Start posts a JSON config
 * request, probes a list of settings URLs for another server, fetches the more-games list and
 * prepares banner sizes. The config response overwrites the static IDs and weights, saves them,
 * rebuilds the weight table and shows one banner network drawn by RandomWeighted. Static fields
 * are the state shared with other components such as the hot games list. On resume, once the timer
 * has passed, the reload and both fetches run again.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using AudienceNetwork;
using AudienceNetwork.Utility;
using UnityEngine.SceneManagement;
using StarPlusLoader;

[RequireComponent(typeof(CanvasRenderer), typeof(RectTransform))]
public class General : MonoBehaviour {
    /// <summary>
    /// Set by the first General to reach Start; any later copy destroys itself there.
    /// </summary>
    private static General instance;

    [Header("Banner ixredor:")]
    public GameObject banner;
    /// <summary>
    /// InitBannerSetting gives 50, 90 and 250 their own sizes; any other value keeps the smart
    /// banner for the Google view.
    /// </summary>
    public int _banner_height;

    [Header("Banner GG vs FB:")]
    public string _banner_pos = "bottom";

    private double banner_pos = 50;

    private GoogleMobileAds.Api.AdPosition adPos = GoogleMobileAds.Api.AdPosition.Bottom;

    private AdView adView;

    private AudienceNetwork.AdSize adSize;
    private GoogleMobileAds.Api.AdSize adSizeGG = GoogleMobileAds.Api.AdSize.SmartBanner;

    private double _height;

    private BannerView bannerView;

    /// <summary>
    /// Relative weights of the three banner choices, copied into weights by SetWeighted;
    /// LocalSettings defaults them to 45, 45 and 10.
    /// </summary>
    public static int FB_pro;
    public static int GG_pro;
    public static int GM_pro;

    [Header("ID SETTING:")]
    public string _appid = "line98";

    /// <summary>
    /// Replaced in Awake by the saved preference; the getService methods test it for the default
    /// host to choose a path set.
    /// </summary>
    public static string BaseURL = "http://ads-config.example:8888";

    public static int idx_ad = 0;
    /// <summary>
    /// Index 0, 1 and 2 hold FB_pro, GG_pro and GM_pro, and weightTotal is their sum; SetWeighted
    /// must run again after the pro values change.
    /// </summary>
    public static int[] weights = new int[3];
    public static int weightTotal = 0;
    /// <summary>
    /// Sum of percent over listApp, reset and recomputed each time a more-games response arrives.
    /// </summary>
    public static int totalPercent = 0;

    /// <summary>
    /// Each pair holds two path variants: index 0 while BaseURL still names the default host, index
    /// 1 for a server learned from the settings URLs.
    /// </summary>
    public static string[] s_config = new string[2] { "/adsservice-0.0.1-SNAPSHOT/getads/config", "/eco/adscfg" };
    public static string[] s_moreall = new string[2] { "/adsservice-0.0.1-SNAPSHOT/getads/ixredor", "/eco/morecfg" };
    public static string[] s_signin = new string[2] { "/leader_board_record-1.0/v0.3/account/facebook/signin", "/eco/pushfb" };
    public static string[] s_record = new string[2] { "/leader_board_record-1.0/v0.3/score", "/eco/pushrecord" };
    public static string[] s_form = new string[2] { "/leader_board_form-1.0/v0.3/score", "/eco/pushscore" };
    public static string[] s_topscore = new string[2] { "/leader_board_record-1.0/v0.3/score/topscore", "/eco/pull" };

    /// <summary>
    /// Holds only apps with a non-empty store id that are not installed; it is replaced whole on
    /// each successful response, so an index held by a UI item refers to the list current when the
    /// item was filled.
    /// </summary>
    public static List<AppData> listApp = new List<AppData>();


    /// <summary>
    /// Item: FB_BANNER pro, GG_BANNER pro, SYTALIN pro.
    /// </summary>

    public static string FB_banner;
    public static string FB_popup;
    public static string FB_native;
    public static string GG_banner;
    public static string GG_popup;

    /// <summary>
    /// Filled from config.fbe only when its key is non-empty; a key that differs from the stored
    /// one can raise an analytics event.
    /// </summary>
    public static string fbe_key;

    public static bool show_popup = false;

    /// <summary>
    /// Real time since startup, in seconds, after which a resume reloads settings; it starts at
    /// 1800 and grows by 1800 per refresh.
    /// </summary>
    private float Timer;
    public static int fbe_value;
    public static int fbe_time;


    /// <summary>
    /// Settings URLs, tried in order by GetServerPort until one answers.
    /// </summary>
    string[] ws_urls = new string[5];

    private void GetWebSettingUrls() {
        ws_urls[0] = "https://cfg.mirror-one.example/cfg/";
        ws_urls[1] = "https://cfg.mirror-two.example/cfg/";
        ws_urls[2] = "https://cfg.mirror-three.example/cfg/";
        ws_urls[3] = "https://cfg.mirror-four.example/cfg/";
        ws_urls[4] = "https://raw.githubusercontent.com/example-user/config/master/settings";
        this.GetServerPort(0);
    }

    /// <summary>
    /// A response with both "s" and "p" is stored as the BaseURL preference, which reaches the
    /// static BaseURL only when LocalSettings next runs, on a later Awake or resume. A failed
    /// request moves on to the next URL. A successful response that lacks either field ends the
    /// chain.
    /// </summary>
    IEnumerator WaitForGetServerPort(WWW request, int i) {
        yield return request;
        if (request.error == null) {
            JSONNode n = JSONNode.Parse(request.text);
            if (!string.IsNullOrEmpty(n["s"]) && !string.IsNullOrEmpty(n["p"])) {
                PlayerPrefs.SetString("BaseURL", "http://" + n["s"] + ":" + n["p"]);
            }
        } else {
            this.GetServerPort(++i);
        }
    }

    void GetServerPort(int i) {
        // Past the last URL the chain stops silently, so if all five fail the stored BaseURL is
        // unchanged.
        if (i < ws_urls.Length) {
            StartCoroutine(WaitForGetServerPort(new WWW(ws_urls[i]), i));
        }
    }

    public static string getServiceConfig() {
        // With the default BaseURL this returns the first config path; once a settings URL has
        // supplied another host and it is loaded, it returns the second.
        if (General.BaseURL.Contains("ads-config.example")) {
            return General.s_config[0];
        }
        return General.s_config[1];
    }

    public static string getServiceMoreall() {
        if (General.BaseURL.Contains("ads-config.example")) {
            return General.s_moreall[0];
        }
        return General.s_moreall[1];
    }

    public static string getServiceSignin() {
        if (General.BaseURL.Contains("ads-config.example")) {
            return General.s_signin[0];
        }
        return General.s_signin[1];
    }

    public static string getServiceTopscore() {
        if (General.BaseURL.Contains("ads-config.example")) {
            return General.s_topscore[0];
        }
        return General.s_topscore[1];
    }

    public static string getServiceRecord() {
        if (General.BaseURL.Contains("ads-config.example")) {
            return General.s_record[0];
        }
        return General.s_record[1];
    }

    /// <summary>
    /// Called after every config attempt, successful or not, so RandomWeighted uses either the
    /// server's weights or the cached ones.
    /// </summary>
    private void SetWeighted() {
        weights = new int[3];
        weights[0] = General.FB_pro;
        weights[1] = General.GG_pro;
        weights[2] = General.GM_pro;

        weightTotal = 0;
        foreach (int i in weights) {
            weightTotal += i;
        }
    }

    /// <summary>
    /// Draws an integer from 0 to weightTotal inclusive and returns the first index whose running
    /// sum reaches it. With 45/45/10, a draw of 30 gives 0, 60 gives 1 (45 &lt; 60 &lt;= 90) and 95
    /// gives 2. A draw of 0 returns 0 whatever its weight, and leaving the loop returns 3, which
    /// ShowBanner ignores.
    /// </summary>
    public static int RandomWeighted() {
        int result = 0;
        int weight = 0;
        int randomNumber = UnityEngine.Random.Range(0, General.weightTotal + 1);
        for (result = 0; result < weights.Length; result++) {
            weight += weights[result];
            if (weight >= randomNumber) {
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Each literal default applies only while no value for that key has been saved.
    /// </summary>
    void LocalSettings() {
        BaseURL = PlayerPrefs.GetString("BaseURL", "http://ads-config.example:8888");
        GG_popup = PlayerPrefs.GetString("GG_popup", "ADMOB_INTERSTITIAL_UNIT_ID");
        GG_banner = PlayerPrefs.GetString("GG_banner", "ADMOB_BANNER_UNIT_ID");
        FB_native = PlayerPrefs.GetString("FB_native", "FB_NATIVE_PLACEMENT_ID");
        FB_banner = PlayerPrefs.GetString("FB_banner", "FB_BANNER_PLACEMENT_ID");
        FB_popup = PlayerPrefs.GetString("FB_popup", "FB_INTERSTITIAL_PLACEMENT_ID");
        FB_pro = PlayerPrefs.GetInt("FB_pro", 45);
        GG_pro = PlayerPrefs.GetInt("GG_pro", 45);
        GM_pro = PlayerPrefs.GetInt("GM_pro", 10);
    }

    /// <summary>
    /// Empty IDs are not written, so a response that lacks an ID keeps the cached one for the next
    /// launch while the static field stays empty this session. The weights are written every time.
    /// </summary>
    void SaveSettings() {
        if (!string.IsNullOrEmpty(FB_banner)) {
            PlayerPrefs.SetString("FB_banner", FB_banner);
        }
        if (!string.IsNullOrEmpty(FB_popup)) {
            PlayerPrefs.SetString("FB_popup", FB_popup);
        }
        if (!string.IsNullOrEmpty(FB_native)) {
            PlayerPrefs.SetString("FB_native", FB_native);
        }
        if (!string.IsNullOrEmpty(GG_banner)) {
            PlayerPrefs.SetString("GG_banner", GG_banner);
        }
        if (!string.IsNullOrEmpty(GG_popup)) {
            PlayerPrefs.SetString("GG_popup", GG_popup);
        }

        PlayerPrefs.SetInt("FB_pro", General.FB_pro);
        PlayerPrefs.SetInt("GG_pro", General.GG_pro);
        PlayerPrefs.SetInt("GM_pro", General.GM_pro);
    }

    private void Awake() {
        LocalSettings();
    }

    // Use this for initialization
    private void Start() {
        // The first refresh on resume can happen only after 1800 seconds of real time.
        Timer = 1800f;
        // GetConfigServer uses the BaseURL loaded in Awake, so a server found by GetWebSettingUrls
        // takes effect only on a later load.
        this.GetConfigServer();
        this.GetWebSettingUrls();
        this.GetMoreGames();
        this.InitBannerSetting();

        // This check comes after the requests above, so a duplicate instance still starts its
        // coroutines before it is destroyed.
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        } else {
            Destroy(gameObject);
        }
    }

    void OnApplicationPause(bool pause) {
        // pause : yes -> false
        if (!pause) { 	
			// Example: resuming at 2500 s gives t = 700, so settings reload and Timer becomes
			// 3600; resuming again at 3000 s gives t = -600 and does nothing.
			float t = Time.realtimeSinceStartup - Timer;
			if (t > 0) {
                // LOAD LOCAL SETTINGS
				this.LocalSettings ();

                // GET ALL CONFIGS
				this.GetConfigServer ();

                // GET MORE GAMES
				this.GetMoreGames ();

				Timer += 1800f;
			}
		}
	}

    public void GetConfigServer() {
        JSONClass js = new JSONClass();
        // Posts appid, device id and os as JSON to BaseURL plus the path chosen by
        // getServiceConfig.
        js.Add("appid", _appid);
        js.Add("did", SystemInfo.deviceUniqueIdentifier);

        js["os"] = "android";
        WWW request = BuildRequest(General.BaseURL + General.getServiceConfig(), js.ToString());
        StartCoroutine(WaitForGetConfig(request));
    }

    /// <summary>
    /// Passing a body makes WWW send a POST, and the header marks the body as JSON.
    /// </summary>
    private WWW BuildRequest(string url, string jsonString) {
        UTF8Encoding encoding = new UTF8Encoding();

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        return new WWW(url, encoding.GetBytes(jsonString), headers);
    }

    IEnumerator WaitForGetConfig(WWW request) {
        yield return request;
        if (request.error == null) { //200 or 204
            JSONNode n = JSON.Parse(request.text);

            if(!string.IsNullOrEmpty(n["config"]["fbe"]["key"])) {
                General.fbe_key = n["config"]["fbe"]["key"];
                General.fbe_value = n["config"]["fbe"]["value"].AsInt;
                General.fbe_time = n["config"]["fbe"]["time"].AsInt;

                // Only a key that differs from the stored one counts; the event then fires when
                // the stored fbe_time also differs from the server's.
                if (PlayerPrefs.GetString("fbe_key", string.Empty) != General.fbe_key) {
                    PlayerPrefs.SetString("fbe_key", General.fbe_key) ;
                    if (PlayerPrefs.GetInt("fbe_time", 0) != General.fbe_time) {
                        // Requires an AECanvas in the scene.
                        FindObjectOfType<AECanvas>().AnalyticsCustomEvent();
                    }
                }
            }

            // These assignments run even when the fields are missing; SaveSettings then skips
            // storing the empty ones.
            General.GG_banner = n["config"]["admodID_banner"];
            General.GG_popup = n["config"]["admodID_popup"];
            General.FB_banner = n["config"]["android_fb_id"]["banner"];
            General.FB_popup = n["config"]["android_fb_id"]["popup"];
            General.FB_native = n["config"]["android_fb_id"]["_native"];
            if (!string.IsNullOrEmpty(n["config"]["android_prob"]["android_fb_pro"])) {
                // int.Parse on non-numeric text throws and ends the coroutine before SetWeighted
                // and ShowBanner run.
                General.FB_pro = int.Parse(n["config"]["android_prob"]["android_fb_pro"]);
            }
            if (!string.IsNullOrEmpty(n["config"]["android_prob"]["android_gg_pro"])) {
                General.GG_pro = int.Parse(n["config"]["android_prob"]["android_gg_pro"]);
            }
            if (!string.IsNullOrEmpty(n["config"]["android_prob"]["android_sytalin_pro"])) {
                General.GM_pro = int.Parse(n["config"]["android_prob"]["android_sytalin_pro"]);
            }

            string forceUpdate = n["config"]["android_update"]["force_update"];
            // Any non-empty value other than "0" turns the check on, and any version string
            // unequal to Application.version, older or newer, opens the prompt.
            if (!string.IsNullOrEmpty(forceUpdate) && forceUpdate != "0") {
                string versionApp = n["config"]["android_update"]["version"];
                if (Application.version != versionApp) {
                    this.OpenMessageUpdate(n["config"]["android_update"]["URL"]);
                }
            }

            if (!string.IsNullOrEmpty(n["config"]["android_ads_enable"]["show_popup"])) {
                General.show_popup = n["config"]["android_ads_enable"]["show_popup"].AsInt == 0 ? false : true;
                // Requires an AdsButtonController in the scene.
                FindObjectOfType<AdsButtonController>().SetActiveAds(General.show_popup);
            }
            SaveSettings();
        } else {
            Debug.Log("GET CONFIG error: " + request.error);
        }

        // Runs on both success and error, so a banner is still drawn offline from the cached
        // weights.
        SetWeighted();
        FindObjectOfType<UnitySytalinAd>().CreateIndexAds();

        //Random banner advertise
        this.ShowBanner();
    }

    /// <summary>
    /// Ok opens the update URL taken from the config; dismissing the popup only logs.
    /// </summary>
    void OpenMessageUpdate(string url) {
        MNPopup p = new MNPopup("Cập nhật", "Ứng dụng đã có phiên bản mới. Cập nhật ngay bây giờ.");

        p.AddAction("Ok", delegate () {
            Application.OpenURL(url);
        });

        p.AddDismissListener(delegate () {
            Debug.Log("dismiss listener");
        });

        p.Show();
    }

    public void CheckInternet() {
        StartCoroutine(CheckIn());
    }

    IEnumerator CheckIn() {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null) {
            //no internet
        }
    }

    #region Banner ixreDor
    /// <summary>
    /// Releases whichever of the two network banners this instance still holds.
    /// </summary>
    void OnDestroy() {
        // Dispose of banner ad when the scene is destroyed
        if (adView) {
            adView.Dispose();
            adView = null;
        }

        // Dispose of banner ad when the scene is destroyed
        if (bannerView != null) {
            bannerView.Destroy();
        }

        Debug.Log("AdViewTest was destroyed!");
    }

    private void InitBannerSetting() {
        // Converted screen height, used as banner_pos when the banner sits at the top.
        _height = AdUtility.convert(Screen.height);

        // For 50 the Audience Network size stays at its default and banner_pos stays 50.
        if (_banner_height == 50) {
            adSizeGG = GoogleMobileAds.Api.AdSize.Banner;
        } else if (_banner_height == 90) {
            adSize = AudienceNetwork.AdSize.BANNER_HEIGHT_90;
            adSizeGG = GoogleMobileAds.Api.AdSize.Leaderboard;
            banner_pos = 90;
        } else if (_banner_height == 250) {
            adSize = AudienceNetwork.AdSize.RECTANGLE_HEIGHT_250;
            adSizeGG = GoogleMobileAds.Api.AdSize.MediumRectangle;
            banner_pos = 250;
        }

        if (_banner_pos == "top") {
            adPos = GoogleMobileAds.Api.AdPosition.Top;
            banner_pos = _height;
        }

        // Requires a child named CloseButton that has a Button; Find returns null otherwise and
        // this line throws.
        Button btnClose = banner.transform.Find("CloseButton").GetComponent<Button>();
        btnClose.onClick.AddListener(delegate () {
            this.CloseBanner5play();
        });
    }

    private void RequestBannerGG() {
        // Always destroys the previous Google view first. With an empty unit id nothing new is
        // created and bannerView keeps the destroyed reference.
        if (bannerView != null) {
            bannerView.Destroy();
        }

        if (!string.IsNullOrEmpty(General.GG_banner)) {
            bannerView = new BannerView(General.GG_banner, adSizeGG, adPos);

            AdRequest request = new AdRequest.Builder().Build();

            // Register for ad events.
            bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;

            // Load a banner ad.
            bannerView.LoadAd(request);
            bannerView.Show();
        }
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
    }

    /// <summary>
    /// Unlike CloseBanner this does not check bannerView for null.
    /// </summary>
    private void DestroyBannerGG() {
        // Destroy banner ad before open new scene
        bannerView.Destroy();
    }

    private void CloseBanner5play() {
        banner.SetActive(false);
    }
    #endregion

    #region Banner FB
    /// <summary>
    /// The ad is shown only after it loads, and a load failure falls back to RequestBannerGG, so a
    /// Facebook draw can end with a Google banner.
    /// </summary>
    private void ShowBannerFB() {
        // Dispose existing ad if any
        if (adView) {
            adView.Dispose();
            adView = null;
        }

        if (!string.IsNullOrEmpty(General.FB_banner)) {
            // Create a banner's ad view with a unique placement ID (generate your own on the Facebook app settings).
            // Use different ID for each ad placement in your app.
            this.adView = new AdView(General.FB_banner, this.adSize);

            // Register the ad view for ad events.
            adView.Register(gameObject);

            // Set delegates to get notified on changes or when the user interacts with the ad.
            adView.AdViewDidLoad = delegate () {
                Debug.Log("Ad view loaded.");

                _height = AdUtility.convert(Screen.height);
                if (_banner_pos == "top") {
                    adView.Show(AudienceNetwork.AdPosition.TOP);
                } else {
                    adView.Show(AudienceNetwork.AdPosition.BOTTOM);
                }
            };
            // This fallback is the only route from a Facebook failure to the Google banner.
            adView.AdViewDidFailWithError = delegate (string error) {
                Debug.Log("Ad view failed to load with error: " + error);

                //GG
                this.RequestBannerGG();

            };
            adView.AdViewWillLogImpression = delegate () {
                Debug.Log("Ad view logged impression.");
            };
            adView.AdViewDidClick = delegate () {
                Debug.Log("Ad view clicked.");
            };

            // Initiate a request to load an ad.
            adView.LoadAd();
        }
    }

    public void CloseBanner() {
        // Dispose existing ad if any
        if (adView) {
            adView.Dispose();
            adView = null;
        }

        // Destroy banner ad before open new scene
        if (bannerView != null) {
            bannerView.Destroy();
        }
    }
    #endregion

    #region ixredor Ads
    //get Ads for ixredor
    private void GetBannerAd() {
        // Posts the "banner" event to a fixed address that does not follow BaseURL.
        JSONClass js = new JSONClass();
        js.Add("appid", _appid);
        js.Add("did", SystemInfo.deviceUniqueIdentifier);

        js.Add("event", "banner");

        js["os"] = "android";
        WWW request = BuildRequest("http://ads-config.example:8888/adsservice_v1/getads/ixredor", js.ToString());
        StartCoroutine(WaitForGet5playBanner(request));
    }

    IEnumerator WaitForGet5playBanner(WWW request) {
        yield return request;
        if (request.error == null) { //200 or 204
            JSONNode n = JSON.Parse(request.text);
            string banner_url = n["store_url"];
            // Each response adds one more click listener, so after repeated calls one click opens
            // every URL received so far.
            banner.GetComponent<Button>().onClick.AddListener(delegate () {
                Application.OpenURL(banner_url);
            });

            string banner_img = n["img_banner"];
            if (!string.IsNullOrEmpty(banner_img)) {
                WWW wwwImage = new WWW(banner_img);
                StartCoroutine(WaitForGetImageBanner(wwwImage));
            }
        }
    }

    Sprite imageBanner;
    IEnumerator WaitForGetImageBanner(WWW www) {
        yield return www;
        // Any exception while building the sprite is swallowed, leaving the banner's previous
        // sprite.
        if (www.error == null) {
            try {
                imageBanner = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                banner.GetComponent<Image>().sprite = imageBanner;
            } catch (Exception) {
            }
        }
    }

    #endregion

    #region Show app random

    public void ShowBanner() {
        // Index 0 and 2 both show the Facebook banner and 1 shows Google; any other value shows
        // nothing.
        switch (RandomWeighted()) {
            case 0:
                this.ShowBannerFB();
                break;

            case 1:
                this.RequestBannerGG();
                break;

            case 2:
                this.ShowBannerFB();
                break;
        }
    }
    #endregion

    /// <summary>
    /// Draws a network again on each call, so each call can switch the banner network.
    /// </summary>
    public void RequestBanner() {
        ShowBanner();
    }

    public void ShowInterstitial() {
        
    }

    #region more games ixredor
    public void GetMoreGames() {
        // Posts the "more_all" event to BaseURL plus the path chosen by getServiceMoreall.
        JSONClass js = new JSONClass();
        js.Add("appid", _appid);
        js.Add("did", SystemInfo.deviceUniqueIdentifier);
        js.Add("event", "more_all");
        js["os"] = "android";
        WWW request = BuildRequest(General.BaseURL + General.getServiceMoreall(), js.ToString());
        StartCoroutine(WaitForGet5playMoreGames(request));

    }

    IEnumerator WaitForGet5playMoreGames(WWW request) {
        yield return request;
        if (request.error == null) { //200 or 204
            JSONNode n = JSON.Parse(request.text);

            // The list and the total are reset only on success; after an error the previous list
            // stays in use.
            listApp = new List<AppData>();
            totalPercent = 0;
            for (int i = 0; i < n.Count; i++) {
                string did = n[i]["store_id"];

                if (!string.IsNullOrEmpty(did)) {
                    // Installed apps stay out of listApp, but their install status is still
                    // reported.
                    if (!StaticInterop.CheckInstalled(did)) {
                        AppData app = new AppData(n[i]);
                        listApp.Add(app);
                        totalPercent += app.percent;

                        // Each app with a store id is reported once per response: false when it is
                        // missing from the device, true when installed.
                        PostInstalls(did, false);
                    } else {
                        PostInstalls(did, true);
                    }
                }
            }
        } else {
            print(request.error);
        }
    }
    #endregion

    #region post installs
    /// <summary>
    /// Posts to a fixed "/eco/check" path on BaseURL whichever path set the getService methods
    /// would choose.
    /// </summary>
    public void PostInstalls(string app, bool isInstall) {
        JSONClass js = new JSONClass();
        js.Add("appid", _appid);
        js.Add("did", SystemInfo.deviceUniqueIdentifier);
        js.Add("app", app);
        js["install"].AsBool = isInstall;
        js["os"] = "android";

        WWW request = BuildRequest(General.BaseURL + "/eco/check", js.ToString());
        StartCoroutine(WaitForPostInstalls(request));
    }

    /// <summary>
    /// The response is only printed; neither outcome changes any state.
    /// </summary>
    IEnumerator WaitForPostInstalls(WWW request) {
        yield return request;
        if (request.error == null) { //200 or 204
            print(request.text);
        } else {
            print(request.error);
        }
    }
    #endregion
}
