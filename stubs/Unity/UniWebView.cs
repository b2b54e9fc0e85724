// Stand-in for the UniWebView plugin (an in-app web view): renders nothing; keeps and prints the
// loaded address (Url) and its state (State: "shown", "hidden" or "stopped").
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public bool backButtonEnable = true;
    public string Url, State;

    public void SetShowSpinnerWhenLoading(bool show) { }

    public void Load(string url)
    {
        Url = url;
        Debug.Log("[webview] load " + url);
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
