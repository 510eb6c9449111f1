/*
 * Per-camera sort canvas controls that reorder or remove their sub-camera in the RoamingCameras
 * list, and attach that camera to a nearby object under "Dynamic Object Base". SortUp and SortDown
 * also broadcast the change to the collab group when it is broadcasting. SortUp, SortDown and
 * RemoveThis refresh Index first, because list positions shift as cameras move. BindToObject fills
 * a popup with the nearest object names, and SelectObject handles the picked entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SortButtons : MonoBehaviour {

	public RoamingCameras Roaming;
	public int Index;

	public GameObject DynamicBase;
	public List<string> NearbyObjects;
	public PopupListMenu PopupList;
	public int NumThreshold = 10;

	public GameObject UpButton;
	public GameObject DownButton;
	public GameObject BindButton;

	public GameObject Camera;
	public Text FollowText;
	public GameObject FollowPanel;

	public void Start () {
		NearbyObjects = new List<string> ();
	}

	public void SortUp () {
		// Index may be stale after other cameras were sorted or removed.
		UpdateIndex ();
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			CollabConnection.Instance.BroadcastToGroup ("SORTCAMERA^UP," + Index);
		}
		Roaming.SortCameraUp (Index);

	}

	public void SortDown () {
		UpdateIndex ();
		if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
			CollabConnection.Instance.BroadcastToGroup ("SORTCAMERA^DOWN," + Index);
		}
		Roaming.SortCameraDown (Index);
	}

	public void RemoveThis () {
		UpdateIndex ();
		Roaming.RemoveCamera (Index);
	}

	public void UpdateIndex () {
		// If no camera's SortCanvas carries this component, Index keeps its old value.
		foreach (RoamingCameras.SubCamera cam in Roaming.cameras) {
			SortButtons tempButtons = cam.SortCanvas.GetComponent<SortButtons> ();
			if (tempButtons == this) {
				Index = Roaming.cameras.IndexOf (cam);
				break;
			}
		}
	}

	public void Update () {
		if (DynamicBase == null) {
			DynamicBase = GameObject.Find ("Dynamic Object Base");
		}
	}

	public void UpdateNearest () {
		List<ObjDistance> objects = new List<ObjDistance> ();
		if (DynamicBase == null) {
			DynamicBase = GameObject.Find ("Dynamic Object Base");
		}
		if (DynamicBase == null) {
			return;
		}
		Transform[] children = DynamicBase.transform.GetComponentsInChildren<Transform> ();
		foreach (Transform child in children) {
			// GetComponentsInChildren includes the base's own transform, so it is skipped.
			if (child == DynamicBase.transform) {
				continue;
			} 
			ObjDistance obj = new ObjDistance ();
			Transform check = child;
			// Climbs to the ancestor directly under the base, so each top-level object is scored
			// by its closest descendant. For example, Car at 5 and its Wheel at 3 give Car a
			// distance of 3.
			while (check.parent != DynamicBase.transform) {
				check = check.parent;
			}
			ObjDistance dataObj = objects.Find (x => x.Object == check.gameObject);
			if (dataObj == null) {
				obj.Object = check.gameObject; 
				obj.Distance = Vector3.Distance (this.transform.position, child.position);
				objects.Add (obj);
			}
			else if (Vector3.Distance (this.transform.position, child.position) < dataObj.Distance) {
				dataObj.Distance = Vector3.Distance (this.transform.position, child.position);
			}
		}

		// Exchange sort, ascending by distance.
		for (int n = 0; n < objects.Count; n++) {
			for (int m = n + 1; m < objects.Count; m++) {
				if (objects [n].Distance > objects [m].Distance) {
					ObjDistance temp = objects [n];
					objects [n] = objects [m];
					objects [m] = temp;
				}
			}
		}
		if (DynamicBase != null) {
			NearbyObjects.Clear ();
			// Keeps at most NumThreshold names, so 15 objects with a threshold of 10 yield the 10
			// closest.
			for (int i = 0; i < NumThreshold && i < objects.Count; i++) {
				NearbyObjects.Add (objects [i].Object.name);
			}
		}
	
	}

	public void BindToObject () {
		UpdateNearest ();
		if (NearbyObjects.Count > 0) {
			// Items refers to the same list as NearbyObjects, so "Nothing" is appended to it too.
			// UpdateNearest clears it on the next call.
			PopupList.Items = NearbyObjects;
			PopupList.Items.Add ("Nothing");
			PopupList.PopupAt (-Screen.width/2, Screen.height/2, 
			                  PopupListMenu.AppearOnSide.right, PopupList.gameObject, "Select Object", '\n');
			PopupList.ClickHandler = SelectObject;
		} else {
			Debug.Log ("No Nearby Objects Found");
		}
	}

	public void SelectObject (int i, string code) {
		if (DynamicBase == null) {
			DynamicBase = GameObject.Find ("Dynamic Object Base");
		}
		if (code == "Cancel") {
			return;
		}
		if (DynamicBase != null) {
			Debug.Log ("Parenting subcamera to " + code);
			if (code == "Nothing") {
				// Detaching keeps the camera's world pose.
				this.Camera.transform.SetParent (null, true);
				FollowText.text = string.Empty;
				if (FollowPanel != null) {
					FollowPanel.SetActive (false);
				}
			} else {
				if (FollowPanel != null) {
					FollowPanel.SetActive (true);
				}
				FollowText.text = "Following: " + code;
				// Looks up a direct child by name, matching the top-level names that were offered.
				Transform objTransform = DynamicBase.transform.Find (code);
				this.Camera.transform.SetParent (objTransform, true);
				// Resets local scale after SetParent preserved world scale, so the camera takes on
				// the parent's scale.
				this.Camera.transform.localScale = Vector3.one;
				if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting) {
					// Matches by SortCanvas GameObject and gives -1 if no camera matches.
					int index = Roaming.cameras.FindIndex (x => x.SortCanvas == this.gameObject);
					CollabConnection.Instance.BroadcastToGroup ("ATTACHSUBCAM^" + index + "," + code);
				}
			}

		} else {
			Debug.Log ("Dynamic Base is set to null");
		}
	}

	/// <summary>
	/// Pairs a top-level object with the distance to its closest descendant.
	/// </summary>
	public class ObjDistance {
		public GameObject Object;
		public float Distance;
	}

}
