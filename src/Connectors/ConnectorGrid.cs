/*
 * Keeps an editing grid panel lined up with the camera and a selected object. Each frame, Update
 * either turns the whole grid toward the camera or, when not locked, sizes the panel to the
 * camera's far clip distance and rotates it to match the grid axis that is most parallel to the
 * view, recording that axis in Direction. LateUpdate then calls RefreshPosition. RefreshPosition
 * slides the panel along that axis to the selected object, applies GridSize, and copies the
 * panel's placement onto PanelCollider.
 */
using UnityEngine;

public class ConnectorGrid : MonoBehaviour
{
	public GameObject Panel;
	public Camera Cam;
	public GameObject PanelCollider;
	/// <summary>
	/// Holds the far clip distance last applied to the panel. It starts at 0, so the first unlocked
	/// Update rescales the panel.
	/// </summary>
	private float Sz;
	public enum Orientation { X, Y, Z }
	public GameObject SelectedObject;
	public bool LockPlaneToCamera;
	private Transform DefaultParent;
	public Vector3 MeshExtents = Vector3.zero;
	public Orientation Direction = Orientation.Y;
	public float GridSize = 1f;

	// Use this for initialization
	void Start() { 
		DefaultParent = transform.parent;
	}
	
	// Update is called once per frame
	void Update () {

		if (Cam == null)
		{
			Cam = Camera.main;
		}
		
		if (LockPlaneToCamera)
		{
			// The grid only turns toward the camera while it is not a child of the camera. After
			// LookAt, it yaws 90 degrees about its own up axis.
			if (transform.parent != Cam.transform)
			{
				transform.LookAt(Cam.transform, Vector3.up);
				transform.Rotate(0f, 90f, 0f);
			}
		}
		else
		{
			//-------
			// Reposition panel to match camera view distance
			//-------
			
			
			if (Cam.farClipPlane != Sz)
			{
				// X and Z scale and texture tiling both follow farClipPlane, so the texture
				// repeats grow with the panel and its cells keep their size.
				Panel.transform.localScale = new Vector3(Cam.farClipPlane, 1f, Cam.farClipPlane);
				MeshRenderer MR = Panel.GetComponent<MeshRenderer>();
				MR.material.SetTextureScale("_MainTex", new Vector3(Cam.farClipPlane, Cam.farClipPlane));
				Sz = Cam.farClipPlane;
			}
			
			//-------
			// Reposition and reorient panel and axes to face edit mode camera
			//-------
			
			float Dot1 = Vector3.Dot(transform.right, Cam.transform.forward);
			float Dot2 = Vector3.Dot(transform.up, Cam.transform.forward);
			float Dot3 = Vector3.Dot(transform.forward, Cam.transform.forward);
			
			float absDot1 = Mathf.Abs(Dot1);
			float absDot2 = Mathf.Abs(Dot2);
			float absDot3 = Mathf.Abs(Dot3);
			
			// The grid axis most parallel to the camera's view picks the panel's rotation. With an
			// identity grid and camera forward (0.8, 0, -0.6), the absolute dots are 0.8, 0 and
			// 0.6, so the X branch wins, and because Dot1 is positive the panel gets (90, 90, 0).
			// All comparisons are strict, so on a tie no branch runs and the previous rotation and
			// Direction stay.
			if (absDot3 > absDot1 && absDot3 > absDot2)
			{ 
				Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
				if (Dot3 < 0)
				{
					Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 180, 0));
				}
				Direction = Orientation.Z;
			}
			if (absDot1 > absDot2 && absDot1 > absDot3)
			{
				
				Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, 90, 0));
				if (Dot1 < 0)
				{
					Panel.transform.localRotation = Quaternion.Euler(new Vector3(90, -90, 0));
				}
				Direction = Orientation.X;
			}
			if (absDot2 > absDot1 && absDot2 > absDot3)
			{
				// flatten camera to only rotate on Y axis
				// and reset panel rotation to straight on
				
				Vector3 Flat = Vector3.Normalize(new Vector3(Cam.transform.forward.x, 0, Cam.transform.forward.z));
				// The camera's forward is flattened onto the horizontal plane, so the panel only
				// yaws. It turns to whichever of the grid's right or forward axes the camera heads
				// along most, and the sign picks the side.
				Dot1 = Vector3.Dot(transform.right, Flat);
				Dot2 = Vector3.Dot(transform.up, Flat);
				Dot3 = Vector3.Dot(transform.forward, Flat);
				
				absDot1 = Mathf.Abs(Dot1);
				absDot2 = Mathf.Abs(Dot2);
				absDot3 = Mathf.Abs(Dot3);
				
				Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				Direction = Orientation.Y;
				
				if (absDot1 > absDot3)
				{
					if (Dot1 < 0)
					{
						Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
						Direction = Orientation.Y;
					}
					else
					{
						Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
						Direction = Orientation.Y;
					}
				}
				else
				{
					if (Dot3 < 0)
					{
						Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
						Direction = Orientation.Y;
					}
					else
					{
						Panel.transform.localRotation = Quaternion.Euler(new Vector3(0, -180, 0));
						Direction = Orientation.Y;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// LateUpdate runs after every Update, so RefreshPosition uses the Direction chosen this frame.
	/// </summary>
	void LateUpdate()
	{
		RefreshPosition();
	}
	
	public void RefreshPosition() {
		//-------
		// Reposition and reorient panel and axes to appropriate positions
		//-------
		
		if (SelectedObject != null)
		{
			// Only the chosen axis takes the object's coordinate. For example, an object at (3, 5,
			// 2) with Direction Y puts the panel at (0, 5, 0).
			if (Direction == Orientation.Y)
			{
				Panel.transform.position = new Vector3(0f, SelectedObject.transform.position.y, 0f);
			}
			else if (Direction == Orientation.X)
			{
				Panel.transform.position = new Vector3(SelectedObject.transform.position.x, 0f, 0f);
			}
			else if (Direction == Orientation.Z)
			{
				Panel.transform.position = new Vector3(0f, 0f, SelectedObject.transform.position.z);
			}
		}
		else
		{
			Panel.transform.position = Vector3.zero;
		}
		transform.localScale = new Vector3(GridSize, GridSize, GridSize);
		// set collider position to match grid position
		PanelCollider.transform.position = Panel.transform.position;
		PanelCollider.transform.rotation = Panel.transform.rotation;
		PanelCollider.transform.localScale = Panel.transform.localScale;
	}
}
