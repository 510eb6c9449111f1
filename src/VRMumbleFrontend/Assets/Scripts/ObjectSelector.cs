/*
 * While the sibling placement component is not positioning, casts a ray from the mouse through the
 * main camera up to 100 units against HitMask, and a left click on a hit starts positioning that
 * object.
 */
using UnityEngine;

public class ObjectSelector : MonoBehaviour {

    public LayerMask HitMask;
    private DynamicObjectPlacement DP;

	// Use this for initialization
	void Start () {
        DP = gameObject.GetComponent<DynamicObjectPlacement>();
	}
	
	// Update is called once per frame
	void Update () {
        if (!DP.IsPositioning)
        {
            RaycastHit HitInfo = new RaycastHit();
            Ray Casting = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            if (Physics.Raycast(Casting, out HitInfo, 100, HitMask))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    DP.StartPositioning(HitInfo.collider.gameObject);
                }
            }
        }
	}
}
