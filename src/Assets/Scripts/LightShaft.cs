/*
 * Spins this object about its vertical axis every frame and keeps it on the target's position;
 * without a target it deletes itself if destroyThis is set.
 */
using UnityEngine;

public class LightShaft : MonoBehaviour {

    public GameObject TargetObject;
    public float RotateSpeed = 10.0f;
    public bool destroyThis = true;

    void Update () {
        this.transform.Rotate(0, RotateSpeed * Time.deltaTime, 0);

        // Unity's == treats a destroyed target as null, so destroying the target also leads to the
        // else branch.
        if (TargetObject != null) {

            this.transform.position = TargetObject.transform.position;

        } else {
            if (destroyThis) {
                Destroy(this.gameObject);
            }

        }
	
	}
}
