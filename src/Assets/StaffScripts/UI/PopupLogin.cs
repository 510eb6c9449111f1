/*
 * Shows a login dialog with a username field and a password field whose visible text is replaced
 * by asterisks while the real characters build up in CurrentPassword. PopupAt empties the username
 * field, activates the panel, sets the heading, password and placeholder labels found by child
 * name, and focuses the inputs. The overload taking x and y also anchors the panel near G's screen
 * position and pushes it back inside the screen. Commit passes the username and the collected
 * password to TextHandler, which must be assigned first, then resets the password state and hides
 * the dialog.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A class for the Login Popup
public class PopupLogin : MonoBehaviour 
{
	// Local definitions
	public enum AppearOnSide
	{
		left,
		right
	};


	// Dependancies
	public InputField EntryField;
    public InputField EntryField2;
    public GameObject Panel;
	public GameObject Canvas;

    //For the MaskPassword
    public string CurrentPassword = string.Empty;

    //set to false if you want to commit using a button
    public bool EnterOK = true;


    //For the masking of the password
    public void MaskPassword()
    {
        //its been typed in
        if(EntryField2.text.Length > CurrentPassword.Length)
        {
            // Assumes the field holds the old masked characters followed by newly typed ones. For
            // example, with CurrentPassword "ab" and field text "**c", newChar is "c",
            // CurrentPassword becomes "abc" and the field shows "***".
            string newChar = EntryField2.text.Remove(0, CurrentPassword.Length);
            CurrentPassword += newChar; //we add the new char

            string masker = string.Empty;
            for (int i = 0; i < EntryField2.text.Length; i++)
            {
                masker += "*";
            }
            EntryField2.text = masker;
        }


        //we deleted an item from the unmasked frase
        else if (EntryField2.text.Length < CurrentPassword.Length)
        {
            // Deletion always trims from the end of CurrentPassword, whatever position was erased
            // in the field. For example, "abcd" with field text "**" gives numDeleted 2 and leaves
            // "ab". When the lengths are equal, nothing changes.
            int numDeleted = CurrentPassword.Length - EntryField2.text.Length;
            CurrentPassword = CurrentPassword.Remove(CurrentPassword.Length - numDeleted, numDeleted);

        }
    

    }

	// Support for SW structural element
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
	{
		// Depth-first search that checks Parent itself before its children and returns the first
		// match, or null when nothing in the subtree has that name.
		if (Parent.name == Name)
			return Parent;
		
		for (int i = 0; i < Parent.transform.childCount; i++)
		{
			GameObject Object = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
			if (Object != null)
				return Object;
		}
		return null;
	}

	private void Clear(GameObject Base)
	{
		// Only the username is emptied here; the password field and CurrentPassword are reset in
		// Commit.
		EntryField.text = string.Empty;
	}
	
	public void UpdateList(GameObject Base)
	{
		Clear(Base);
	}

    //Delegate
    public delegate void HandleTextEntry(string Uname, string PW);
    public HandleTextEntry TextHandler;

	public void Commit()
	{
        // The handler receives CurrentPassword before it is cleared, so this call has to come
        // before the reset below.
        TextHandler(EntryField.text, CurrentPassword);
        CurrentPassword = string.Empty;
        EntryField2.text = string.Empty;
		gameObject.SetActive(false);	
	}
	
	public void Cancel()
	{
		gameObject.SetActive(false);
	}

    /// <summary>
    /// This overload leaves the panel wherever it already is and only refreshes its labels and
    /// focus.
    /// </summary>
    public void PopupAt(AppearOnSide Sid, GameObject G, string Title, string Placeholder, string Title2) 
    {
        GameObject Prim = gameObject;
        UpdateList(Prim);      
        Prim.SetActive(true);

        // Locate our children
        GameObject Text = FindAssetNamed("Heading", Prim);
        UnityEngine.UI.Text Title_Obj = Text.GetComponent<UnityEngine.UI.Text>();
        Title_Obj.text = Title;

        GameObject Text2 = FindAssetNamed("Password", Prim);
        UnityEngine.UI.Text Title_Obj2 = Text2.GetComponent<UnityEngine.UI.Text>();
        Title_Obj2.text = Title2;

        Text = FindAssetNamed("Placeholder", Prim);
        Title_Obj = Text.GetComponent<UnityEngine.UI.Text>();
        Title_Obj.text = Placeholder;

        //We make the first Input active
        EventSystem.current.SetSelectedGameObject(EntryField.gameObject);
        
        EntryField.ActivateInputField();
        EntryField2.ActivateInputField();
    }

    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, string Placeholder, string Title2)
    {
        
        GameObject Prim = gameObject;
        UpdateList(Prim);
        Prim.SetActive(true);

        // Locate our children
        GameObject Text = FindAssetNamed("Heading", Prim);
        UnityEngine.UI.Text Title_Obj = Text.GetComponent<UnityEngine.UI.Text>();
        Title_Obj.text = Title;

        GameObject Text2 = FindAssetNamed("Password", Prim);
        UnityEngine.UI.Text Title_Obj2 = Text2.GetComponent<UnityEngine.UI.Text>();
        Title_Obj2.text = Title2;

        Text = FindAssetNamed("Placeholder", Prim);
        Title_Obj = Text.GetComponent<UnityEngine.UI.Text>();
        Title_Obj.text = Placeholder;

        RectTransform Base = G.GetComponent<RectTransform>();
        // Passing a null camera gives the screen point for an overlay canvas.
        Vector2 Pivot = RectTransformUtility.WorldToScreenPoint(null, Base.position);

        // Set the side to anchor to
        RectTransform Trnsforrm = Panel.GetComponent<RectTransform>();
        if (Sid == AppearOnSide.left)
            Trnsforrm.pivot = new Vector2(0.0f, 1.0f);
        else
            Trnsforrm.pivot = new Vector2(1.0f, 1.0f);
        
        // Get first offset position
        RectTransform Canvas_RT = G.GetComponent<RectTransform>();
        Vector2 Position = (Vector2)Canvas_RT.localToWorldMatrix.MultiplyPoint(new Vector2(Pivot.x + x, Pivot.y + y));

        // Check and correct for overflow
        Vector2 Local = (Vector2)Canvas.GetComponent<RectTransform>().worldToLocalMatrix.MultiplyPoint(Position);
        if (Local.x < 0.0f)
            Local.x = 0.0f;

        if (Local.y < 0.0f)
            Local.y = 0.0f;

        // And move to position
        var Pos = new Vector2(Pivot.x + x, Pivot.y + y);
        // Rescales screen pixels to an 800 by 600 reference. For example, on a 1600-pixel-wide
        // screen, Pos.x 400 becomes 200.
        Pos.x = Pos.x * (800.0f / Screen.width);
        Pos.y = Pos.y * (600.0f / Screen.height);
        Trnsforrm.anchoredPosition = Pos;

        // Verify anchoredPosition and sizeDelta
        Vector2 Limits = new Vector2(Screen.width, Screen.height);
        // Both limit axes use the width ratio. On a 1600 by 900 screen, Limits becomes (1600,
        // 450).
        float tranc = 800.0f / Screen.width;
        Limits.y *= tranc;
        
        Vector2 FinalPos = Trnsforrm.anchoredPosition + Trnsforrm.sizeDelta;
        Vector2 Correct = Vector2.zero;

        // When the panel's far corner, its position plus its size, passes a limit, Correct shifts
        // it back by exactly the overshoot on that axis.
        if (Mathf.Abs(FinalPos.x) > Limits.x)
            Correct.x += FinalPos.x - Limits.x;
        if (Mathf.Abs(FinalPos.y) > Limits.y)
            Correct.y += FinalPos.y - Limits.y;

        Vector2 AnchoredPosition = Trnsforrm.anchoredPosition;
        // Keeps the panel from hanging below the bottom. For example, a y of 50 with a height of
        // 120 adds 70 to Correct.y.
        if(AnchoredPosition.y < Trnsforrm.sizeDelta.y)
        {
            Correct.y -= Trnsforrm.anchoredPosition.y - Trnsforrm.sizeDelta.y;
        }

        Debug.Log("Original Position: " + Trnsforrm.anchoredPosition + " Limit: " + Limits + " Adjusted: " + FinalPos + " / " + Correct);

        Trnsforrm.anchoredPosition += Correct;

        //We make the first Input active
        EventSystem.current.SetSelectedGameObject(EntryField.gameObject); //we need to perform this in orden to be able to focus the first one
        
        EntryField.ActivateInputField();
        EntryField2.ActivateInputField();
    }

	// Listen for Return
	void Update()
    {
		// The dialog commits on key release, and only while EnterOK is set and the popup is
		// active.
		if (EnterOK)
        {
            if (gameObject.activeSelf)
            { 
                if ((Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)))
                {
                    Commit();
                }
            }
        }
	}
}
