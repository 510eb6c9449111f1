/*
 * Lets a SteamVR hand pick up this object. Hovering adds a yellow highlight beacon, and hover end
 * removes it. While VR edit mode is on, pressing the interaction button makes the object follow
 * the hand's position every frame until the button is released. On release in rampage mode, the
 * object's Rigidbody becomes non-kinematic so physics takes over.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Interactable))]
public class VRGrabbableAsset : MonoBehaviour
{
    private GameObject indicator;
    private InteractionBeacon beacon;
    private Hand hand;
	public bool Held = false;

    void OnHandHoverBegin(Hand hnd)
    {
        // The first hovering hand is kept until that same hand ends its hover.
        if (hand == null)
        {
            hand = hnd;
        }
        // A beacon is added on every hover begin, and the field keeps only the latest one.
        beacon = gameObject.AddComponent<InteractionBeacon>();
        beacon.Highlight = VRControls.Instance.HighlightMaterial;
        beacon.Active = true;
        beacon.SetColor(Color.yellow);
    }

    void OnHandHoverEnd(Hand hnd)
    {
        if( hand == hnd)
        {
            hand = null;
        }
        GameObject.Destroy(beacon);
	}

    // Update is called once per frame
    void Update () {
        if (hand != null && VRControls.VREditMode == true)
        {
            if (hand.GetStandardInteractionButtonDown() == true && Held == false)
            {
                Held = true;
            }
            if (Held == true)
            {
                // Only the position is copied from the hand; rotation is left unchanged.
                transform.position = hand.transform.position;
            }
            if (hand.GetStandardInteractionButtonUp() == true && Held == true)
            {
                Held = false;
                if ( VRControls.VRRampage == true)
                {
                    Rigidbody body = this.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        body.isKinematic = false;
                    }
                }
            }
        }
	}
}
