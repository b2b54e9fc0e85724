// Stand-in for the UniWebView plugin (an in-app web view): renders nothing; keeps and prints the
// loaded address (Url) and its state (State: "shown", "hidden" or "stopped"). With
// autoShowWhenLoadComplete, Load requests the page and shows the view once it has loaded.
using System.Collections;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public bool backButtonEnable = true;
    public bool autoShowWhenLoadComplete;
    public string Url, State;

    public void SetShowSpinnerWhenLoading(bool show) { }

    public void Load(string url)
    {
        Url = url;
        Debug.Log("[webview] load " + url);
        if (autoShowWhenLoadComplete) StartCoroutine(ShowWhenLoaded(new WWW(url)));
    }

    IEnumerator ShowWhenLoaded(WWW page)
    {
        yield return page;
        if (page.error == null) Show();
    }

    public void Show() { SetState("shown"); }
    public void Hide() { SetState("hidden"); }
    public void Stop() { SetState("stopped"); }

    private void SetState(string state)
    {
        State = state;
        Debug.Log("[webview] " + state);
    }
}
