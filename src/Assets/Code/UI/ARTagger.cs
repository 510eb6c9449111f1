/*
 * Swaps a tagged object's box collider for a mesh collider shaped like its mesh, then registers
 * for escape, which restores a box collider and unregisters.
 */
using UnityEngine;

public class ARTagger : MonoBehaviour, EscapableAction
{
    GameObject ActiveObject;
    
    public void Escaped()
    {
        // Relies on TagObject having set ActiveObject first.
        MeshCollider MC = ActiveObject.GetComponent<MeshCollider>();
        Destroy(MC);
        BoxCollider BC = ActiveObject.AddComponent<BoxCollider>();
        Escapable.RemoveEscapable(this);
        return;
    }

    public void TagObject(GameObject Act)
    {
        ActiveObject = Act;
        BoxCollider BC = ActiveObject.GetComponent<BoxCollider>();
        Destroy(BC);
        MeshCollider MC = ActiveObject.AddComponent<MeshCollider>();
        // Fits the new collider to the object's own mesh, so the object needs a MeshFilter.
        MC.sharedMesh = ActiveObject.GetComponent<MeshFilter>().sharedMesh;
        Escapable.AddEscapable(this, true);
    }

	// Update is called once per frame
	void Update () {
		
	}
	
}
