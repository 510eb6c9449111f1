using UnityEngine;

// Remembers an object's scale from before the builder fitted it to its placeholder.
public class OriginalScaling : MonoBehaviour
{
    /// <summary>
    /// Holds a copy of the value; later scale changes to the object do not update it.
    /// </summary>
    public Vector3 OriginalScale;
}
