/*
 * Static helpers that call into the Android activity through Unity's Java bridge.
 */
using System;
using UnityEngine;

namespace StarPlusLoader {
public class StaticInterop {
	/// <summary>
	/// Invokes a no-argument Java method on the current activity. `using` disposes both Java
	/// wrappers afterward.
	/// </summary>
	public static void CallAndroidMethod (string methodName) {
		using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity")) {
				jo.Call (methodName);
			}
		}
	}
	
	public static bool IsAppInstalled (string store_id) {
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		Debug.Log (" ********LaunchOtherApp ");
		AndroidJavaObject launchIntent = null;
		
		try {
			// `getLaunchIntentForPackage` yields null when the package has no launch intent. A
			// thrown exception is logged and also leaves `launchIntent` null, so both cases return
			// false.
			launchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage",store_id);
		} catch (Exception ex) {
			Debug.Log("exception"+ex.Message);
		}
		if(launchIntent == null) return false;
		
		else return true;
	}

	public static bool CheckInstalled(string url)
	{
		// Delegates to `IsAppInstalled`, treating the argument as a package id.
		return IsAppInstalled(url);
	}

	public static string GetVersion()
	{
		// Always returns an empty string.
		return "";
	}
}
}
