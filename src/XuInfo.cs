/*
 * Marks the Text object where AEManager.SetTextHeader writes the player's xu balance.
 */
using UnityEngine;
using UnityEngine.UI;

public class XuInfo : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
