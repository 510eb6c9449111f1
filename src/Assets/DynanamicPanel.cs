/*
 * Lets a UI panel be dragged by the mouse and removed through the shared panel registry.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DynamicPanel : MonoBehaviour
{
    RectTransform Rect;

    Vector2 PrevMousePos;

    public GameObject CloseButton;

    public bool LockCloseButton = false;
    public bool CanBeMoved = true;
    public void RemoveThis()
    {
        DynamicPanelHandler.RemovePanel(gameObject);
    }

    void Start()
    {
        Rect = GetComponent<RectTransform>();
    }

    public void OnClickUI()
    {
        // This must run on press so the first drag step measures from where the mouse went down.
        PrevMousePos = Input.mousePosition;
    }

    public void OnDragUI()
    {
        if (CanBeMoved)
        {
            Vector2 dir = Vector2.zero;
            dir.x = Input.mousePosition.x - PrevMousePos.x;
            dir.y = Input.mousePosition.y - PrevMousePos.y;
            // Example: a mouse moving from (100,50) to (110,45) shifts the panel by (10,-5).
            Rect.anchoredPosition += dir;
            PrevMousePos = Input.mousePosition;
        }
    }
}
