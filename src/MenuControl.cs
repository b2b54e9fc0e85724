/*
 * Drives the in-game popups: an undo confirmation that charges coins, settings toggles, a
 * game-over summary, and a mode chooser with its own confirmation. `menu` holds a background panel
 * at child 0 and popups at later indices, and each opener shows the panel and its popup. Openers
 * also set the static `MapControl.MenuShow` to true, and closers reset it to false. Sound, hint,
 * mode and coin values persist through `PlayerPrefs`, and undo and hint changes are forwarded to
 * the `MapControl` on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuControl : MonoBehaviour {

	public Canvas menu;
	public Button showMenu;
	public Canvas setting;
	public GameObject XuInfo;
	private GameObject panelBG;
	/// <summary>
	/// Mode index (0 Lines, 1 Squares, 2 Blocks). It holds either the saved mode or a pending
	/// choice awaiting confirmation.
	/// </summary>
	private int _mode;

	void Start () {
		// Re-fetches the `Button` component from the assigned object.
		showMenu = showMenu.GetComponent<Button>();
		// Child 0 of `menu` is the dimming panel. Children 1 to 5 are popups hidden at start.
		panelBG = menu.transform.GetChild(0).gameObject;
		panelBG.SetActive(false);
		menu.transform.GetChild(1).gameObject.SetActive(false);
		menu.transform.GetChild(2).gameObject.SetActive(false);
		menu.transform.GetChild(3).gameObject.SetActive(false);
		menu.transform.GetChild(4).gameObject.SetActive(false);
		menu.transform.GetChild(5).gameObject.SetActive(false);

		GameObject hintBtn = setting.transform.Find("HintButton").gameObject;
		// Only a stored hint value of 1 shows the "on" sprite. An unset key reads as 0 and shows
		// "off".
		hintBtn.GetComponent<Image>().sprite = PlayerPrefs.GetInt("hint") == 1 ? Resources.Load<Sprite>("Sprites/btn_hint") : Resources.Load<Sprite>("Sprites/btn_hint_of");

		// Child 7 of `setting` holds the label that displays the mode name. Values other than 0, 1
		// and 2 leave the label untouched.
		switch (PlayerPrefs.GetInt("mode")) {
		case 0:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Lines";
			break;
		case 1:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Squares";
			break;
		case 2:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Blocks";
			break;
		}

		ShowXuInfo ();
	}

	public void ShowXuInfo()
	{
		if (AEGlobals.SHOW_WPS) {
			this.XuInfo.SetActive(true);
		} else {
			this.XuInfo.SetActive(false);
		}
	}

	public void ShowUndoPopup () {
		MapControl.MenuShow = true;

		panelBG.SetActive(true);
		GameObject confirmPopup = menu.transform.Find("ConfirmUndoPopup").gameObject;
		GameObject MessageTxt = confirmPopup.transform.Find("MessageTxt").gameObject;
		// The prompt text contains "1000". `UndoPopupOK` checks for that substring to know whether
		// the prompt is still showing.
		MessageTxt.GetComponent<Text>().text = "Trả 1000 xu để quay lại nước đi gần nhất.";
		confirmPopup.SetActive(true);
	}

	public void UndoPopupOK () {
		GameObject confirmPopup = menu.transform.Find("ConfirmUndoPopup").gameObject;
		int curXu = PlayerPrefs.GetInt("player_xu");
		// When coins are short, the first OK press swaps the prompt for an insufficient-coins
		// message. The second press finds no "1000" in the text and closes through `NoPress`. For
		// example, with 600 coins, press one changes the text and press two closes.
		if (curXu < 1000) {
			GameObject MessageTxt = confirmPopup.transform.Find("MessageTxt").gameObject;
			if (MessageTxt.GetComponent<Text>().text.Contains("1000")) {
				MessageTxt.GetComponent<Text>().text = "Bạn không đủ xu để trả. \nChọn biểu tượng ixredor để mua thêm xu.";
			} else {
				NoPress();
			}
		} else {
			MapControl.MenuShow = false;
			confirmPopup.SetActive(false);
			// The 1000 coins are deducted before the header refresh and the undo, so the header
			// shows the new balance.
			PlayerPrefs.SetInt("player_xu", curXu-1000);
			FindObjectOfType<AEManager>().SetTextHeader ();

			this.GetComponent<MapControl>().UndoPopupOK();
		}
	}

	public void SettingPress () {
		MapControl.MenuShow = true;

		panelBG.SetActive(true);
		GameObject settingPopup = menu.transform.Find("SettingPopup").gameObject;
		GameObject soundBtn = settingPopup.transform.Find("SoundButton").gameObject;
		soundBtn.GetComponent<Image>().sprite = PlayerPrefs.GetInt("sound") == 1 ? Resources.Load<Sprite>("Sprites/btn_sound") : Resources.Load<Sprite>("Sprites/btn_sound_of");
		settingPopup.SetActive(true);
	}

	public void SoundPress () {
		GameObject settingPopup = menu.transform.Find("SettingPopup").gameObject;
		// Toggles between 1 and 0 and saves immediately. Any stored value other than 1 counts as
		// off.
		if (PlayerPrefs.GetInt("sound")== 1) {
			PlayerPrefs.SetInt("sound", 0);
			settingPopup.transform.Find("SoundButton").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/btn_sound_of");
		} else {
			PlayerPrefs.SetInt("sound", 1);
			settingPopup.transform.Find("SoundButton").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/btn_sound");
		}
		PlayerPrefs.Save();
	}

	public void HintPress () {
		GameObject hintBtn = setting.transform.Find("HintButton").gameObject;
		if (PlayerPrefs.GetInt("hint") == 1) {
			PlayerPrefs.SetInt("hint", 0);
			hintBtn.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/btn_hint_of");
			// Turning hints off or on is mirrored into the `MapControl` on this GameObject.
			// Turning them on also shows a native ad.
			this.GetComponent<MapControl>().TurnOffHint();
		} else {
			PlayerPrefs.SetInt("hint", 1);
			hintBtn.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/btn_hint");
			this.GetComponent<MapControl>().TurnOnHint();
			FindObjectOfType<UnitySytalinAd>().ShowNativeAd();
		}
		PlayerPrefs.Save();
	}

	public void ShowNewGamePopup () {
		MapControl.MenuShow = true;

		panelBG.SetActive(true);
		menu.transform.GetChild(1).gameObject.SetActive(true);
	}

	public void ShowGameOverPopup (string time, int totalMove, int score) {
		MapControl.MenuShow = true;

		panelBG.SetActive(true);
		GameObject gameOverPopup = menu.transform.Find("GameOverPopup").gameObject;
		// Children 5, 7 and 9 of the game-over popup are the time, move-count and score labels.
		Text lb_time = gameOverPopup.transform.GetChild(5).gameObject.GetComponent<Text>();
		Text lb_totalMove = gameOverPopup.transform.GetChild(7).gameObject.GetComponent<Text>();
		Text lb_score = gameOverPopup.transform.GetChild(9).gameObject.GetComponent<Text>();
		lb_time.text = time;
		lb_totalMove.text = totalMove.ToString();
		lb_score.text = score.ToString();
		gameOverPopup.SetActive(true);
	}

	public void ShowChooseMode () {
		MapControl.MenuShow = true;

		panelBG.SetActive(true);
		GameObject chooseModePopup = menu.transform.Find("ChooseModePopup").gameObject;
		// All three mode tiles are first reset to their normal sprites. Then only the saved mode
		// gets its "down" sprite.
		chooseModePopup.transform.Find("Line").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_lines_bg");
		chooseModePopup.transform.Find("Square").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_squares_bg");
		chooseModePopup.transform.Find("Block").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_blocks_bg");
		chooseModePopup.SetActive(true);

		// `_mode` is refreshed from `PlayerPrefs` here, which discards any unconfirmed choice left
		// from an earlier cancel.
		_mode = PlayerPrefs.GetInt("mode");
		switch (_mode) {
		case 0:
			chooseModePopup.transform.Find("Line").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_lines_down_bg");
			break;
		case 1:
			chooseModePopup.transform.Find("Square").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_squares_down_bg");
			break;
		case 2:
			chooseModePopup.transform.Find("Block").gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/mode_blocks_down_bg");
			break;
		}
	}

	public void CloseChooseMode (int i) {
		Debug.Log(i + " - " + _mode);

		// Picking the mode already selected does nothing, and the chooser stays open. Any other
		// pick closes the chooser, stores `i` as pending in `_mode`, and opens the confirmation at
		// child 5 with the mode name filled in.
		if (i != _mode) {
			menu.transform.Find("ChooseModePopup").gameObject.SetActive(false);

			_mode = i;
			GameObject confirmChooseModePopup = menu.transform.GetChild(5).gameObject;
			string mode = string.Empty;
			switch (i) {
				case 0:
					mode = "Lines";
					break;
				case 1:
					mode = "Squares";
					break;
				case 2:
					mode = "Blocks";
					break;
			}
			confirmChooseModePopup.transform.GetChild(1).gameObject.GetComponent<Text>().text = "Đổi chế độ chơi sang kiểu " + mode + "\nBạn sẽ phải bỏ bàn chơi hiện tại!";
			confirmChooseModePopup.SetActive(true);
		}
	}

	public void CloseSetting () {
		MapControl.MenuShow = false;

		panelBG.SetActive(false);
		GameObject settingPopup = menu.transform.Find("SettingPopup").gameObject;
		settingPopup.SetActive(false);
	}

	public void CloseConfirmPopup () {
		MapControl.MenuShow = false;

		panelBG.SetActive(false);
		GameObject confirmPopup = menu.transform.Find("ConfirmPopup").gameObject;
		confirmPopup.SetActive(false);
	}

	public void CloseGameOverPopup () {
		MapControl.MenuShow = false;
		
		panelBG.SetActive(false);
		GameObject gameOverPopup = menu.transform.Find("GameOverPopup").gameObject;
		gameOverPopup.SetActive(false);
	}

	public void CloseConfirmChooseModePopup_OKClick () {
		// Persists the pending `_mode` and updates the settings label. This method does not itself
		// hide a popup or reset `MenuShow`.
		PlayerPrefs.SetInt("mode", _mode);
		PlayerPrefs.Save();
		switch (_mode) {
		case 0:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Lines";
			break;
		case 1:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Squares";
			break;
		case 2:
			setting.transform.GetChild(7).transform.GetChild(0).GetComponent<Text>().text = "Blocks";
			break;
		}
	}

	public void CloseConfirmChooseModePopup_CancelClick () {
		MapControl.MenuShow = false;

		panelBG.SetActive(false);
		GameObject confirmChooseModePopup = menu.transform.Find("ConfirmChooseModePopup").gameObject;
		confirmChooseModePopup.SetActive(false);
	}

	/// <summary>
	/// Hides the background and popups 1 to 6 in one sweep, closing whichever popup is open.
	/// </summary>
	public void NoPress () {
		MapControl.MenuShow = false;

		panelBG.SetActive(false);
		menu.transform.GetChild(1).gameObject.SetActive(false);
		menu.transform.GetChild(2).gameObject.SetActive(false);
		menu.transform.GetChild(3).gameObject.SetActive(false);
		menu.transform.GetChild(4).gameObject.SetActive(false);
		menu.transform.GetChild(5).gameObject.SetActive(false);
		menu.transform.GetChild(6).gameObject.SetActive(false);
	}

	public void Navigate(int index){
		// Loads a scene by build index.
		Application.LoadLevel(index);
	}

	public void ExitGame () {
		Application.Quit();
	}

	public void MoreGameClicked () {
	}
}
