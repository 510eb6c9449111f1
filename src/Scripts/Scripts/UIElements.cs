/*
 * Scrolls the parent region by the item's vertical anchored offset to bring the item into view.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdjustToExpansion : MonoBehaviour
{
    public RectTransform ScrollRegion;

    public void ScrollFocus()
    {
        ScrollRegion = transform.parent.GetComponent<RectTransform>();
        Debug.Log("FocusingScroll");
        float ItemY, YVal;
        ItemY = YVal = 0.0f;

        ItemY = GetComponent<RectTransform>().anchoredPosition.y;

        YVal = ScrollRegion.anchoredPosition.y;

        // The shift is always upward: an item at y = -112 moves the parent up by 100.
        float diff = Mathf.Abs(ItemY + 12.0f);

        ScrollRegion.anchoredPosition = new Vector2(ScrollRegion.anchoredPosition.x, YVal + diff);
    }
}
