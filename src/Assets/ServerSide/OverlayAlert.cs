/*
 * Shows its game object as a pointer-overlay alert only while this component is enabled.
 */
using UnityEngine;

public class OverlayAlert : MonoBehaviour {
	
	void Start () {
	
	}

	void OnEnable() {
		PointerOverlayUI.RegisterAlert(gameObject);
	}

	void OnDisable() {
		PointerOverlayUI.UnRegister(gameObject, PointerOverlayUI.PointerDetail.PointerStyle.alert);
	}
}
