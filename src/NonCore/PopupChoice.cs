/*
 * Builds and shows a pop-up list of choices inside a Unity UI hierarchy and reports which one was
 * picked. PopupAt rebuilds the rows from Items through UpdateList by cloning a hidden template
 * row, sets the heading or image heading, then places the panel relative to another object and
 * shifts it back when it would run past the scaled screen size. Each cloned row carries an index
 * that comes back into ButtonPressed, which hides the pop-up and passes the index and code to
 * ClickHandler. When VR is enabled, opening and closing also go through VRUIPanel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupChoice : MonoBehaviour
{
    public enum AppearOnSide
	{
        left,
        right
    }

    public delegate void HandleClick(int i, string Code);

	public GameObject ListItem;
	public GameObject Panel;
	public GameObject Canvas;
	public GameObject Image;
	Button CancelButton;
	public GameObject ScrollBar;
    public HandleClick ClickHandler;
    /// <summary>
    /// Captured in Start from the local position.
    /// </summary>
    Vector3 OriginalPosition = Vector3.zero;
    public int ButtonHeight = 35;

    /// <summary>
    /// Each entry may hold several parts separated by the split character, and only the first part
    /// is shown as the row label.
    /// </summary>
    public List<string> Items = new List<string>();

    // Use this for initialization
    void Start ()
	{
		OriginalPosition = transform.localPosition;
	}

	/// <summary>
	/// Depth-first search that tests the object itself before its children in child order,
	/// returning the first match or null. Callers use the result without a null check, so the named
	/// children must exist under the searched object.
	/// </summary>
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

	/// <summary>
	/// Removes every sibling of the ListItem template except the template itself. Destroy takes
	/// effect after the current frame, so childCount stays the same during the loop and indexing by
	/// i stays valid.
	/// </summary>
	void Clear(GameObject Base)
	{
		var P = ListItem.transform.parent;

		for (int i = 0; i < P.childCount; i++)
		{
			var CO = P.GetChild(i).gameObject;

			if (CO != ListItem)
				UnityEngine.Object.Destroy(CO);
		}
	}

	/// <summary>
	/// Rebuilds the rows, so rows from an earlier call never pile up. The "StyleButton" child is
	/// the template: it is hidden and then cloned once per item.
	/// </summary>
	public void UpdateList(GameObject Base, char SplitChar = '#')
	{
		float NewHeight = 0;
		Clear(Base);

		GameObject Heading = FindAssetNamed("StyleButton", Base);
		Heading.SetActive(false);
		
		// With no items the template stays hidden and no rows exist, so the pop-up shows no
		// choices.
		if (Items.Count == 0)
		{
			Debug.LogError("Popup Cancelled - No Content!");
            return;
		}

		for (int i = 0 ; i < Items.Count ; i++)
		{

			GameObject Go = Heading;
            Go = GameObject.Instantiate(Heading);
            Go.transform.SetParent(Heading.transform.parent, false);
            RectTransform Rt = Go.GetComponent<RectTransform>();
            // Each clone starts at the template position and moves down by ButtonHeight per index,
            // so with the default 35 the fourth row (i = 3) sits 105 units below the template.
            Rt.anchoredPosition += new Vector2(0, -(ButtonHeight*i));
            Go.SetActive(true);
            var Its = Items[i].Split(SplitChar);
            Button B = Go.GetComponent<Button>();
            PopupChoiceButton Pmb = Go.GetComponent<PopupChoiceButton>();
            Pmb.ID = i;
            // The code passed back is the row index as text, such as "2", not any later part of
            // the split entry.
            Pmb.Code = i.ToString();

            GameObject Name = FindAssetNamed("Name", Go);
			Text TextName = Name.GetComponent<Text>();
			TextName.text = Its[0];
		}

        // For example, 6 items give 5 + 6 * 35 = 215.
        NewHeight = 5 + (Items.Count * this.ButtonHeight);

		float ClampHeight = NewHeight;
		if (NewHeight > 200)
		{
			ClampHeight = 200;
		}

		RectTransform RectPan = Panel.GetComponent<RectTransform>();
        Scrollbar SB = ScrollBar.GetComponent<Scrollbar>();
        // A value of 1 puts a vertical scrollbar at its top, so a list that is reopened starts at
        // the first row.
        SB.value = 1.0f;
        // Scrollbar config
        ScrollRect SR = Canvas.GetComponentInChildren<ScrollRect>();

        // Scrolling and the scrollbar are turned on only for five or more rows.
        if (Items.Count > 4)
        {
            SR.enabled = true;
            ScrollBar.SetActive(true);
        }
        else
        {
            SR.enabled = false;
            ScrollBar.SetActive(false);
        }
    }


    // When a button of any sort is hit - it causes this event to be called.
    public void ButtonPressed(int S, string Code)
    {
        // For replay browser it sends the callback of the actual bRep file name
        // in this case we need the ID to flag a cancel...
        if (Code == string.Empty)
            Code = Items[S];

		
        if (Code == "!Cancel!" && VRCameraState.VREnabled && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
        {
            VRUIPanel.Back();
        }

        // With no handler the pop-up just closes, and the VR panel is closed as well when it is
        // open.
        if (ClickHandler == null)
        { 
			gameObject.SetActive(false);
		
			if (VRCameraState.VREnabled)
			{
				if (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
					VRUIPanel.Close(gameObject);
			}
            return;
        }
		
        // Hidden before the handler runs, so a handler can open this pop-up again without it being
        // hidden afterwards.
        gameObject.SetActive(false);

        try
        {
            ClickHandler(S, Code);
        }
        catch (System.Exception ex)
        {
            // Handler exceptions are logged here and do not propagate out of ButtonPressed.
            Debug.LogError("Exception In List Handler: " + ex.Message+ " / "+ ex.StackTrace);
        }
    }
    // Let the 0,0 point be the top left of the screen.
    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, Texture2D image = null, char SplitChar = '#')
    {
        GameObject PopupMenu = gameObject;

        UpdateList(PopupMenu, SplitChar);

        PopupMenu.SetActive(true);

        // Without an image the plain "Heading" shows the title, and with an image the "Image
        // Heading" shows it and the texture is set on the image material.
        if (image == null)
        {
            var H = FindAssetNamed("Heading", PopupMenu);
            H.SetActive(true);
            Text HeadingText = H.GetComponent<Text>();
            HeadingText.text = Title;

            H = FindAssetNamed("Image Heading", PopupMenu);
            H.SetActive(false);
            this.Image.SetActive(false);
        }
        else
        {
            
            this.Image.SetActive(true);
            GameObject H = FindAssetNamed("Image Heading", PopupMenu);
            H.SetActive(true);
            Text HeadingText = H.GetComponent<Text>();
            HeadingText.text = Title;

            H = FindAssetNamed("Heading", PopupMenu);
            H.SetActive(false);

            var Img = this.Image.GetComponent<Image>();
            Img.material.SetTexture("_MainTex", image);
        }

            RectTransform RectPan = Panel.GetComponent<RectTransform>();
        // The pivot goes to the top-left corner for left and the top-right corner for right, so
        // the panel grows away from that corner.
        if (Sid == AppearOnSide.left)
            RectPan.pivot = new Vector2(0.0f, 1.0f);
        else
            RectPan.pivot = new Vector2(1.0f, 1.0f);

        // Set parent temporarily just to calculate in same space... // but keep current world position...
        var P = Panel.transform.parent; // save this
        // The offset is applied in G's local space. The panel is then put back under its saved
        // parent with worldPositionStays true, so it keeps that world position.
        Panel.transform.SetParent(G.transform, false);

        RectPan.anchoredPosition = new Vector2(-x, y);
        Panel.transform.SetParent(P, true);
        Panel.transform.localScale = Vector3.one;

        // Sz.x stays the raw screen width, but Sz.y is scaled to an 800-wide reference: a 1600 x
        // 900 screen gives Scale 0.5 and Sz (1600, 450).
        Vector2 Sz = new Vector2(Screen.width, Screen.height);
        float Scale = 800.0f / Screen.width;
        Sz.y *= Scale;

        // TL is the far corner of the panel. Any part past Sz is added to the position, for
        // example TL.y 500 against Sz.y 450 moves the panel by 50.
        Vector2 TL = -RectPan.anchoredPosition + RectPan.sizeDelta;


        Vector2 Sh = Vector2.zero;
        if (Mathf.Abs(TL.x) > Sz.x)
            Sh.x += (TL.x - Sz.x);

        if (Mathf.Abs(TL.y) > Sz.y)
            Sh.y += (TL.y - Sz.y);

        RectPan.anchoredPosition += Sh;

        UpdateList(PopupMenu, SplitChar);
        PopupMenu.SetActive(true);
		
        if (VRCameraState.VREnabled)
		{
	        if (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
		        VRUIPanel.Open(Panel);
		}
    }


	/// <summary>
	/// Computes G's screen point with no camera and turns it into a local point of the first child
	/// of the pop-up. The position then uses the negated x and double the y.
	/// </summary>
	public void PopupAtOld(float x, float y,  AppearOnSide Sid, GameObject G, string Title)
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

		RectTransform RectG = G.GetComponent<RectTransform>();

		RectTransform ParenT = G.transform.parent.gameObject.GetComponent<RectTransform>();

		Vector2 offsets;
		offsets = RectTransformUtility.WorldToScreenPoint(null, RectG.transform.position);

		Vector2 DebugPos;
		
		RectTransformUtility.ScreenPointToLocalPointInRectangle(PopupMenu.transform.GetChild(0).GetComponent<RectTransform>(), offsets, null, out DebugPos);

        RectPan.anchoredPosition = new Vector2(-DebugPos.x, DebugPos.y * 2);
    }
}
