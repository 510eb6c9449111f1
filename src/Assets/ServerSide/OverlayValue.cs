/*
 * Registers its game object on the pointer overlay as a fixed "Level" value of "84%" while
 * enabled.
 */
using UnityEngine;

public class OverlayValue : MonoBehaviour {
	
	void Start () {
	
	}

	void OnEnable() {
		PointerOverlayUI.RegisterData(gameObject,"Level","84%");
	}

	void OnDisable() {
		PointerOverlayUI.UnRegister(gameObject, PointerOverlayUI.PointerDetail.PointerStyle.value);
	}
}
