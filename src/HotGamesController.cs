/*
 * Shows or hides the hot games panel and, the first time it opens, fills it with one item per
 * entry of General.listApp, in list order.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HotGamesController : MonoBehaviour {
    public HotItemController prefabHotItem;
    public Transform contentHotGames;
    public GameObject panel_hg;

    /// <summary>
    /// Stays true after the first fill, so later changes to listApp add no items.
    /// </summary>
    bool isCreate;
    void Start() {
        isCreate = false;
    }

    void CreateHotGames(){
        isCreate = true;
        for (int i = 0; i < General.listApp.Count; i++) {
            HotItemController item = Instantiate(prefabHotItem, contentHotGames);
            item.SetInfo(i);

            item.GetComponent<RectTransform>().SetAsLastSibling();
        }
    }

    public void HotGamesSetActive(bool active) {
        // Sets the map's menu flag to match the panel's visibility.
        MapControl.MenuShow = active;
        panel_hg.SetActive(active);

        if (active && !isCreate) {
            CreateHotGames();
        }
    }
}
