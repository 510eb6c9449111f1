using UnityEngine;

public class AspectRatioResize : MonoBehaviour
{
    public GameObject TargetPanel;

    private RectTransform RT;

    void Start()
    {
        RT = TargetPanel.GetComponent<RectTransform>();
    }
    // Update is called once per frame
    void Update()
    {

    }
}
