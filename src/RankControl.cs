/*
 * Shows a leaderboard of up to ten entries. Start checks for a saved server uid, then either posts
 * the saved high score or starts a Facebook login whose profile comes back through
 * `SaveFacebookUser`. That profile goes to a sign-in request. `WebClient` completion handlers only
 * set fields (`_uid`, `_topScores`) and flags (`_loginSuccess`, `_loadData`). Update later
 * consumes each flag once to save the uid, post the score, or build the rows. Sign-in failures
 * fall back to `GetTop("-1")`, which fetches the board without a user id.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System.Net;
using SimpleJSON;
using UnityEngine.UI;
using Assets.Scripts.Model;

public class RankControl : MonoBehaviour
{
    /// <summary>
    /// Set by the sign-in callback. Update consumes it to persist `_uid` and post the high score.
    /// </summary>
    bool _loginSuccess;
    /// <summary>
    /// Set once the top-scores response is stored in `_topScores`. Update consumes it to fill the
    /// rows.
    /// </summary>
    bool _loadData;
    string _uid;
    string _did;
    string _topScores;
    /// <summary>
    /// Starts true and is set false only by `CheckIn` when its request completes with an error.
    /// </summary>
    bool isConnection = true;

    void Start ()
    {
        _loginSuccess = false;
        _loadData = false;
        _did = SystemInfo.deviceUniqueIdentifier;
        CheckLoginFb();
        // Canvas child 1 is the rows container. It stays hidden until data arrives.
        transform.GetComponent<Canvas>().transform.GetChild(1).gameObject.SetActive(false);
        FindObjectOfType<AECanvas>().AnalyticsLeaderboard();
    }

    void Update() {
        if (_loginSuccess) {
            _loginSuccess = false;
            PlayerPrefs.SetString("uid", _uid);
            PlayerPrefs.Save();
            PostScoreToServer(_uid, PlayerPrefs.GetInt("highScore"));
        }

        if (_loadData) {
            _loadData = false;

            JSONNode data = JSON.Parse(_topScores);
            // Hides rows from index 9 down to the entry count. For example, 7 users hide rows 9, 8
            // and 7, and rows 0 to 6 are then filled.
            for (int i = 9; i >= data["users"].Count; i--)
            {
                transform.GetComponent<Canvas>().transform.GetChild(1).transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < data["users"].Count; i++ )
            {
                GameObject target = GetChildData(i);
                // Each row's child 1 is the name, child 2 is the score, and child 0 is the image
                // loaded asynchronously from the entry's `fid`.
                target.transform.GetChild(1).GetComponent<Text>().text = data["users"][i]["name"].Value;
                target.transform.GetChild(2).GetComponent<Text>().text = data["users"][i]["score"].Value;
                StartCoroutine(LoadImage(target.transform.GetChild(0).gameObject, data["users"][i]["fid"]));
            }
            transform.GetComponent<Canvas>().transform.GetChild(1).gameObject.SetActive(true);
            transform.gameObject.transform.Find("LoadingTxt").gameObject.SetActive(false);
        }

        // Escape returns to scene 0 on every frame it is held.
        if (Input.GetKey (KeyCode.Escape)) {
            NavigateToScene ();
        }
    }

    public void NavigateToScene () {
        Application.LoadLevel (0);
    }

    private void CheckInternetConnection()
    {
        StartCoroutine(CheckIn());
    }

    IEnumerator CheckIn()
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            isConnection = false;
        }
    }

    public void CheckLoginFb () {
        CheckInternetConnection();
        if(isConnection)
        {
            if (PlayerPrefs.HasKey ("uid")) {
                transform.gameObject.transform.Find("LoadingTxt").gameObject.SetActive(true);
                _uid = PlayerPrefs.GetString ("uid");
                Debug.Log(_uid);
                PostScoreToServer (_uid, PlayerPrefs.GetInt ("highScore"));
                FindObjectOfType<UnitySytalinAd>().ShowNativeAd();
            }
            else {
                print("chua login");
                FindObjectOfType<LoginFacebook>().Login();
            }
        }
        else
        {
            // Without a connection, canvas child 2 is hidden and child 3 is shown in its place.
            transform.GetComponent<Canvas>().transform.GetChild(2).gameObject.SetActive(false);
            transform.GetComponent<Canvas>().transform.GetChild(3).gameObject.SetActive(true);
        }
    }

    public void SaveFacebookUser (string profile) {
        FindObjectOfType<AECanvas>().AnalyticsLoginFB();
        Debug.Log ("SaveFacebookUser: " + profile);
        // An empty or null profile skips sign-in and loads the board anonymously with uid "-1".
        if (string.IsNullOrEmpty (profile)) {
            GetTop ("-1");
            return;
        } 
        SignInServer (JSON.Parse (profile));
    }

    private void SignInServer (JSONNode data) {
        JSONClass postData = new JSONClass ();
        postData.Add ("appid", "YOUR_APP_ID");
        postData.Add("did", _did);
        postData.Add ("fb_basic_info", data);
        postData ["os"] = "android";
        print (postData);
        WebClient client = new WebClient ();
        client.Headers [HttpRequestHeader.ContentType] = "application/json";
        client.UploadStringCompleted += new UploadStringCompletedEventHandler (client_UploadStringCompleted);
        // The request is asynchronous. Its result is handled in `client_UploadStringCompleted`,
        // which hands back to Update through `_loginSuccess`.
        client.UploadStringAsync (new System.Uri (General.BaseURL + General.getServiceSignin ()), "POST", postData.ToString ());
    }

    private void client_UploadStringCompleted (object sender, UploadStringCompletedEventArgs e) {
        if (e.Error == null) {
            print ("dev: " + e.Result);
            JSONNode data = JSON.Parse (e.Result);
            // Only the exact string "true" in `success` counts as a sign-in. Anything else, or a
            // transport error, falls back to the anonymous board.
            if (data ["success"].Value == "true") {
                _uid = data ["uid"].Value;
                _loginSuccess = true;
            } else {
                print ("Loi roi");
                GetTop ("-1");
            }
        } else {
            GetTop ("-1");
        }
    }

    private void PostScoreToServer (string uid, int _score) {
        JSONClass postData = new JSONClass ();
        postData.Add ("appid", "YOUR_APP_ID");
        postData.Add ("boardname", "Top Score");
        postData.Add ("did", _did);
        postData.Add ("order", "descending");
        postData.Add ("fid", uid);
        postData.Add ("expired", "-1");
        postData.Add ("score", _score.ToString ());
        postData ["os"] = "android";
        print (postData);
        WebClient client = new WebClient ();
        client.Headers [HttpRequestHeader.ContentType] = "application/json";
        // On success the callback fetches the board with the `_uid` field, not the `uid` argument.
        // On error nothing follows, and no rows are loaded.
        client.UploadStringCompleted += (s, e) =>{
            if (e.Error == null) {
                print ("done");
                GetTop (_uid);
            }
        };
        client.UploadStringAsync (new System.Uri (General.BaseURL + General.getServiceRecord ()), "POST", postData.ToString ());
    }

    public void GetTop (string uid) {
        JSONClass postData = new JSONClass ();
        postData.Add ("appid", "YOUR_APP_ID");
        postData.Add ("boardname", "Top Score");
        postData.Add ("did", _did);
        // `start` 0 and `end` 9 ask for ranks 0 through 9, matching the ten rows in the container.
        postData.Add ("start", "0");
        postData.Add ("end", "9");
        postData.Add ("order", "descending");
        postData.Add ("fid", uid);
        print (postData.ToString ());
        postData ["os"] = "android";
        WebClient client = new WebClient ();
        client.Headers [HttpRequestHeader.ContentType] = "application/json";
        client.UploadStringCompleted += (s, e) => {
            if (e.Error == null) {
                print(e.Result);
                _topScores = e.Result;
                _loadData = true;
            }
        };
        client.UploadStringAsync (new System.Uri (General.BaseURL + General.getServiceTopscore ()), "POST", postData.ToString ());
    }

    private GameObject GetChildData(int index)
    {
        // Row `index` under canvas child 1. The caller keeps `index` within the entries returned.
        GameObject rt = transform.GetComponent<Canvas>().transform.GetChild(1).transform.GetChild(index).gameObject;
        print("dev: "+rt.name);
        return rt;
    }

    IEnumerator LoadImage(GameObject g, string url)
    {
        url = "https://graph.facebook.com/" + url + "/picture";
        WWW www = new WWW(url);
        yield return www;

        Texture2D texture = www.texture;
        Image img = g.GetComponent<Image>();
        // Wraps the whole downloaded texture in a sprite with its pivot at the bottom-left corner.
        img.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
    }

}
