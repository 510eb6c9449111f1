/*
 * Base class with empty virtual hooks that subclasses override to react to selection.
 */
using UnityEngine;

public class SelectedBehaviour : MonoBehaviour {

    public virtual void AssetSelected()
    {

    }

    public virtual void AssetUnselected()
    {

    }
}
