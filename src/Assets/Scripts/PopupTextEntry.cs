/*
 * Shows a one-line text prompt near a given UI element and returns the typed text through a
 * delegate. PopupAt clears the field, sets the heading and placeholder, places the panel and keeps
 * it on screen, then focuses the input. Commit passes the text to TextHandler and hides the popup;
 * Cancel hides it without calling the handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class PopupTextEntry : MonoBehaviour
{
public enum AppearOnSide { left, right };
public delegate void HandleTextEntry(string Content);

public InputField EntryField;	// Entry Field
public GameObject Panel;		// Main Popup Panel (To Resize)
public GameObject Canvas;		// Parent (Not sure this is necessary)
public HandleTextEntry TextHandler;	// Handler for button pressed


public static GameObject FindAssetNamed(string Name, GameObject Parent)
{
	// Depth-first search that checks the object itself, then each child in order, and returns null
	// when no object in the tree has the name.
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
EntryField.text=string.Empty;	
}

public void UpdateList(GameObject Base)
{
	Clear(Base);
}

public void Commit()
{
// TextHandler must be assigned before Commit runs; the popup hides only after the handler returns.
TextHandler(EntryField.text);
gameObject.SetActive (false);
}

public void Cancel()
{
gameObject.SetActive(false);
}

public void PopupAt(float x,float y,AppearOnSide Sid,GameObject G,string Title,string Placeholder)
{
	GameObject Go=gameObject;
	// Clearing first means a reopened prompt never shows text left from the last entry.
	UpdateList(Go);
	gameObject.SetActive(true);
	GameObject Tgo=FindAssetNamed("Heading", Go);	
	Text Tx=Tgo.GetComponent<Text>();
	Tx.text=Title;
	
	Tgo=FindAssetNamed("Placeholder", Go);	
	Tx=Tgo.GetComponent<Text>();
	Tx.text=Placeholder;
	
	RectTransform Rf=G.GetComponent<RectTransform>();
	// Screen position of the anchor element G, used as the origin for the x and y offsets.
	Vector2 OldModelPos=RectTransformUtility.WorldToScreenPoint(null,Rf.transform.position);
	
	RectTransform P=Panel.GetComponent<RectTransform>();
	
	if (Sid==AppearOnSide.left) P.pivot=new Vector2(0,1);
	else P.pivot=new Vector2(1,1);
	// This is design time (0,1)

	Vector2 NewModelPos;
	Matrix4x4 M= Rf.localToWorldMatrix;
	NewModelPos=M.MultiplyPoint(new Vector2(OldModelPos.x+x,OldModelPos.y+y));
	
	Vector2 AdjustedPos;
	M= Canvas.GetComponent<RectTransform>().worldToLocalMatrix;
	AdjustedPos=M.MultiplyPoint(NewModelPos);

	if (AdjustedPos.x<0) AdjustedPos.x=0;
	if (AdjustedPos.y<0) AdjustedPos.y=0;

	// Maps the offset screen point onto an 800x600 reference; for example, on a 1600-wide screen,
	// x 800 becomes 400.
	Vector2 ScaledPos=new Vector2(OldModelPos.x+x,OldModelPos.y+y);
	ScaledPos.x*=(800f/Screen.width);
	ScaledPos.y*=(600f/Screen.height);
	P.anchoredPosition=ScaledPos;
	
	// The adjusting should be DONE at this stage.
	
	// This positions the list so that off-screen parts are brought into view.
	Vector2 ScreenSize=new Vector2(Screen.width,Screen.height);
	// Scales the screen height by the same ratio that brings the width to 800, giving the vertical
	// limit for the checks below.
	float FactorLink=(16*50f)/Screen.width;
	ScreenSize.y*=FactorLink;

	// Far corner of the panel, compared with the limits to work out how far it overflows.
	Vector2 T2= P.anchoredPosition + P.sizeDelta;
	Vector2 Adjuster=new Vector2(0,0);

	if (Mathf.Abs(T2.x)>ScreenSize.x) 
	{
		Adjuster.x+=(T2.x - ScreenSize.x);
	}
	if (Mathf.Abs(T2.y)>ScreenSize.y) 
	{
		Adjuster.y+=(T2.y - ScreenSize.y);
	}

	Vector2 AnchoredPos=P.anchoredPosition;
	// Lifts the panel until its top sits at least one panel height up. For example, y 100 with
	// height 150 adds 50, so y ends at 150.
	if (AnchoredPos.y<P.sizeDelta.y)
	{
		Adjuster.y-=(P.anchoredPosition.y-P.sizeDelta.y);
	}

	Debug.Log("Original Position: "+ P.anchoredPosition+" Limit: "+ ScreenSize + " Adjusted: "+T2+" / "+Adjuster);

	P.anchoredPosition+=Adjuster;
{
	Vector3 Fdf=RectTransformUtility.WorldToScreenPoint(null,new Vector3( x,y,0));
	// Selects and activates the field so typing goes straight into it without a click.
	EventSystem.current.SetSelectedGameObject(EntryField.gameObject, null);
	EntryField.ActivateInputField();
	}
}

}
