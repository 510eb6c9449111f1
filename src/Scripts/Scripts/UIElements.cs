using UnityEngine;
using UnityEngine.UI;

public class AdjustToExpansion : MonoBehaviour
{
    public RectTransform ScrollRegion;

    public void ScrollFocus()
    {
        ScrollRegion = transform.parent.GetComponent<RectTransform>();
        Debug.Log("FocusingScroll");
        float XVal, YVal;
        XVal = YVal = 0.0f;

        XVal = GetComponent<RectTransform>().anchoredPosition.y;

        YVal = ScrollRegion.anchoredPosition.y;

        float diff = Mathf.Abs(XVal + 12.0f);

        ScrollRegion.anchoredPosition = new Vector2(ScrollRegion.anchoredPosition.x, YVal + diff);
    }
}
