/*
 * Copies the DisplayModeBase's current mode name and range text into two labels every frame.
 * ChangeRange opens a "Range Mode" popup to the left of the range label, and a "*CANCEL*"
 * selection is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class DisplayModeUI : MonoBehaviour
{
    public Text ModeName;
    public Text ModeRange;

    public RawImage Scale;

    public DisplayModeBase DMB;

    public PopupListMenu PopupList;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        ModeRange.text = DMB.Range;
        ModeName.text = DMB.ModeName;
    }

    public void RangeSelection(int i, string S)
    {
        if (S == "*CANCEL*")
            return;
    }

    public void ChangeRange()
    {
        PopupList.Items.Clear();

        PopupList.ClickHandler += RangeSelection;
        PopupList.PopupAt(0, 0, PopupListMenu.AppearOnSide.left, ModeRange.gameObject, "Range Mode", '#');

    }
}
