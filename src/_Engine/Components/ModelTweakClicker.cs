using UnityEngine;

// Click handler of the model tweak forms; ExpansionHost keeps a reference (set in the inspector) but no
// code calls into it, so it has no members.
public class ModelTweakClicker : MonoBehaviour {
}
