using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
 
/// <summary>
/// Scrollable button list built from Items by cloning the "StyleButton" template found under Base.
/// </summary>
public class PopupListMenu : MonoBehaviour
{
public enum AppearOnSide { left, right };
public delegate void HandleClick(int i, string Code);

public GameObject ListItem;		// Prefab for single list item
public GameObject Panel;		// Main Popup Panel (To Resize)
public GameObject Canvas;		// Parent (Not sure this is necessary)
Button CancelButton;			// Button linked to cancel popup
public HandleClick ClickHandler;	// Handler for button pressed
public GameObject ScrollBar;	// The scrollbar for popup
public ScrollRect ScrollRect;		// Scrolling information

Vector3 OriginalPosition = Vector3.zero;
public  List<string> Items = new List<string>();

void Start()
{
	OriginalPosition = transform.localPosition;
}


/// <summary>
/// Searches depth-first, returns Parent itself if it matches, and returns null when nothing does.
/// </summary>
public static GameObject FindAssetNamed(string Name, GameObject Parent)
{
	if (Parent.name == Name) return Parent;
 
	for (int i = 0; i < Parent.transform.childCount; i++)
	{
        GameObject R = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
		if (R != null) return R;
	}
	return null;
}

void Clear(GameObject Base)
{
	Transform Parent = ListItem.transform.parent;

	// Destroy is deferred to the end of the frame, so children stay in place while this loop
	// indexes them.
	for (int i = 0; i < Parent.childCount; i++)
	{
		GameObject C = Parent.GetChild(i).gameObject;

		if (C == ListItem) { continue; }

		Destroy(C);
	}
}

public void UpdateList(GameObject Base,char SplitChar='#')
{
float TotalHeight = 0f;

	Clear(Base);

	GameObject ListElement=FindAssetNamed("StyleButton", Base);
	// The template stays hidden and only the clones are shown.
	ListElement.SetActive(false);
	
	if (Items.Count==0) 
	{
		Debug.LogError("Popup Cancelled - No Content!");
		gameObject.SetActive(false);
		return;
	}
	// Items is changed in place. The added "!CANCEL!" is renamed "Cancel" below, so a second call
	// (PopupAt makes one) sees "cancel" and adds no second row.
	if (Items[Items.Count-1].ToLower().Contains("cancel")==false) Items.Add("!CANCEL!");

	for(int i=0;i<Items.Count;i++)
	{
		 GameObject Go=ListElement;
 
		 Go=UnityEngine.Object.Instantiate(ListElement);
 
		 Go.transform.SetParent(ListElement.transform.parent, false);
 
		 RectTransform Rt=Go.GetComponent<RectTransform>();
		 // Each row sits 28 units per index below the template position.
		 Rt.anchoredPosition += new Vector2(0,-(28*i));
		 
		Go.SetActive(true);

// Entries are "label#code", so "Yes#Y" shows Yes and reports Code Y.
string []Tk=Items[i].Split(SplitChar);

		Button B=Go.GetComponent<Button>();

if (Items.Count>1 && Items[i].Contains("!CANCEL!"))
		{
			B.gameObject.name = "Cancel";
			Items[i] = "Cancel";
			CancelButton = B;
		}

		PopupMenuButton Pmb=Go.GetComponent<PopupMenuButton>();

		Pmb.ID=i;
Pmb.Code=string.Empty;
if (Tk.Length>1) Pmb.Code=Tk[1];

		GameObject Texty=FindAssetNamed("Name", Go);
		Text Txt=Texty.GetComponent<Text>();
		Txt.text=Tk[0];
	}

	// Allows 29 per row plus 5, capped at 200 for the panel. The content keeps the full height and
	// scrolls. Example: 10 rows give content 295 and panel 235.
	TotalHeight=5 + Items.Count * 29;
	
	float AdjustedHeight = TotalHeight;
	if (TotalHeight > 200) AdjustedHeight = 200;
	
	RectTransform Rf=Panel.GetComponent<RectTransform>();
	
Rf.sizeDelta=new Vector2(222,AdjustedHeight+35);

	// Content Box
	Rf=FindAssetNamed("Content",Base).GetComponent<RectTransform>();
	Rf.sizeDelta=new Vector2(Rf.sizeDelta.x,TotalHeight);
	
	// Scroll Bar
	Rf=ScrollBar.GetComponent<RectTransform>();
	Rf.sizeDelta=new Vector2(Rf.sizeDelta.x,AdjustedHeight+35);

	// Reset the scroll position
	ScrollRect.verticalNormalizedPosition = 1f;
}

public void ButtonPressed(int S,string Code)
{
// We have two triggers. The code field is either specified in
// the list, or we use the index number.
if (Code==string.Empty) Code=Items[S];

// We pass the event to the attached event handler. Whereas on normal screens
// there is the cancel button, in the VR panel, we need to detect the type of click
// and act accordingly.
if (Code=="Cancel" && VRCameraState.VREnabled  && VRUIPanel.GetPanelState()==VRUIPanel.PanelState.Open) VRUIPanel.Back();

	// With no handler the popup just closes, and an open VR panel is closed with it.
	if (ClickHandler==null) 
	{
		// VR Code! - If this close action came from clicking on cancel, then we also
		// MUST call the VR panel to close!
		gameObject.SetActive (false);
	
		if (VRCameraState.VREnabled  && VRUIPanel.GetPanelState()==VRUIPanel.PanelState.Open)
		{
		VRUIPanel.Close(gameObject); // Compensate for cancel close!
		}

		return;
	}
	// On no-VR, the event handler closes the window.
	// In the VR world, the VR panel will handle the window-closing event.
	
	gameObject.SetActive (false);

	// The popup is hidden before this call, so a handler may reopen it. Exceptions are logged, not
	// rethrown.
	try	{ ClickHandler(S,Code); }
	catch (System.Exception E)
	{
		Debug.LogError("Exception In List Handler: "+E.Message+" / "+E.StackTrace);
	}
}

public void PopupAt(float x,float y,AppearOnSide Sid,GameObject G,string Title,char SplitChar='#')
{
	GameObject Go=gameObject;
	gameObject.SetActive(true);
	UpdateList(Go,SplitChar);
GameObject Tgo=FindAssetNamed("Heading", Go);	
	Text Tx=Tgo.GetComponent<Text>();
	Tx.text=Title;
	
	RectTransform P=Panel.GetComponent<RectTransform>();
	
	if (Sid==AppearOnSide.left) P.pivot=new Vector2(0,1);
	else P.pivot=new Vector2(1,1);

// Parenting to G briefly makes (-x, y) relative to G. Reparenting with world position kept leaves
// the panel there.
Transform Temp=Panel.transform.parent;
	Panel.transform.SetParent(G.transform, false);
	P.anchoredPosition=new Vector2((-x),y);
	Panel.transform.SetParent(Temp,true);

Panel.transform.localScale=Vector3.one;
	
	// This positions the list so that off-screen parts are brought into view.
	Vector2 ScreenSize=new Vector2(Screen.width,Screen.height);
	// Scales the height to an 800-wide reference while x stays in pixels. Example: 1600x900 gives
	// factor 0.5 and a height limit of 450.
	float FactorLink=(16*50f)/Screen.width;
	ScreenSize.y*=FactorLink;
	
	// Far corner of the panel. Any overshoot past the limits is added back into the position.
	Vector2 T2= -P.anchoredPosition + P.sizeDelta;
	Vector2 Adjuster=new Vector2(0,0);

	if (Mathf.Abs(T2.x)>ScreenSize.x) 
	{
		Adjuster.x+=(T2.x - ScreenSize.x);
	}
	if (Mathf.Abs(T2.y)>ScreenSize.y) 
	{
		Adjuster.y+=(T2.y - ScreenSize.y);
	}
	P.anchoredPosition+=Adjuster;

	// (VR)
	Go.SetActive(true);
	// Second build after positioning. The cancel row already exists, so none is added.
	UpdateList(Go,SplitChar); // Regenerate the panel so that VR will resize it properly
	
	// VR - move the panel to VR State.
	if (VRCameraState.VREnabled  && VRUIPanel.GetPanelState()==VRUIPanel.PanelState.Open)
	{
		// No box needed for this
		VRUIPanel.Open(Panel);
	}	
}

// Original popup code - kept in case we get some crude needs
public void PopupAtOld(float x,float y,AppearOnSide Sid,GameObject G,string Title)
{
	GameObject Go=gameObject;
	gameObject.SetActive(true);
	UpdateList(Go);
GameObject Tgo=FindAssetNamed("Heading", Go);	
	Text Tx=Tgo.GetComponent<Text>();
	Tx.text=Title;
	
	RectTransform P=Panel.GetComponent<RectTransform>();
	
	if (Sid==AppearOnSide.left) P.pivot=new Vector2(0,1);
	else P.pivot=new Vector2(1,1);

	RectTransform Rf=G.GetComponent<RectTransform>();
	RectTransform Rf2=G.transform.parent.gameObject.GetComponent<RectTransform>();
	Vector2 ScreenPos=RectTransformUtility.WorldToScreenPoint(null,Rf.transform.position);
			Vector2 CanvasLoc;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(gameObject.transform.GetChild(0).GetComponent<RectTransform>(),ScreenPos,null,out CanvasLoc);

	Panel.GetComponent<RectTransform>().anchoredPosition=new Vector2(-CanvasLoc.x,CanvasLoc.y*2f);
}
}
