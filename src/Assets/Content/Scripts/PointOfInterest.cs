/*
 * Keeps a list of unique registered objects, and moves the main camera's parent rig to a fixed
 * view at this object. Activate saves the local poses of the camera and rig and the rig's parent.
 * It then stops the rig's OrbitalCamera, reparents the rig under this transform with zeroed
 * offsets and registers with Escapable. Escaped or Disable reverse those steps, so Disable depends
 * on state set by a prior Activate.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoFocusRegister : MonoBehaviour {
    public List<GameObject> Objects = new List<GameObject>();

    public void Register(GameObject G) {
        // The Contains check keeps duplicates out, so registering twice leaves one entry.
        if (!Objects.Contains(G)) {
            Objects.Add(G);
        }
    }
}
public class PointOfInterest : MonoBehaviour,EscapableAction {
    public bool FixedView = false;
    private OrbitalCamera.OrbitMovement OldMovement;

    private Vector3 OldPosition;
    private Quaternion OldRotation;
    private Transform LastParent;
    private Vector3 OldCamPosition;
    private Quaternion OldCamRotation;
    private Camera Controlling;

    private float OldDistance;
    public float Distance = 0f;

    public void Escaped() {
        Disable();
    }

    void Start() {
    
    }

    public void Activate() {
        enabled = true;
        Controlling = Camera.main;

        OldCamPosition = Controlling.transform.localPosition;
        OldCamRotation = Controlling.transform.localRotation;

        // The camera must have a parent carrying an OrbitalCamera; that rig is moved, while the
        // camera only has its local offset reset.
        OldPosition = Controlling.transform.parent.localPosition;
        OldRotation = Controlling.transform.parent.localRotation;

        OrbitalCamera C = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();

        C.Movement = OrbitalCamera.OrbitMovement.Fixed;
        C.enabled = false;

        LastParent = Controlling.transform.parent.parent;
        // Because reparenting happens after the poses are saved, the zeroed local values below put
        // the rig exactly at this object's position and rotation.
        Controlling.transform.parent.parent = transform;
        

        Controlling.transform.localPosition = new Vector3(0, 0, 0);
        Controlling.transform.localRotation = Quaternion.identity;

        Controlling.transform.parent.localPosition = new Vector3(0, 0, 0);
        Controlling.transform.parent.localRotation = Quaternion.identity;
        Escapable.AddEscapable(this,true);


    }

    public void Disable() {
        
        // The rig is reparented first so the saved local values apply relative to the original
        // parent again.
        Controlling.transform.parent.parent = LastParent;

        Controlling.transform.parent.localPosition = OldPosition;
        Controlling.transform.parent.localRotation = OldRotation;

        Controlling.transform.localPosition = OldCamPosition;
        Controlling.transform.localRotation = OldCamRotation;

        Escapable.RemoveEscapable(this);

        OrbitalCamera C = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();

        C.Movement = OrbitalCamera.OrbitMovement.Free;
        C.enabled = true;

    }
}
