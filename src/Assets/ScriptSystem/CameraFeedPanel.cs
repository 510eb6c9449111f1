using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CameraFeedPanel : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
