/*
 * Keeps one analytics canvas alive across scene loads and exposes the event methods that the popup
 * code calls with an app install id and a position tag such as "P1".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AECanvas : MonoBehaviour
{

    private static AECanvas instance;

    /// <summary>
    /// The first instance to run Start becomes the shared instance and survives scene changes; any
    /// later copy destroys its own object.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void InitializeFirebase()
    {
    }

    #region ANALYTICS FIREBASE

    public void AnalyticsLeaderboard()
    {
    }

    public void AnalyticsPlay()
    {
    }

    public void AnalyticsStartNewGame()
    {
    }

    public void AnalyticsLoginFB()
    {
    }

    public void AnalyticsInviteFB(int count)
    {
    }

    public void AnalyticsVideoBonus()
    {
    }

    public void AnalyticsVideoX2()
    {
    }

    public void AnalyticsShowAdsFB()
    {
    }

    public void AnalyticsShowAdsGG()
    {
    }

    public void AnalyticsShowAdsEco()
    {
    }

    public void AnalyticsCustomEvent()
    {
        // ACE only waits two seconds before it finishes.
        StartCoroutine(ACE());
    }

    IEnumerator ACE()
    {
        yield return new WaitForSeconds(2);
    }

    public void AnalyticsImpressionsEvent(string app, string pos)
    {
    }

    IEnumerator AIE(string e, float t)
    {
        yield return new WaitForSeconds(t);
    }

    public void AnalyticsClicksEvent(string app, string pos)
    {
    }

    #endregion
}
