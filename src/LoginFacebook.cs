/*
 * Initializes the Facebook SDK on Awake, or marks the app active if it is already initialized.
 * Login asks for public_profile and passes the user's /me response to the RankControl leaderboard.
 * When login does not end logged in, it asks the leaderboard for "-1" instead.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoginFacebook : MonoBehaviour {
    public RankControl _leaderboad;

    void Awake() {
        if (!FB.IsInitialized) {
            FB.Init(InitCallback, OnHideUnity);
        } else { 
            FB.ActivateApp();
        }
    }

    private void InitCallback() {
        if (FB.IsInitialized) {                        
            FB.ActivateApp();
        } else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Stops game time while the SDK hides the game and sets it back to 1 when the game is shown
    /// again.
    /// </summary>
    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Until initialization finishes, Login calls itself again every half second through CheckIn,
    /// with no limit on attempts.
    /// </summary>
    public void Login() {
        var perms = new List<string>() { "public_profile" };
        if (!FB.IsInitialized) {
            StartCoroutine(CheckIn());
        } else {
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
    }

    IEnumerator CheckIn() {
        yield return new WaitForSeconds(0.5f);
        Login();
    }

    private void AuthCallback(ILoginResult result) {
        // Tests FB.IsLoggedIn rather than the result, so a cancel and an error both take the else
        // branch.
        if (FB.IsLoggedIn) {           
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log(aToken.UserId);
            FB.API("/me", HttpMethod.GET, HandleResult);
        } else {
            Debug.Log("User cancelled login");
            _leaderboad.GetTop("-1");
        }
    }

    private void HandleResult(IResult result) {
        // A null result returns without saving and without calling GetTop.
        if (result == null) {
            return;
        }

        _leaderboad.SaveFacebookUser(result.RawResult);
    }
}
