/*
 * Shows a yes/no confirmation panel placed next to a given UI object and reports the answer
 * through ClickHandler. PopupAt sets the title, places the panel and keeps it within the screen
 * bounds, and Commit or Cancel then hide it and send yes or no.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupConfirm : MonoBehaviour
{

    public enum AppearOnSide
    {
        left,
        right
    }

	public enum Result
	{
		yes,
		no
	};

	public delegate void HandleConfirmResponse(Result Res);

    public GameObject Panel;
    public GameObject Canvas;
    /// <summary>
    /// Commit and Cancel call it without a null check, so it must be assigned before either runs.
    /// </summary>
    public HandleConfirmResponse ClickHandler;

    public static GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
        {
            return Parent;
        }
        else
        {
            for (int i = 0; i < Parent.transform.childCount; i++)
            {
                GameObject R = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
                if (R != null)
                {
                    return R;
                }

            }
        }

        return null;
    }

    void UpdateList(GameObject Base)
    {
	}


	public void Commit()
	{
		ClickHandler(Result.yes);
		gameObject.SetActive(false);
		
		if (VRCameraState.VREnabled)
		{
			// Commit calls the handler before hiding and before stepping back the VR panel. Cancel
			// steps back first.
			VRUIPanel.Back();
		}
	}
	
	public void Cancel()
	{
		if (VRCameraState.VREnabled)
		{
			VRUIPanel.Back();
		}
		
		ClickHandler(Result.no);
		gameObject.SetActive(false);

	}


    // Let the 0,0 point be the top left of the screen.
    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title)
    {
        GameObject PopupMenu = gameObject;

        UpdateList(PopupMenu);

        PopupMenu.SetActive(true);
        GameObject H = FindAssetNamed("Heading", PopupMenu);
        Text HeadingText = H.GetComponent<Text>();
        HeadingText.text = Title;

        RectTransform RectPan = Panel.GetComponent<RectTransform>();
        if (Sid == AppearOnSide.left)
            RectPan.pivot = new Vector2(0.0f, 1.0f);
        else
            RectPan.pivot = new Vector2(1.0f, 1.0f);


        RectTransform RectG = G.GetComponentInChildren<RectTransform>();

        Vector2 offsets = RectTransformUtility.WorldToScreenPoint(null, RectG.transform.position);
        // The panel lands at G's screen point plus the offset, scaled to an 800 x 600 reference.
        // On a 1600 x 1200 screen both axes are halved.
        Vector2 DebugPos = new Vector2(offsets.x + x, offsets.y + y);

        DebugPos.x *= 800.0f / Screen.width;
        DebugPos.y *= 600.0f / Screen.height;

        RectPan.anchoredPosition = DebugPos;


        Vector2 Sz = new Vector2(Screen.width, Screen.height);
        float Scale = 800.0f / Screen.width;
        Sz.y *= Scale;

        Vector2 TL = -RectPan.anchoredPosition + RectPan.sizeDelta;


        Vector2 Sh = Vector2.zero;
        if (Mathf.Abs(TL.x) > Sz.x)
            Sh.x += (TL.x - Sz.x);

        if (Mathf.Abs(TL.y) > Sz.y)
            Sh.y += (TL.y - Sz.y);

        // Keep inside bounds at bottom too
        Vector2 TL2 = RectPan.anchoredPosition;

        // If the panel would drop below the bottom edge, it moves up by the missing height. For
        // example, y 100 with a height of 150 moves it up by 50.
        if (TL2.y < RectPan.sizeDelta.y)
            Sh.y -= (RectPan.anchoredPosition.y - RectPan.sizeDelta.y);

        RectPan.anchoredPosition += Sh;

        if (VRCameraState.VREnabled)
		{
			if (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
				VRUIPanel.Open(Panel);
		}
    }
}
