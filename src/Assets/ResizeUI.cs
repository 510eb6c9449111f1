using UnityEngine;

public class LockScaleRect : MonoBehaviour {

    public Vector3 LockedScale = Vector3.positiveInfinity;

    // Use this for initialization
    void Start () {
		// Infinity marks the scale as unset, so the starting scale becomes the locked one.
		if(LockedScale.Equals(Vector3.positiveInfinity))
        {
            LockedScale = GetComponent<RectTransform>().localScale;
        }
	}
	
	// Update is called once per frame
	void Update () {
        RectTransform rt = GetComponent<RectTransform>();
        rt.localScale = LockedScale;
	}
}
