/*
 * Drives a VR menu that shows one panel at a time on a world-space surface and turns laser-pointer
 * hits into uGUI clicks. UISetup puts the DuplicateUI hierarchy on UILayer and has UICam draw it
 * into this object's render texture. OnPanelClick then maps a surface hit's UV to UICam pixels,
 * and SendClick raycasts those pixels through GraphRay. Menu selection comes from VRUIController;
 * each chosen item's canvas is cloned under VRUICanvas by CloneUI. UIQueue keeps a stack of opened
 * panels for Back and Close, and SteamVR keyboard events mirror typed text into TargetInputField.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using UnityEngine.EventSystems;
using Valve.VR.InteractionSystem;
using UnityEngine.Events;

public class VRUIPanel : MonoBehaviour
{

    /// <summary>
    /// Defines a VR UI menu item.
    /// </summary>
    [System.Serializable]
    public class VRUIItem
    {
        /// <summary>
        /// Matched by exact, case-sensitive comparison against the active menu item string, and
        /// joined with '|' into the option list sent to VRUIController.
        /// </summary>
        public string Name;
        /// <summary>
        /// Template panel; it is never shown directly, since CloneUI instantiates a copy of it
        /// under VRUICanvas.
        /// </summary>
        public GameObject FocusCanvas;
        /// <summary>
        /// Invoked before the focus canvas is cloned, so listeners can prepare data that the new
        /// copy will show.
        /// </summary>
        public UnityEvent OnActivated;
    }
    #region PublicVariables

    /// <summary>
    /// Singleton set in Start and UISetup; every static entry point dereferences it, so calls made
    /// before either has run fail.
    /// </summary>
    public static VRUIPanel Instance;
    public enum PanelState
    {
        Open,
        Closed
    }
    /// <summary>
    /// Changed only by the touchpad open and back presses in Update and read through GetPanelState.
    /// </summary>
    private PanelState PState = PanelState.Closed;

    
    /// <summary>
    /// Holds the object passed to UIOpened before GetBasePanel narrows it to its first
    /// RectTransform.
    /// </summary>
    private GameObject ActiveBaseGO;

    /// <summary>
    /// List of items in the menu.
    /// </summary>
    public List<VRUIItem> Items = new List<VRUIItem>();

    /// <summary>
    /// The Camera for the current Laser that is pointing at the UI element.
    /// </summary>
    public Camera UICam;

    /// <summary>
    /// The Graphics Raycaster currently used.
    /// </summary>
    public GraphicRaycaster GraphRay;
    /// <summary>
    /// Physics layers tested in OnPanelClick; the hit collider needs texture coordinates for the UV
    /// mapping to mean anything.
    /// </summary>
    public LayerMask SurfaceLayer;

    /// <summary>
    /// Reused buffer for GraphicRaycaster results; SendClick clears it before each raycast.
    /// </summary>
    public List<RaycastResult> ResultsList;

    /// <summary>
    /// Root of the UI that UISetup moves onto UILayer and renders off-screen through UICam.
    /// </summary>
    public GameObject DuplicateUI;
    GameObject newUI;

    /// <summary>
    /// MaskToLayer uses the highest set bit of this mask as the layer number, so it should hold a
    /// single layer.
    /// </summary>
    public LayerMask UILayer;

    /// <summary>
    /// Filled by UISetup with the raycasters it finds, but SendClick raycasts only through
    /// GraphRay.
    /// </summary>
    public List<GraphicRaycaster> GraphRays;

    /// <summary>
    /// List of any menus that are currently open.
    /// </summary>
    List<GameObject> UIQueue = new List<GameObject>();

    /// <summary>
    /// Dictionary of Close buttons for any open panels.
    /// </summary>
    public Dictionary<GameObject, Button> CloseControls = new Dictionary<GameObject, Button>();

    /// <summary>
    /// Source of the active menu item string, which Update polls every frame.
    /// </summary>
    public VRUI VRUIController;

    /// <summary>
    /// Last menu name seen from VRUIController; a change in it drives SetMenuItem from Update.
    /// </summary>
    string CurrentMenuItem;
    /// <summary>
    /// The live clone on display; DestroyUI removes it and popups hide it.
    /// </summary>
    public GameObject CurrentUIItem;

    /// <summary>
    /// Parent of every clone and popup; its active state is what gates scrolling versus up and down
    /// menu navigation.
    /// </summary>
    public GameObject VRUICanvas;

    // Hand to move along with when displayed UI.
    public Hand currentHand;
    /// <summary>
    /// Shown while the panel canvas is hidden and hidden while it is open, so the two swap places.
    /// </summary>
    public GameObject VRMenuSelector;
    /// <summary>
    /// Looked up again under VRUICanvas before each use, since clones replace the children it
    /// points into.
    /// </summary>
    public ScrollRect scroller;

    /// <summary>
    /// When true, Start does not clone an initial menu item.
    /// </summary>
    public bool DisableDuplication;

    /// <summary>
    /// Field that receives keyboard text and is deselected when the beam leaves it or hits
    /// something else.
    /// </summary>
    public InputField TargetInputField;

    /// <summary>
    /// This is our reference to the Easter Egg Staff control script.
    /// </summary>
    public VRControls VRC;

    /// <summary>
    /// Popup currently on display; SetPopupItem sets it and RemovePopup moves it back.
    /// </summary>
    public GameObject PopUpUI;
    /// <summary>
    /// Holding parent that a dismissed popup is returned to.
    /// </summary>
    public Transform PopUpListParent;
    /// <summary>
    /// Opens the overlay keyboard only when VRCameraState.VREnabled is true, starting from empty
    /// text. The typed characters then reach the panel through the keyboard events subscribed in
    /// Start.
    /// </summary>
    public static void ShowKeyboard(InputField Fld, OnKeyboardCompleteResponse Resp)
    {
        if (VRCameraState.VREnabled)
            SteamVR.instance.overlay.ShowKeyboard(0, 0, "Description", 256, string.Empty, true, 0);
    }

    public delegate void OnKeyboardCompleteResponse(string S);

    /// <summary>
    /// Enables going back to  a previous panel.
    /// </summary>
    public static void Back()
    {
        Debug.Log("Attempting to step back");
        if (Instance.CloseControls.ContainsKey(Instance.CurrentUIItem))
        {
            Debug.Log("BackStep found, stepping back");
        }
        // The last entry is removed unconditionally, so UIQueue must hold at least one panel or
        // RemoveAt throws.
        Instance.UIQueue.RemoveAt(Instance.UIQueue.Count - 1);
        // Any exception from destroying the current clone is swallowed so the step back still
        // reaches the re-clone below.
        try
        {
            Instance.DestroyUI();
        }
        catch
        {
            ;
        }
        // After the removal, the new top of the stack is shown again. With an empty stack, the
        // root menu item is re-activated instead, which also re-runs its OnActivated.
        if (Instance.UIQueue.Count > 0)
        {
            GameObject Mn = Instance.UIQueue[Instance.UIQueue.Count - 1];
            Instance.CloneUI(Mn);
        }
        else
        {
            Instance.SetMenuItem(Instance.CurrentMenuItem);
        }
    }

    /// <summary>
    /// Canvas world scale captured in Start, before any scaling changes happen at runtime.
    /// </summary>
    public Vector3 BeginScale;

    public bool LockScale = true;
    public Vector3 OriginalScale;
    public VROriginPoint VRScale;

    /// <summary>
    /// Defines a way for a UI panel to specifically define the button that indicates that it can stepback.
    /// </summary>
    public static void RegisterCloseControl(GameObject G, Button Btn)
    {
        // Keyed by panel object, so registering the same panel again replaces its button instead
        // of throwing on a duplicate key.
        Debug.Log("Adding Closed Control for Cancel Button");
        if (Instance.CloseControls.ContainsKey(G))
            Instance.CloseControls[G] = Btn;
        else
            Instance.CloseControls.Add(G, Btn);
    }

    /// <summary>
    /// Called when a UI element desires to get refreshed. Call using VRUIPanel.Refresh(GameObject)
    /// </summary>
    public void UIRefreshed(GameObject G)
    {
        // Only a refresh of the template behind the current clone does anything. It re-runs the
        // matching menu item, which destroys and re-clones it; refreshes of other objects are
        // ignored.
        if (OriginalItem == G)
            foreach (VRUIItem Item in Items)
            {
                if (Item.FocusCanvas == G)
                {
                    SetMenuItem(Item.Name);
                    return;
                }
            }
    }

    /// <summary>
    /// Called when a UI element desires to go modal and cut off access to previous UI Elements. Call using VRUIPanel.Open(GameObject)
    /// </summary>
    public void UIModal(GameObject G)
    {
        // Replaces the display without pushing onto UIQueue, so Back and Close do not know about
        // this panel.
        CloneUI(G);
    }
    #endregion
    #region PrivateVariables

    /// <summary>
    /// Template that the current clone came from; UIRefreshed compares against it.
    /// </summary>
    GameObject OriginalItem;

    /// <summary>
    /// Not read or written by any shown method.
    /// </summary>
    Button LocalCancelButton;

    /// <summary>
    /// Overrides the Input selector. Do not fiddle with this.
    /// </summary>
    public bool Selectable;

    /// <summary>
    /// Button last highlighted by a hover; it is deselected when the beam moves to another target
    /// or leaves the surface.
    /// </summary>
    public Button SelectedButton;

    /// <summary>
    /// World point of the last surface hit, or Vector3.zero after a miss.
    /// </summary>
    public Vector3 RCHitPoint = Vector3.zero;
    #endregion
    #region Initialization

    void Start()
    {
        // These handlers stay subscribed for the life of the component, since the shown code never
        // removes them.
        SteamVR_Events.System(EVREventType.VREvent_KeyboardCharInput).Listen(OnKeyboardCharInput);
        SteamVR_Events.System(EVREventType.VREvent_KeyboardClosed).Listen(OnKeyboardClose);
        SteamVR_Events.System(EVREventType.VREvent_KeyboardDone).Listen(OnKeyboardDone);
        // Uses lossyScale, so the value includes scaling from every parent.
        BeginScale = VRUICanvas.transform.lossyScale;
        VRScale = transform.root.GetComponent<VROriginPoint>();
        // Requires a VROriginPoint on the root object, otherwise this line throws and the rest of
        // Start is skipped.
        OriginalScale = transform.root.GetComponent<VROriginPoint>().OriginScale;
        ResultsList = new List<RaycastResult>();
        GraphRays = new List<GraphicRaycaster>();
        // Instance is assigned here, after the SteamVR subscriptions and scale reads.
        Instance = this;
        // A hand-held panel starts hidden until the touchpad open press in Update.
        if (currentHand != null)
        {
            VRUICanvas.SetActive(false);
        }

        // Set the active menu item options.
        string items = string.Empty;
        // Names are joined with '|' and no separator before the first one; for example, "Display
        // Mode" and "Settings" become "Display Mode|Settings".
        foreach (VRUIItem Item in Items)
        {
            if (items != string.Empty)
                items += "|";
            items += Item.Name;
        }
        VRUIController.SetMenuOptions(items);

        // The null check comes after SetMenuOptions has already used VRUIController.
        if (VRUIController != null && !DisableDuplication)
        {
            CurrentMenuItem = VRUIController.GetActiveMenuItem();
            SetMenuItem(CurrentMenuItem);
        }
    }
    /// <summary>
    /// Called to spawn a pop-up window such as a radio button, keyboard, film flipper, etc on the UI.
    /// </summary>
    /// <param name="popup"></param>
    public static void Popup(GameObject popup)
    {
        Instance.SetPopupItem(popup);
    }

    /// <summary>
    /// Called to spawn a pop-up window such as a radio button, keyboard, film flipper, etc on the UI.
    /// </summary>
    /// <param name="popup"></param>
    public void SetPopupItem(GameObject popup)
    {
        // The popup object itself is reparented rather than a copy, so RemovePopup must be called
        // to give it back to PopUpListParent.
        PopUpUI = popup;
        PopUpUI.transform.SetParent(VRUICanvas.transform);
        VRUIRect VUI = PopUpUI.GetComponent<VRUIRect>();
        GameObject TUI = PopUpUI;
        // A VRUIRect found by GetComponent is on the popup itself, so TUI stays the same object;
        // one is added when it is missing.
        if (VUI != null)
        {
            TUI = VUI.gameObject;
        }
        else
        {
            VUI = TUI.AddComponent<VRUIRect>();
        }
        VUI.FitMe(popup.GetComponent<RectTransform>(), PopUpUI.GetComponent<RectTransform>(), VRUICanvas.GetComponent<Canvas>());
        // Hiding the current clone keeps only the popup visible; this requires CurrentUIItem to
        // exist.
        CurrentUIItem.SetActive(false);
    }

    /// <summary>
    /// Called to clean up a popup window that is no longer needed.
    /// </summary>
    public void RemovePopup()
    {
        // Undoes SetPopupItem; it depends on PopUpUI still pointing at the popup that was shown.
        PopUpUI.transform.SetParent(PopUpListParent);
        CurrentUIItem.SetActive(true);
    }

    /// <summary>
    /// Public interface to trigger a refresh and force invoke a current menu item. Used when something serious changes and the menu needs refreshing.
    /// </summary>
    public void ForceInvokeCurrentMenuItem()
    {
        // A name with no matching item does nothing, and the current display stays as it is.
        VRUIItem item = Items.Find(x => x.Name == CurrentMenuItem);
        if (item != null)
        {
            // The old clone is destroyed before OnActivated runs, so listeners never see it while
            // they rebuild data.
            DestroyUI();
            item.OnActivated.Invoke();
            CloneUI(item.FocusCanvas);
        }
    }

    /// <summary>
    /// Handles any editing for the "Display Mode" UI Panel after something within it was changed.
    /// It forces the VR UI Panel to refresh with the most current data while preserving the scroll position.
    /// </summary>
    public static void RefreshDisplayMode()
    {
        // Looks up the item by its fixed display name.
        VRUIItem item = Instance.Items.Find(x => x.Name == "Display Mode");
        if (item != null && Instance != null && Instance.VRUICanvas != null && Instance.VRUICanvas.activeSelf)
        {
            Instance.scroller = Instance.VRUICanvas.GetComponentInChildren<ScrollRect>();
            if (Instance.scroller != null)
            {
                // Reads the current scroll position and clamps it to 0..1 before the re-clone
                // resets it. For example, 0.4 is saved, the panel is re-cloned, and LateUpdate
                // restores 0.4.
                float SetPos = 1;
                if (Instance.scroller != null)
                {
                    SetPos = Instance.scroller.verticalNormalizedPosition;
                }
                if (SetPos > 1)
                {
                    SetPos = 1;
                }
                if (SetPos < 0)
                {
                    SetPos = 0;
                }

                Debug.Log("Saving Scroll Position : " + SetPos);
                Instance.CloneUI(item.FocusCanvas);
                Debug.Log("Setting Scroll Position : " + SetPos);
                // The value is applied in LateUpdate rather than here, so it reaches a ScrollRect
                // found under VRUICanvas after this frame's Update work.
                Instance.SetScroll = true;
                Instance.SetScrollValue = SetPos;
            }
        }
    }

    /// <summary>
    /// Sets up the UI to a new item, called when the VRUIController changes.
    /// </summary>
    /// <param name="ActiveMenuItem"></param>
    public void SetMenuItem(string ActiveMenuItem)
    {
        // A null name is ignored. An unknown name only logs, and the current clone stays.
        if (ActiveMenuItem != null)
        {
            VRUIItem item = Items.Find(x => x.Name == ActiveMenuItem);
            if (item != null)
            {
                item.OnActivated.Invoke();
                CloneUI(item.FocusCanvas);
            }
            else
            {
                Debug.Log("Error: No VRUI Item entry found for: " + item);
            }
        }
    }

    // This destroys the UI.
    private void DestroyUI()
    {
        // Destroy is deferred to the end of the frame, so the old clone briefly exists alongside
        // the new one CloneUI creates.
        if (CurrentUIItem != null)
        {
            GameObject.Destroy(CurrentUIItem);
        }
    }

    /// <summary>
    /// Clones the UI and sets it in place of the current UI element.
    /// </summary>
    /// <param name="G"></param>
    private void CloneUI(GameObject G)
    {
        // Only one clone exists at a time; the previous one is destroyed before the template is
        // copied.
        DestroyUI();
        CurrentUIItem = GameObject.Instantiate(G);
        CurrentUIItem.SetActive(true);
        OriginalItem = G;

        // The copy's own Canvas, CanvasScaler and GraphicRaycaster are removed so it draws and
        // receives hits only through VRUICanvas.
        Canvas[] CList = CurrentUIItem.GetComponentsInChildren<Canvas>();
        CanvasScaler[] SList = CurrentUIItem.GetComponentsInChildren<CanvasScaler>();
        GraphicRaycaster[] GrList = CurrentUIItem.GetComponentsInChildren<GraphicRaycaster>();
        foreach (GraphicRaycaster gr in GrList) GameObject.Destroy(gr);
        foreach (CanvasScaler sl in SList) GameObject.Destroy(sl);
        foreach (Canvas c in CList) GameObject.Destroy(c);

        // Reparented under VRUICanvas, then fitted by a VRUIRect to the template's RectTransform
        // and the canvas; one is added if the copy has none.
        CurrentUIItem.transform.SetParent(VRUICanvas.transform);
        VRUIRect VUI = CurrentUIItem.GetComponentInChildren<VRUIRect>();
        if (VUI == null)
        {
            VUI = CurrentUIItem.AddComponent<VRUIRect>();
        }
        VUI.FitMe(G.GetComponent<RectTransform>(), CurrentUIItem.GetComponent<RectTransform>(), VRUICanvas.GetComponent<Canvas>());

        Button[] Btns = CurrentUIItem.GetComponentsInChildren<Button>();
        Button B = null;
        // B is looked up here but not used afterwards.
        if (CloseControls.ContainsKey(G))
        {
            B = CloseControls[G];
        }
        // The first button whose name contains "Cancel" is registered as the close control, keyed
        // by the new clone rather than the template.
        foreach (Button btn in Btns)
        {
            if (btn.name.Contains("Cancel"))
            {
                RegisterCloseControl(CurrentUIItem, btn);
                break;
            }
        }
    }

    /// <summary>
    /// Determines the first in line base panel that should be focued on.
    /// </summary>
    /// <param name="G"></param>
    /// <returns></returns>
    GameObject GetBasePanel(GameObject G)
    {
        // Depth-first search that returns G when it has a RectTransform and otherwise the first
        // descendant that does. It returns null when none exists; for example, a plain root with a
        // UI child returns that child.
        RectTransform RT = G.GetComponent<RectTransform>();
        if (RT == null)
        {
            foreach (Transform t in G.transform)
            {
                GameObject GRet = GetBasePanel(t.gameObject);
                if (GRet != null)
                    return GRet;
            }
        }
        else
        {
            return G;
        }

        return null;
    }

    /// <summary>
    /// Called when a menu item is selected or when the user goes backwards. Used to set up the current UI canvas to focus on and track it.
    /// </summary>
    /// <param name="G"></param>
    public void UIOpened(GameObject G)
    {
        ActiveBaseGO = G;
        // The narrowed panel is pushed and shown, so Back and Close work on panels rather than on
        // the objects passed in.
        G = GetBasePanel(G);

        UIQueue.Add(G);
        CloneUI(G);
    }

    /// <summary>
    /// Static entry point that pushes G as a new panel onto the stack and displays it.
    /// </summary>
    public static void Open(GameObject G)
    {
        Instance.UIOpened(G);
    }

    /// <summary>
    /// Static entry point that reloads the current menu item when G is the template being
    /// displayed.
    /// </summary>
    public static void Refresh(GameObject G)
    {
        Instance.UIRefreshed(G);
    }

    /// <summary>
    /// Removes the close control for the UI and drops it from the open panels.
    /// </summary>
    /// <param name="G"></param>
    public static void Close(GameObject G)
    {
        Instance.UIClosed(G);
    }

    /// <summary>
    /// Removes G's close control and the first matching entry in UIQueue. For example, closing C in
    /// [A,B,C] re-clones B and leaves [A,B], while closing B only removes it and the display is
    /// unchanged.
    /// </summary>
    public void UIClosed(GameObject G)
    {
        CloseControls.Remove(G);
        int Index = -1;
        for (int i = 0; i < UIQueue.Count; i++)
        {
            if (UIQueue[i] == G)
            {
                Index = i;
                break;
            }
        }
        if (Index >= 0)
        {
            // Only the top panel triggers a redisplay, and only when another panel lies below it;
            // closing the last remaining panel leaves its clone on screen.
            if (Index == UIQueue.Count - 1 && UIQueue.Count > 1)
            {
                CloneUI(UIQueue[UIQueue.Count - 2]);
            }
            UIQueue.RemoveAt(Index);
        }
    }

    /// <summary>
    /// Key method that checks a VR beam to see if it collided with a UI interface that the module is reading.
    /// </summary>
    public static void OnPanelClick(Vector3 pos, Vector3 dir, bool HighlightButton = false)
    {
        Ray R = new Ray(pos, dir);
        RaycastHit RH;
        Vector2 UVPos = Vector2.zero;
        bool HitSurface = false;
        // Uses the global Instance fields, so the static call reaches the single active panel.
        if (Physics.Raycast(R, out RH, Mathf.Infinity, Instance.SurfaceLayer))
        {
            // Maps the texture coordinate to UICam pixels; for example, UV (0.5, 0.25) on a
            // 1024x512 camera gives (512, 128).
            UVPos = RH.textureCoord;
            UVPos.x *= Instance.UICam.pixelWidth;
            UVPos.y *= Instance.UICam.pixelHeight;

            Instance.RCHitPoint = RH.point;
            
            HitSurface = true;
        }
        else
        {
            // On a miss, the input field and highlighted button are deselected. Toggling enabled
            // first resets their visual state before OnDeselect.
            Instance.RCHitPoint = Vector3.zero;
            PointerEventData pe = new PointerEventData(null);
            pe.position = UVPos;
            if (Instance.TargetInputField != null)
            {
                Instance.TargetInputField.enabled = false;
                Instance.TargetInputField.enabled = true;
                Instance.TargetInputField.OnDeselect(pe);
            }
            if (Instance.SelectedButton != null)
            {
                Instance.SelectedButton.enabled = false;
                Instance.SelectedButton.enabled = true;
                Instance.SelectedButton.OnDeselect(pe);
            }
        }

        if (HitSurface)
        {
            Instance.SendClick(UVPos, HighlightButton);
        }
    }

    /// <summary>
    /// Scrolling modifier to speed up VR scrolling.
    /// </summary>
    public float ScrollModifier = .1f;

    /// <summary>
    /// Latest full text read from the SteamVR keyboard, copied into TargetInputField on each
    /// character event.
    /// </summary>
    public string InputText = string.Empty;

    /// <summary>
    /// Raycasts the pixel position through GraphRay. The closest Button by distance wins, and the
    /// last InputField in the results is kept. Hover only highlights in red, while a non-hover
    /// presses the button or opens the keyboard.
    /// </summary>
    public void SendClick(Vector2 pos, bool Hover)
    {
        Selectable = true;
        PointerEventData m_UIClickPointerEvent = new PointerEventData(null);
        m_UIClickPointerEvent.position = pos;
        ResultsList.Clear();
        GraphRay.Raycast(m_UIClickPointerEvent, ResultsList);
        float ClosestDistance = Mathf.Infinity;
        Button ClickedBtn = null;
        InputField SelFld = null;
        foreach (RaycastResult R in ResultsList)
        {
            if (R.gameObject.GetComponent<InputField>() != null)
            {
                SelFld = R.gameObject.GetComponent<InputField>();
            }
            Button B = R.gameObject.GetComponent<Button>();
            if (B != null && R.distance < ClosestDistance)
            {
                ClickedBtn = B;
                ClosestDistance = R.distance;
            }
        }
        // Leaving the current input field for anything else deselects it first.
        if (TargetInputField != null && SelFld != TargetInputField)
        {
            TargetInputField.enabled = false;
            TargetInputField.enabled = true;
            TargetInputField.OnDeselect(m_UIClickPointerEvent);
        }
        // Take priority on Input Fields, they behave differently.
        if (SelFld != null)
        {
            TargetInputField = SelFld;
            if (!Hover)
            {
                Debug.Log("Creating Keyboard for Input Field");
                // The keyboard starts with the field's existing text; the edits come back through
                // OnKeyboardCharInput.
                SteamVR.instance.overlay.ShowKeyboard(0, 0, "Description", 256, SelFld.text, false, 0);
                Debug.Log("Text Entered: " + InputText);
            }
            else
            {
                if (SelectedButton != null && SelectedButton != ClickedBtn)
                {
                    SelectedButton.enabled = false;
                    SelectedButton.enabled = true;
                    SelectedButton.OnDeselect(m_UIClickPointerEvent);
                }
                ColorBlock cb = SelFld.colors;
                cb.highlightedColor = Color.red;
                SelFld.colors = cb;
                SelFld.OnSelect(m_UIClickPointerEvent);
            }
        }
        else if (ClickedBtn != null)
        {
            if (Hover)
            {
                if (TargetInputField != null)
                {
                    TargetInputField.enabled = false;
                    TargetInputField.enabled = true;
                    TargetInputField.OnDeselect(m_UIClickPointerEvent);
                }
                if (SelectedButton != null && SelectedButton != ClickedBtn)
                {
                    SelectedButton.enabled = false;
                    SelectedButton.enabled = true;
                    SelectedButton.OnDeselect(m_UIClickPointerEvent);
                }
                ColorBlock cb = ClickedBtn.colors;
                cb.highlightedColor = Color.red;
                ClickedBtn.colors = cb;
                ClickedBtn.OnSelect(m_UIClickPointerEvent);
                SelectedButton = ClickedBtn;
            }
            else
            {
                // A non-hover click on a button fires its onClick directly without changing
                // SelectedButton.
                ClickedBtn.OnPointerClick(m_UIClickPointerEvent);
            }
        }
    }
    #endregion
    #region Update

    /// <summary>
    /// Sets up the UI creation.
    /// </summary>

    public void UISetup()
    {
        // Builds the off-screen pipeline that OnPanelClick depends on. UICam draws only UILayer on
        // a transparent background into this object's render texture, and each canvas is switched
        // to ScreenSpaceCamera on UICam.
        ResultsList = new List<RaycastResult>();
        GraphRays = new List<GraphicRaycaster>();
        Instance = this;
        if (DuplicateUI != null)
        {
            DuplicateUI.layer = MaskToLayer(UILayer.value);
            // Passing true also moves inactive children, so panels enabled later are still
            // rendered by UICam.
            Transform[] List = DuplicateUI.GetComponentsInChildren<Transform>(true);
            foreach (Transform T in List)
            {
                Debug.Log("Changing layer from " + T.gameObject.layer + " to " + UILayer.value);
                T.gameObject.layer = MaskToLayer(UILayer.value);
                Debug.Log(T.gameObject.layer + " was the change");
            }
            Canvas[] CList = DuplicateUI.GetComponentsInChildren<Canvas>(true);
            
            foreach (Canvas C in CList)
            {
                C.worldCamera = UICam;
                UICam.clearFlags = CameraClearFlags.SolidColor;
                UICam.cullingMask = UILayer;
                UICam.backgroundColor = new Color(0, 0, 0, 0);
                C.renderMode = RenderMode.ScreenSpaceCamera;
                GraphicRaycaster GR = C.gameObject.GetComponent<GraphicRaycaster>();
                if (GR != null)
                {
                    GraphRays.Add(GR);
                }
            }

            // Requires a Renderer whose main texture is a RenderTexture; otherwise UICam gets a
            // null target.
            RenderTexture RT = GetComponent<Renderer>().material.mainTexture as RenderTexture;
            UICam.targetTexture = RT;
        }

    }

    /// <summary>
    /// Returns the index of the highest set bit; for example, mask 256 shifts 8 times and gives
    /// layer 8. A mask of 0 or 1 gives 0, and the uint cast makes bit 31 give 31.
    /// </summary>
    private static int MaskToLayer(int mask)
    {
        uint m = (uint)mask;
        int layer = 0;
        while (m > 1)
        {
            m >>= 1;
            layer++;
        }
        return layer;
    }

    /// <summary>
    /// Position LateUpdate applies when SetScroll is set, written by RefreshDisplayMode.
    /// </summary>
    public float SetScrollValue = 1f;

    // Update is called once per frame
    void Update()
    {

        // Each direction check reads the touchpad axis again; the press-down checks fire once per
        // press and the hold checks fire every frame.
        if (currentHand != null && currentHand.controller != null)
        {
            if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                // Right opens the panel and re-runs the current menu item so the content is fresh.
                if (TouchpadAxis.x > .5)
                {
                    Debug.Log("OK Pressed");
                    ForceInvokeCurrentMenuItem();
                    VRUICanvas.SetActive(true);
                    VRMenuSelector.SetActive(false);
                    PState = PanelState.Open;
                }
            }
            if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                if (TouchpadAxis.x < -.5)
                {
                    Debug.Log("BACK Pressed");
                    VRUICanvas.SetActive(false);
                    VRMenuSelector.SetActive(true);
                    PState = PanelState.Closed;
                }
            }
            if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                // Up and down step through menu items only while the panel is hidden; when it is
                // open, holding the pad scrolls instead.
                if (TouchpadAxis.y > .5)
                {
                    Debug.Log("UP Pressed");
                    if (VRUICanvas.activeSelf == false)
                        VRUIController.Up();
                }
            }
            if (currentHand.controller.GetPressDown(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                if (TouchpadAxis.y < -.5)
                {
                    Debug.Log("DOWN Pressed");
                    if (VRUICanvas.activeSelf == false)
                        VRUIController.Down();
                }
            }
            // Holding beyond 0.2 scrolls by axis times ScrollModifier; for example, y = 0.6 with
            // 0.1 moves position 0.5 to 0.56, and the result is capped at 1.
            if (currentHand.controller.GetPress(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                if (TouchpadAxis.y < -.2)
                {
                    if (VRUICanvas.activeSelf == true)
                    {
                        scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                        if (scroller != null)
                        {
                            float Scroll = scroller.verticalNormalizedPosition;
                            Scroll += currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y * ScrollModifier;
                            if (Scroll > 1)
                            {
                                Scroll = 1;
                            }
                            if (Scroll < -1)
                            {
                                Scroll = -1;
                            }
                            scroller.verticalNormalizedPosition = Scroll;
                        }
                    }
                }
            }
            if (currentHand.controller.GetPress(EVRButtonId.k_EButton_Axis0))
            {
                Vector2 TouchpadAxis = currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0);
                if (TouchpadAxis.y > .2)
                {
                    if (VRUICanvas.activeSelf == true)
                    {
                        scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
                        if (scroller != null)
                        {
                            float Scroll = scroller.verticalNormalizedPosition;
                            Scroll += currentHand.controller.GetAxis(EVRButtonId.k_EButton_Axis0).y * ScrollModifier;
                            if (Scroll > 1)
                            {
                                Scroll = 1;
                            }
                            if (Scroll < -1)
                            {
                                Scroll = -1;
                            }
                            scroller.verticalNormalizedPosition = Scroll;
                        }
                    }
                }
            }
        }

        // Check if the menu items were altered.
        if (CurrentMenuItem != VRUIController.GetActiveMenuItem())
        {
            CurrentMenuItem = VRUIController.GetActiveMenuItem();
            SetMenuItem(CurrentMenuItem);
        }
    }

    /// <summary>
    /// Copies the eight raw bytes of the event and counts bytes up to the first zero, checking at
    /// most the first seven.
    /// </summary>
    void OnKeyboardCharInput(VREvent_t ev)
    {
        VREvent_Keyboard_t inputKeyboard = ev.data.keyboard;
        byte[] inputBytes = new byte[] { inputKeyboard.cNewInput0, inputKeyboard.cNewInput1, inputKeyboard.cNewInput2, inputKeyboard.cNewInput3, inputKeyboard.cNewInput4, inputKeyboard.cNewInput5, inputKeyboard.cNewInput6, inputKeyboard.cNewInput7 };
        int byteCount = 0;
        while (inputBytes[byteCount] > 0 && byteCount < 7) byteCount++;

        string str = Encoding.UTF8.GetString(inputBytes, 0, byteCount);

        StringBuilder DUserText = new StringBuilder(1024);
        // The whole current keyboard buffer, up to 1024 characters, is fetched, so the field
        // mirrors the full text rather than appending each character.
        uint charCount = SteamVR.instance.overlay.GetKeyboardText(DUserText, 1024);

        InputText = DUserText.ToString();

        if (TargetInputField != null)
        {
            TargetInputField.text = InputText;
        }

        Debug.Log("Inputting to VR Keyboard: " + InputText);
    }

    /// <summary>
    /// On close, a fixed word typed into the field (compared lowercased) toggles VRC.EE_Sequence.
    /// onValueChanged then fires once with the final keyboard text.
    /// </summary>
    void OnKeyboardClose(VREvent_t ev)
    {
        if (TargetInputField != null)
        {
            if (VRC != null && TargetInputField.text.ToLower() == "staffofra")
            {
                VRC.EE_Sequence = !VRC.EE_Sequence;
            }
            TargetInputField.onValueChanged.Invoke(InputText);
        }
    }

    void OnKeyboardDone(VREvent_t ev)
    {
    }

    #endregion
    #region Public Accessors

    /// <summary>
    /// Static accessors read Instance, so they need Start or UISetup to have run.
    /// </summary>
    public static GameObject GetCurrentUIItem()
    {
        return Instance.CurrentUIItem;
    }

    public static InputField GetTargetInputField()
    {
        return Instance.TargetInputField;
    }

    public static void Refresh()
    {
        Instance.ForceInvokeCurrentMenuItem();
    }

    public static PanelState GetPanelState()
    {
        return Instance.PState;
    }
    #endregion
    /// <summary>
    /// Pending restore flag; it stays set and retries each frame until a ScrollRect is found under
    /// VRUICanvas.
    /// </summary>
    public bool SetScroll = false;
    private void LateUpdate()
    {
        if (SetScroll)
        {
            scroller = VRUICanvas.GetComponentInChildren<ScrollRect>();
            if (scroller != null)
            {
                SetScroll = false;
                scroller.verticalNormalizedPosition = SetScrollValue;
            }
        }
    }


}
