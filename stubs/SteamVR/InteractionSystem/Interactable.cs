// Stand-in for SteamVR InteractionSystem 1.x Interactable.cs: marks an object Hands can hover; they send it
// OnHandHoverBegin(Hand) / OnHandHoverEnd(Hand).
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Interactable : MonoBehaviour
    {
        public bool highlightOnHover = true;
    }
}
