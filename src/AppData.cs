/*
 * Builds an app description record from a SimpleJSON node by copying string fields and parsing
 * `percent` as an integer.
 */
using UnityEngine;
using SimpleJSON;

public class AppData{


	public string appDescription;
	public string appIcon;
	public string appTitle;
	public string banner;
	public int percent;
	public string popup_vertical;
	public string popup_horizontal;
	public string store_url;
	public string install_id;

	public AppData(JSONNode appData){
		appDescription = appData["appDescription"].Value;
		appIcon = appData["appIcon"].Value;
		appTitle = appData["appTitle"].Value;
		banner = appData["banner"].Value;
		// `int.Parse` throws if the `percent` text is not an integer, so a malformed node aborts
		// the whole constructor.
		percent = int.Parse(appData["percent"].Value);
		popup_vertical = appData["popup_vertical"].Value;
		popup_horizontal = appData["popup_horizontal"].Value;
		// `store_url` is assigned only when this null check passes; otherwise it stays null.
		if (appData["store_url"] != null)
			store_url = appData ["store_url"];
		// `install_id` is read from the `store_id` key, not from an `install_id` key.
		install_id = appData ["store_id"].Value;
	}

}
