/*
 * Shows one cross-promoted app from General.listApp. SetInfo fills the title and description, logs
 * an impression, starts the icon download and wires the click. A click opens the store page unless
 * the app has been installed since the list was built, in which case the item removes itself.
 */
using StarPlusLoader;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HotItemController : MonoBehaviour {
    public Image icon;
    public Text title;
    public Text des;

    private AppData appData;
	void Start () {
		
	}
	
	void Update () {
		
	}

    public void SetInfo(int i) {
        appData = General.listApp[i];

        // An existing PlayerPrefs key named by the install id removes the item before anything is
        // shown or logged.
        if (PlayerPrefs.HasKey(appData.install_id)) {
            Destroy(this.gameObject);
        } else {
            title.text = appData.appTitle;
            des.text = appData.appDescription;

            // Requires an AECanvas in the scene; the impression is logged once per SetInfo call.
            FindObjectOfType<AECanvas>().AnalyticsImpressionsEvent(appData.install_id, "B");

            WWW wwwImage = new WWW(appData.appIcon);

            // Listeners are cleared first so that calling SetInfo again still leaves a single
            // click handler.
            this.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            this.gameObject.GetComponent<Button>().onClick.AddListener(delegate () {
                OnClickHotItem();
            });

            StartCoroutine(WaitForGetImage(wwwImage));
        }
    }

    void OnClickHotItem() {
        // Checked again at click time, since the app may have been installed after SetInfo ran.
        if (StarPlusLoader.StaticInterop.CheckInstalled(appData.install_id)) {
            Destroy(gameObject);
        } else {
            Application.OpenURL(appData.store_url);
            FindObjectOfType<AECanvas>().AnalyticsClicksEvent(appData.install_id, "B");
        }
    }

    IEnumerator WaitForGetImage(WWW www) {
        yield return www;
        if (www.error == null) {
            try {
                // A failed download or sprite creation leaves the icon the prefab already had.
                icon.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            } catch (System.Exception) {

            }

        }
    }
}
