/*
 * Drives a draggable floating button that opens an offer page in a UniWebView and credits the xu
 * earned there. The button snaps to the nearest screen edge on drop, and a tap counts only when
 * the button has not moved since the last drop. Crediting works against a server cursor: the
 * client posts its last stored idmax, receives sum and a new idmax, adds sum to the player_xu
 * preference and stores idmax under the client id. The first open only records the cursor and
 * credits nothing.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AEManager : MonoBehaviour
{
    public GameObject panel_webview;
    public Text textHeader;
    public Canvas canvas;

    /// <summary>
    /// Button size from its RectTransform, used to keep the button fully on screen when snapping.
    /// </summary>
    private Vector2 sizeDelta = Vector2.zero;
    /// <summary>
    /// Position after the last drop; AEButton compares against it to tell a tap from the end of a
    /// drag.
    /// </summary>
    private Vector2 currentPos = Vector2.zero;

    /// <summary>
    /// True while the help text replaces the web view; CloseButton uses it to choose between
    /// returning to the page and closing.
    /// </summary>
    private bool isHelp = false;

    private UniWebView _webview;

    /// <summary>
    /// Counts scene switches; its parity picks the scene to load.
    /// </summary>
    int sceneid = 0;

    void Start()
    {
        // Divides the shorter screen side by the 800-unit reference, so a 1080 by 1920 portrait
        // screen gives 1.35.
        if (UnityEngine.Screen.width > UnityEngine.Screen.height)
        {
            AEGlobals.SCREEN_RATE = Screen.height / AEGlobals.REF_RES_Y;
        }
        else
        {
            AEGlobals.SCREEN_RATE = Screen.width / AEGlobals.REF_RES_X;
        }

        sizeDelta = transform.GetComponent<RectTransform>().sizeDelta;
        // Snaps the button to an edge before the first interaction.
        OnDrop();
        // Expects one UniWebView in the scene; the spinner and back-button settings apply to every
        // page loaded later.
        _webview = FindObjectOfType<UniWebView>();
        _webview.SetShowSpinnerWhenLoading(true);
        _webview.backButtonEnable = false;
        SetTextHeader();
    }

    public void SetTextHeader()
    {
        // The balance defaults to 0 when no xu have been credited yet.
        int xu = PlayerPrefs.GetInt("player_xu", 0);
        textHeader.text = xu + " xu";
        var info = FindObjectOfType<XuInfo>();
        if (info)
        {
            info.GetComponent<Text>().text = "Bạn có: " + xu + " xu";
        }
    }

    void CheckFirstOpen()
    {
        string uid = getClientId();
        // first_open is keyed per client id, so another account or device id triggers its own
        // first request.
        if (PlayerPrefs.GetInt("first_open" + uid, 0) == 0)
        {
            GetAEInfoFirst(uid);
        }
    }

    /// <summary>
    /// A tap first ensures the cursor exists. If the button moved since the last drop, the tap is
    /// taken as the end of a drag: the position is recorded and the page is not opened.
    /// </summary>
    public void AEButton()
    {
        CheckFirstOpen();
        if (currentPos.x != transform.position.x || currentPos.y != transform.position.y)
        {
            currentPos = transform.position;
            return;
        }
        GetAEUrl();
        SetTextHeader();
    }

    void SetActiveAE(bool active)
    {
    }

    public void CheckAEButton()
    {
        string uid = getClientId();
        GetAEInfo(uid);
    }

    public void OnDrag()
    {
        transform.position = Input.mousePosition;
    }

    /// <summary>
    /// Snaps the button to the closest edge of the quadrant it is dropped in, offset by half its
    /// size so it stays inside. Example on a 1080 by 1920 screen with a 120 by 120 button: a drop
    /// at (300, 100) is nearer the bottom than the left, so it moves to (300, 60), and the bottom
    /// margin rule below lifts it to 210.
    /// </summary>
    public void OnDrop()
    {
        Vector2 pos = transform.position;

        if (pos.x < Screen.width / 2)
        {
            if (pos.y < Screen.height / 2)
            {
                if (pos.x < pos.y)
                {
                    transform.position = new Vector2(sizeDelta.x / 2, pos.y);
                }
                else
                {
                    transform.position = new Vector2(pos.x, sizeDelta.y / 2);
                }
            }
            else
            {
                if (pos.x < Screen.height - pos.y)
                {
                    transform.position = new Vector2(sizeDelta.x / 2, pos.y);
                }
                else
                {
                    transform.position = new Vector2(pos.x, Screen.height - sizeDelta.y / 2);
                }
            }
        }
        else
        {
            if (pos.y < Screen.height / 2)
            {
                if (pos.y < Screen.width - pos.x)
                {
                    transform.position = new Vector2(pos.x, sizeDelta.y / 2);
                }
                else
                {
                    transform.position = new Vector2(Screen.width - sizeDelta.x / 2, pos.y);
                }
            }
            else
            {
                if (Screen.width - pos.x < Screen.height - pos.y)
                {
                    transform.position = new Vector2(Screen.width - sizeDelta.x / 2, pos.y);
                }
                else
                {
                    transform.position = new Vector2(pos.x, Screen.height - sizeDelta.y / 2);
                }
            }
        }

        // Keeps the button clear of a 90-pixel strip at the bottom by lifting it by that margin
        // plus half its height.
        if (transform.position.y < 90 + sizeDelta.y / 2)
        {
            pos = transform.position;
            transform.position = new Vector2(pos.x, pos.y + 90 + sizeDelta.y / 2);
        }

        currentPos = transform.position;
    }

    public void GetAEUrl()
    {
        if (!string.IsNullOrEmpty(AEGlobals.AE_URL))
        {
            // Loads the page with appid and clientid query parameters, then shows its panel and
            // hides the banner while it is open.
            _webview.Load(getURL(AEGlobals.AE_URL));
            panel_webview.SetActive(true);
            FindObjectOfType<General>().CloseBanner();
        }
    }

    void GetAEInfoFirst(string uid)
    {
        if (!string.IsNullOrEmpty(AEGlobals.AE_INFO))
        {
            WWW request = BuildRequest(getURL(AEGlobals.AE_INFO), JsonString(uid));
            StartCoroutine(WaitForGetAEInfoFirst(request, uid));
        }
    }

    /// <summary>
    /// Sets the baseline for the server cursor on first open: only idmax is stored and no xu are
    /// credited.
    /// </summary>
    IEnumerator WaitForGetAEInfoFirst(WWW request, string uid)
    {
        yield return request;
        if (request.error == null)
        {
            if (!string.IsNullOrEmpty(request.text))
            {
                // first_open is set before parsing, so a response whose idmax is not an integer
                // string still marks the first open as done but stores no cursor.
                PlayerPrefs.SetInt("first_open" + uid, 1);
                var json = JSON.Parse(request.text);
                int idmax = int.Parse(json["idmax"]);
                PlayerPrefs.SetInt(uid, idmax);
            }
        }
    }

    public void GetAEInfo(string uid)
    {
        if (!string.IsNullOrEmpty(AEGlobals.AE_INFO))
        {
            WWW request = BuildRequest(getURL(AEGlobals.AE_INFO), JsonString(uid));
            StartCoroutine(WaitForGetAEInfo(request, uid));
        }
    }

    IEnumerator WaitForGetAEInfo(WWW request, string uid)
    {
        yield return request;
        if (request.error == null)
        {
            if (!string.IsNullOrEmpty(request.text))
            {
                var json = JSON.Parse(request.text);
                // sum is added to the stored balance, and idmax becomes the cursor sent next time;
                // with AE_TEST set, every successful response credits 2000 instead.
                int sum = int.Parse(json["sum"]);
                int idmax = int.Parse(json["idmax"]);
                PlayerPrefs.SetInt(uid, idmax);
                if (AEGlobals.AE_TEST)
                {
                    sum = 2000;
                }

                var message = "Bạn được cộng " + sum + " xu vào tài khoản.\nChúc bạn chơi game vui vẻ.";
                PlayerPrefs.SetInt("player_xu", sum + PlayerPrefs.GetInt("player_xu"));
                SetTextHeader();
            }
        }
        else
        {
            Debug.Log("WaitForGetAEInfo FAILUE");
        }
    }

    /// <summary>
    /// Supplying a body makes WWW send a POST; the JSON goes as UTF-8 with a JSON content type.
    /// </summary>
    WWW BuildRequest(string url, string jsonString)
    {
        var encoding = new System.Text.UTF8Encoding();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        return new WWW(url, encoding.GetBytes(jsonString), postHeader);
    }

    /// <summary>
    /// The body is {"idmax":"n"} with the number as a string, and n is 0 before any response has
    /// been stored for this client.
    /// </summary>
    string JsonString(string uid)
    {
        int idmax = PlayerPrefs.GetInt(uid, 0);
        var json = new JSONClass();
        json.Add("idmax", idmax.ToString());
        return json.ToString();
    }

    string GetFBID()
    {
        return PlayerPrefs.GetString("uid", string.Empty);
    }

    /// <summary>
    /// Prefers the stored uid and falls back to the device identifier, then prefixes the app id,
    /// giving line98_eco_ followed by the id.
    /// </summary>
    string getClientId()
    {
        string uid = GetFBID();
        if (string.IsNullOrEmpty(uid))
        {
            uid = SystemInfo.deviceUniqueIdentifier;
        }

        return AEGlobals.appID + "_eco_" + uid;
    }

    /// <summary>
    /// The url is expected to carry no query of its own, since this appends one starting with "?".
    /// </summary>
    public string getURL(string url)
    {
        return url + "?appid=" + AEGlobals.appID + "&clientid=" + getClientId();
    }

    public void SwitchScene()
    {
        // Successive calls alternate between build indices 1 and 0.
        sceneid++;
        SceneManager.LoadScene(sceneid % 2);
    }

    public void HelpButton()
    {
        // The web view keeps its loaded page, so CloseButton can show it again.
        _webview.Hide();
        textHeader.text = AEGlobals.TEXT_HELP;
        isHelp = true;
    }

    public void CloseButton()
    {
        // The first close from help returns to the page; otherwise the page is stopped and hidden
        // and the banner is restored.
        if (isHelp)
        {
            _webview.Show();
            textHeader.text = AEGlobals.TEXT_AE;
            isHelp = false;
        }
        else
        {
            _webview.Stop();
            _webview.Hide();
            FindObjectOfType<General>().ShowBanner();
            panel_webview.SetActive(false);
        }

    }
}
