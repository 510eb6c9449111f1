using UnityEngine;

// A tool the Trix guide drone can carry (child of the drone, found by Name): fitted/removed and switched on at
// a focus object/off by TrixBehaviour's tool actions. Tools (e.g. LaserTool) override what they need.
public class TrixTool : MonoBehaviour {
    public string Name;

    public virtual void FitTool() {
    }

    public virtual void RemoveTool() {
    }

    public virtual void EnableTool(GameObject Focus) {
    }

    public virtual void DisableTool() {
    }
}
