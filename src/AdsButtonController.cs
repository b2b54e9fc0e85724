/*
 * Shows or hides the held ads button on request.
 */
using UnityEngine;

public class AdsButtonController : MonoBehaviour {
    public GameObject adsButton;

    public void SetActiveAds(bool active) {
        adsButton.SetActive(active);
    }
}
