/*
 * Each frame, a left click on a HitMask collider under the mouse sends that object and this camera
 * to GUICamera.Select.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ObjectSelection : MonoBehaviour
{
    public LayerMask HitMask;
	public ObjectSelectionUI GUICamera;
    private DynamicObjectPlacement DP;
	GameObject SelectedObject;

	void Start()
	{
	}

	void Update()
	{
        RaycastHit Hit = new RaycastHit();
		Ray R = GetComponent<Camera>().ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
        // Hits beyond 100 units, or on layers outside HitMask, are ignored, so clicking there
        // selects nothing.
        if (Physics.Raycast(R, out Hit, 100, HitMask))
        {
            if (Input.GetMouseButtonDown(0) == true)
            {
                GUICamera.Select(Hit.collider.gameObject, GetComponent<Camera>());
                Debug.Log("Object Selected For Editing!");
            }
        }
	}
}
