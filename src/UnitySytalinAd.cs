/*
 * Runs a repeating interstitial cycle. Each round draws a provider index by weight and requests a
 * Facebook or Google interstitial, and it also prepares a cross-promotion popup whose image is
 * downloaded for the current screen orientation. ShowNativeAd shows whatever the drawn index
 * points to, and each close, each failure to show and each popup dismissal calls CreateIndexAds
 * again to start the next round. A failed load hands over to the other network and then settles on
 * the popup, with idx_ads and isLoaded shared across these callbacks. Tapping the popup opens a
 * store page and reports a click, and showing it reports an impression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GoogleMobileAds.Api;
using AudienceNetwork;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(RectTransform))]
public class UnitySytalinAd : MonoBehaviour
{

	/// <summary>
	/// Popup object: its own Button and Image components and a child named "Button" are all used
	/// below.
	/// </summary>
	[Header("Native 5play:")]
    public GameObject native_5play;
    /// <summary>
    /// Backdrop shown and hidden together with native_5play in Show5play.
    /// </summary>
    public GameObject panel_fb;
    private Sprite image;

    #region GOOGLE ADS VARIABLES

    GoogleMobileAds.Api.InterstitialAd interstitial;

    #endregion

    #region FACEBOOK ADS VARIABLES

    private AudienceNetwork.InterstitialAd interstitialAd;

    #endregion

    #region 5PLAY VARIABLES

    /// <summary>
    /// True once a popup image has been applied to native_5play, and cleared whenever a new
    /// download starts, so ShowNativeAd starts a new round instead of showing the popup
    /// mid-download.
    /// </summary>
    private bool _load5playImage;

    #endregion

    //Details: 0:FB, 1:GG, 2:5play
    int idx_ads = 0;
    /// <summary>
    /// Set by the Facebook load callback and cleared when that ad is shown; both Show methods check
    /// it.
    /// </summary>
    private bool isLoaded = false;
    /// <summary>
    /// Index into General.listApp for the popup prepared this round; the click and impression
    /// reports read it.
    /// </summary>
    int indexGM = 0;

    void Start ()
	{
		if(native_5play != null){
			// The close button is wired once here; GetPopupAd later replaces only the listeners on
			// native_5play's own Button, so this listener stays.
			native_5play.transform.Find("Button").GetComponent<Button>().onClick.AddListener((delegate {
			   ClosePopup5play();
			}));
		}
        CreateIndexAds();
    }

    public void CreateIndexAds()
	{
		// Only 0 and 1 start a network request here, while 2 relies on the popup prepared below.
		idx_ads = General.RandomWeighted();
        if (idx_ads == 0){
            RequestInterstitialFB ();
        }
        else if (idx_ads == 1)
        {
            RequestInterstitialGG();
        }
		// The popup image is fetched every round, whatever index was drawn, so it is ready when
		// the networks fall back to index 2.
		if(native_5play != null){
			GetPopupAd();
		}

    }

    private void OnDestroy()
    {
        if (interstitial != null)
        {
            interstitial.Destroy();
        }
        Debug.Log("NativeAdTest was destroyed!");
    }

    #region SHOW ADS

    public void ShowNativeAd()
    {
        // When the chosen source has nothing ready, the branch starts a new round instead of
        // showing anything.
        switch (idx_ads)
        {
            case 2:
                if (_load5playImage)
                {
                    Show5play(true);
                }else{
					CreateIndexAds();
				}
                break;
            case 1:
                ShowInterstitialGG();
                break;
            case 0:
                ShowInterstitialFB();
                break;
        }

    }

    /// <summary>
    /// True when the preference is missing or holds "0".
    /// </summary>
    bool isShowNative()
    {
        return PlayerPrefs.GetString("line98_show_native", "0") == "0";
    }

    #endregion

    #region FACEBOOK NATIVE ADS

    /// <summary>
    /// Prefers a loaded Facebook ad, then a loaded Google ad, and otherwise starts a new round;
    /// isLoaded is cleared on show so the same ad is not shown twice.
    /// </summary>
    private void ShowInterstitialFB(){
        if (isLoaded)
        {
            interstitialAd.Show();
            isLoaded = false;
        }
        else if (interstitial != null && interstitial.IsLoaded())
        {
            interstitial.Show();
        }
        else
        {
            CreateIndexAds();
        }
    }

    /// <summary>
    /// isFirst marks the first provider tried this round. Trace: Facebook fails with isFirst true,
    /// so Google is requested with isFirst false; if Google then fails, its handler requests
    /// Facebook with isFirst false, and that failure sets idx_ads to 2 so the popup is used.
    /// </summary>
    private void RequestInterstitialFB(bool isFirst = true)
    {
        // A loaded ad that has not been shown yet is kept rather than replaced.
        if(isLoaded == true){
            return;
        }

        if(!string.IsNullOrEmpty(General.FB_popup)){
            interstitialAd = new AudienceNetwork.InterstitialAd(General.FB_popup);
            interstitialAd.Register(gameObject);

            // Set delegates to get notified on changes or when the user interacts with the ad.
            interstitialAd.InterstitialAdDidLoad = delegate () {  
                Debug.Log("Interstitial ad loaded.");  
                isLoaded = true;
            };  
            interstitialAd.InterstitialAdDidFailWithError = delegate (string error) {  
                Debug.Log("Interstitial ad failed to load with error: " + error);  
                // The callback captures isFirst, so a retry request ends on idx_ads 2 instead of
                // falling back again.
                if (isFirst){
                    idx_ads = 1;
                    RequestInterstitialGG(false);
                }else{
                    idx_ads = 2;
                }
            };  
            interstitialAd.InterstitialAdWillLogImpression = delegate () {  
                Debug.Log("Interstitial ad logged impression.");  
            };  
            interstitialAd.InterstitialAdDidClick = delegate () {  
                Debug.Log("Interstitial ad clicked.");  
            };  
            interstitialAd.InterstitialAdDidClose = delegate () {  
                // Closing the ad starts the next round.
                CreateIndexAds(); 
            };  

            // Initiate the request to load the ad.  
            interstitialAd.LoadAd();
        }
        else if (isFirst)
        {
            // No placement id configured: this follows the same fallback as the load error
            // callback.
            idx_ads = 1;
            RequestInterstitialGG(false);
        }
        else
        {
            idx_ads = 2;
        }
    }

    #endregion

    #region FACEBOOK CUSTOM AD

    private void CreateNativeAd(bool isFirst = true)
    {
    }

    void CloseNativeAd()
    {
        // Clears the menu flag and removes the NativeAdHandler component before the next round.
        MapControl.MenuShow = false;
        Destroy(gameObject.GetComponent<NativeAdHandler>());
        StartCoroutine(CreateNewNativeAd());

    }

    IEnumerator CreateNewNativeAd()
    {
        // Destroy takes effect at the end of the current frame, so waiting until then lets the
        // component be gone before a new round begins.
        yield return new WaitForEndOfFrame();
        CreateIndexAds();
    }

    #endregion

    #region POPUP_5PLAY

    /// <summary>
    /// Weighted pick over General.listApp by each entry's percent. Example: percents 30 and 70 with
    /// total 100; rand 45 is not below the first running sum 30 but is below 100, so index 1 is
    /// returned. A rand that is not below any running sum, or an empty list, gives 0.
    /// </summary>
    int GetIndexGM()
    {
        int rand = UnityEngine.Random.Range(0, General.totalPercent);
        int sum = 0;
        for (int i = 0; i < General.listApp.Count; i++)
        {
            sum += General.listApp[i].percent;
            if(rand < sum){
                return i;
            }
        }
        return 0;
    }

    void GetPopupAd()
    {
        indexGM = GetIndexGM();
        // With an empty app list, index 0 fails this test and the round falls back to a Facebook
        // request.
        if(indexGM < General.listApp.Count)
        {
            if (native_5play)
            {
                // Listeners are cleared first because this runs every round; without that, one tap
                // would open several store pages and report several clicks.
                native_5play.GetComponent<Button>().onClick.RemoveAllListeners();
                native_5play.GetComponent<Button>().onClick.AddListener((delegate
                {
                    Application.OpenURL(General.listApp[indexGM].store_url);
                    FindObjectOfType<AECanvas>().AnalyticsClicksEvent(General.listApp[indexGM].install_id, "P1");
                }));
                native_5play.GetComponent<Button>().onClick.AddListener((delegate
                {
                    ClosePopup5play();
                }));
            }

            // Landscape screens load the horizontal popup image; portrait and square screens load
            // the vertical one.
            if (Screen.width > Screen.height)
            {
                WWW www = new WWW(General.listApp[indexGM].popup_horizontal);
                StartCoroutine(WaitForGetImage(www));
            }
            else
            {
                WWW www = new WWW(General.listApp[indexGM].popup_vertical);
                StartCoroutine(WaitForGetImage(www));
            }
        }
        else
        {
            idx_ads = 0;
            RequestInterstitialFB();
        }
    }

    /// <summary>
    /// Builds a POST that carries the JSON string as UTF-8 with a JSON content type, the same way
    /// as AEManager.BuildRequest.
    /// </summary>
    WWW BuildRequest(string url, string jsonString)
    {
        var encoding = new UTF8Encoding();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        return new WWW(url, encoding.GetBytes(jsonString), postHeader);
    }

    /// <summary>
    /// Reads store_url and an orientation-specific image url from a JSON response; unlike
    /// GetPopupAd, the tap here only opens the url and reports no click. A missing image url leaves
    /// the previous image and the ready flag unchanged, and a request error does nothing.
    /// </summary>
    IEnumerator WaitForGet5playPopup(WWW request)
    {
        yield return request;
        if (request.error == null)
        {
            var json = JSON.Parse(request.text);
            string popup_url = json["store_url"];
            if (native_5play)
            {
                native_5play.GetComponent<Button>().onClick.RemoveAllListeners();
                native_5play.GetComponent<Button>().onClick.AddListener((delegate
                {
                    Application.OpenURL(popup_url);
                }));
                native_5play.GetComponent<Button>().onClick.AddListener((delegate
                {
                    ClosePopup5play();
                }));
            }
            if (Screen.width > Screen.height)
            {
                string popup_image = json["img_horizontal"];
                if (!string.IsNullOrEmpty(popup_image))
                {
                    WWW www = new WWW(popup_image);
                    StartCoroutine(WaitForGetImage(www));
                }
            }
            else
            {
                string popup_image = json["img_vertical"];
                if (!string.IsNullOrEmpty(popup_image))
                {
                    WWW www = new WWW(popup_image);
                    StartCoroutine(WaitForGetImage(www));
                }
            }
        }
    }

    IEnumerator WaitForGetImage(WWW www)
    {
        // Cleared before waiting so the popup is not shown while the image for this round is still
        // loading.
        _load5playImage = false;
        int index = indexGM;
        yield return www;
        if (www.error == null && index == indexGM)
        {
            // Any exception while building or applying the sprite is swallowed, which leaves the
            // ready flag false so case 2 starts a new round instead of showing.
            try
            {
                // The rectangle covers the whole downloaded texture, and the pivot is at its
                // centre.
                Texture2D texture = www.texture;
                if (image != null) { Destroy(image.texture); Destroy(image); }
                image = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                native_5play.GetComponent<Image>().sprite = image;
                _load5playImage = true;
            }
            catch (Exception)
            {
            }

        }
    }

    void ClosePopup5play()
    {
        // Hides the popup, then starts the next round.
        Show5play(false);
        CreateIndexAds();

    }

    void Show5play(bool active)
    {
        // When popups are switched off, the call is redirected to the Google interstitial, which
        // itself falls back to Facebook or to a new round.
        if(General.show_popup){
            MapControl.MenuShow = active;
            native_5play.SetActive(active);
            panel_fb.SetActive(active);
            if (active) FindObjectOfType<AECanvas>().AnalyticsImpressionsEvent(General.listApp[indexGM].install_id, "P1");
        }else{
            ShowInterstitialGG();
        }

    }

    #endregion

    #region GOOGLE API INTERSTITIAL

    /// <summary>
    /// Mirror of ShowInterstitialFB, with Google checked first.
    /// </summary>
    void ShowInterstitialGG(){
        if (interstitial != null && interstitial.IsLoaded())
        {
            interstitial.Show();
        }
        else if (isLoaded)
        {
            interstitialAd.Show();
            isLoaded = false;
        }
        else
        {
            CreateIndexAds();
        }
    }

    /// <summary>
    /// Same fallback rules as RequestInterstitialFB, with the roles of the two networks swapped.
    /// </summary>
    private void RequestInterstitialGG(bool isFirst = true)
    {
        // A loaded Google ad that is still waiting to be shown is kept.
        if (interstitial != null && interstitial.IsLoaded())
        {
            return;
        }
        if (!string.IsNullOrEmpty(General.GG_popup))
        {
            // The previous ad is destroyed before a new one takes the field, so its resources are
            // released.
            if (interstitial != null)
            {
                interstitial.Destroy();
            }
            // Initialize an InterstitialAd.
            interstitial = new GoogleMobileAds.Api.InterstitialAd(General.GG_popup);

            // Register for ad events.
            interstitial.OnAdLoaded += HandleInterstitialLoaded;
            interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
            interstitial.OnAdOpening += HandleInterstitialOpened;
            interstitial.OnAdClosed += HandleInterstitialClosed;
            interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;

            // Load an interstitial ad.
            AdRequest request = new AdRequest.Builder()
                .Build();
            // Loading is asynchronous; the handlers registered above report the outcome.
            interstitial.LoadAd(request);
        }
        else if (isFirst)
        {
            idx_ads = 0;
            RequestInterstitialFB(false);
        }
        else
        {
            idx_ads = 2;
        }
    }

    #region Interstitial callback handlers

    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLoaded event received.");
    }

    /// <summary>
    /// Always retries with Facebook as a second attempt, whether Google was tried first or as a
    /// fallback; a Facebook failure then ends on idx_ads 2.
    /// </summary>
    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialFailedToLoad event received with message: " + args.Message);
        idx_ads = 0;
        RequestInterstitialFB(false);
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialOpened event received");
    }

    void HandleInterstitialClosing(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialClosing event received");
        CreateIndexAds();

    }

    /// <summary>
    /// Closing the Google ad starts the next round.
    /// </summary>
    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialClosed event received");
        CreateIndexAds();

    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLeftApplication event received");
    }

    #endregion

    #endregion

}
