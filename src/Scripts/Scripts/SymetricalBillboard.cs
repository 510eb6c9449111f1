using UnityEngine;

public class SymetricalBillboard : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Turns +Z toward the camera every frame. This needs a camera tagged MainCamera.
        transform.LookAt(Camera.main.transform);
    }
}
