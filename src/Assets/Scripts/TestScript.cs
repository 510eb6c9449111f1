using UnityEngine;

// Not essential to ship, remove this if prompted.
public class TestScript : MonoBehaviour
{
    public Camera mainCam;

    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray R = mainCam.ScreenPointToRay(Input.mousePosition);
            VRUIPanel.OnPanelClick(R.origin, R.direction);
        }
    }

    /// <summary>
    /// Test method, fire this off to place a new cube somewhere. Demonstrates the up/down functions of the VR UI.
    /// </summary>
    public void Test()
    {
        Debug.Log("Success");
        GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
        G.transform.position = transform.position + new Vector3(
            UnityEngine.Random.Range(-5, 5),
            UnityEngine.Random.Range(-5, 5),
            UnityEngine.Random.Range(-5, 5)
            );
        G.transform.localScale = new Vector3(
            UnityEngine.Random.Range(0f, 1f),
            UnityEngine.Random.Range(0f, 1f),
            UnityEngine.Random.Range(0f, 1f)
            );
    }
}
