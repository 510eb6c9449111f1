// Stand-in for SteamVR InteractionSystem 1.x Hand.cs: one tracked hand; picks up its controller, follows its pose,
// hovers Interactables (sends OnHandHoverBegin/OnHandHoverEnd to them) and reads the standard interaction button.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Hand : MonoBehaviour
    {
        public enum HandType { Left, Right, Any }

        public Hand otherHand;
        public HandType startingHandType;
        public Transform hoverSphereTransform;
        public float hoverSphereRadius = 0.05f;
        public LayerMask hoverLayerMask = -1;
        public float hoverUpdateInterval = 0.1f;
        // With no headset, this camera stands in for the hand and the mouse for its trigger.
        public Camera noSteamVRFallbackCamera;
        public bool hoverLocked { get; private set; }

        public SteamVR_Controller.Device controller;

        Interactable _hoveringInteractable;
        float nextHoverUpdate;

        public Interactable hoveringInteractable
        {
            get { return _hoveringInteractable; }
            set
            {
                if (_hoveringInteractable == value) return;
                if (_hoveringInteractable != null)
                    _hoveringInteractable.SendMessage("OnHandHoverEnd", this, SendMessageOptions.DontRequireReceiver);
                _hoveringInteractable = value;
                if (_hoveringInteractable != null)
                    _hoveringInteractable.SendMessage("OnHandHoverBegin", this, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void HoverLock(Interactable interactable) { hoverLocked = true; hoveringInteractable = interactable; }
        public void HoverUnlock(Interactable interactable) { if (hoveringInteractable == interactable) hoverLocked = false; }

        public bool GetStandardInteractionButtonDown()
        {
            if (noSteamVRFallbackCamera) return Input.GetMouseButtonDown(0);
            if (controller != null) return controller.GetHairTriggerDown();
            return false;
        }
        public bool GetStandardInteractionButtonUp()
        {
            if (noSteamVRFallbackCamera) return Input.GetMouseButtonUp(0);
            if (controller != null) return controller.GetHairTriggerUp();
            return false;
        }
        public bool GetStandardInteractionButton()
        {
            if (noSteamVRFallbackCamera) return Input.GetMouseButton(0);
            if (controller != null) return controller.GetHairTrigger();
            return false;
        }

        // Takes the controller of the given device index.
        void InitController(int index)
        {
            // Unlike SteamVR's Hand, this stub only takes the controller here and broadcasts no
            // OnHandInitialized to the hand's children.
            controller = SteamVR_Controller.Input(index);
        }

        void Update()
        {
            if (controller == null && noSteamVRFallbackCamera == null)
            {
                int left = SteamVR_Controller.GetDeviceIndex(SteamVR_Controller.DeviceRelation.Leftmost);
                int right = SteamVR_Controller.GetDeviceIndex(SteamVR_Controller.DeviceRelation.Rightmost);
                int mine = startingHandType == HandType.Right ? right : startingHandType == HandType.Left ? left
                    : (otherHand != null && otherHand.controller != null && otherHand.controller.index == (uint)right ? left : right);
                if (mine >= 0 && (left != right || startingHandType == HandType.Any))
                    InitController(mine);
            }
            if (controller != null && !controller.connected)
            {
                controller = null;
                hoveringInteractable = null;
            }
            // Follow the controller's pose (tracking space = the parent's space).
            if (controller != null && controller.hasTracking)
            {
                transform.localPosition = controller.position;
                transform.localRotation = controller.rotation;
            }
            // Unlike SteamVR's Hand, which sends HandHoverUpdate to the hovered Interactable every
            // frame, this stub sends nothing each frame; Interactables hear only OnHandHoverBegin
            // and OnHandHoverEnd from the hoveringInteractable setter.
            if (Time.time >= nextHoverUpdate)
            {
                nextHoverUpdate = Time.time + hoverUpdateInterval;
                UpdateHovering();
            }
        }

        // Nearest Interactable whose collider is within the hover sphere becomes hoveringInteractable.
        void UpdateHovering()
        {
            if (hoverLocked) return;
            if (noSteamVRFallbackCamera == null && controller == null) { hoveringInteractable = null; return; }
            Vector3 hoverPosition = hoverSphereTransform ? hoverSphereTransform.position : transform.position;
            float scaledRadius = hoverSphereRadius * Mathf.Abs(transform.lossyScale.x);
            Interactable closest = null;
            float closestDistance = float.MaxValue;
            foreach (Collider c in Physics.OverlapSphere(hoverPosition, scaledRadius, hoverLayerMask.value))
            {
                Interactable contacting = c.GetComponentInParent<Interactable>();
                if (contacting == null) continue;
                float d = Vector3.Distance(contacting.transform.position, hoverPosition);
                if (d < closestDistance) { closestDistance = d; closest = contacting; }
            }
            hoveringInteractable = closest;
        }
    }
}
