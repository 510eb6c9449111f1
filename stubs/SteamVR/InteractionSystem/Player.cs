// Stand-in for SteamVR InteractionSystem 1.x Player.cs: the VR rig: tracking origin, headset transform(s), hands.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Player : MonoBehaviour
    {
        public Transform trackingOriginTransform;
        public Transform[] hmdTransforms;
        public Hand[] hands;

        static Player _instance;
        public static Player instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<Player>();
                return _instance;
            }
        }

        public int handCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < hands.Length; i++)
                    if (hands[i].gameObject.activeInHierarchy) count++;
                return count;
            }
        }

        public Hand GetHand(int i)
        {
            for (int j = 0; j < hands.Length; j++)
            {
                if (!hands[j].gameObject.activeInHierarchy) continue;
                if (i > 0) { i--; continue; }
                return hands[j];
            }
            return null;
        }

        public Hand leftHand { get { return Find(Hand.HandType.Left, SteamVR_Controller.DeviceRelation.Leftmost); } }
        public Hand rightHand { get { return Find(Hand.HandType.Right, SteamVR_Controller.DeviceRelation.Rightmost); } }

        Hand Find(Hand.HandType type, SteamVR_Controller.DeviceRelation rel)
        {
            int index = SteamVR_Controller.GetDeviceIndex(rel);
            for (int j = 0; j < hands.Length; j++)
            {
                if (!hands[j].gameObject.activeInHierarchy) continue;
                if (hands[j].controller != null ? hands[j].controller.index == (uint)index : hands[j].startingHandType == type)
                    return hands[j];
            }
            return null;
        }

        // The first active headset transform.
        public Transform hmdTransform
        {
            get
            {
                for (int i = 0; i < hmdTransforms.Length; i++)
                    if (hmdTransforms[i].gameObject.activeInHierarchy) return hmdTransforms[i];
                return null;
            }
        }

        void Awake()
        {
            _instance = this;
            if (trackingOriginTransform == null) trackingOriginTransform = transform;
            if (hmdTransforms == null) hmdTransforms = new Transform[0];
            if (hands == null) hands = new Hand[0];
        }

        // The headset (device 0) pose drives the first headset transform, in tracking space.
        void Update()
        {
            // This stub poses the headset itself from device 0, whereas in SteamVR the Player does
            // not write the headset pose; the tracking components on the headset object do.
            var hmd = SteamVR_Controller.Input(0);
            Transform t = hmdTransform;
            if (t != null && hmd.hasTracking)
            {
                t.localPosition = hmd.position;
                t.localRotation = hmd.rotation;
            }
        }
    }
}
