/*
 * Draws clickable text labels over world positions and, when one is clicked, asks the core
 * object's RelationshipVis to clear and then show the relationships of that label's object.
 * LateUpdate projects each label's anchor to the screen and nudges it upward past earlier labels
 * it overlaps; OnGUI draws buttons at those rectangles and records them so the next LateUpdate
 * hands them to ControlSystem.BlockoutRect. Labels behind the camera get a zero-width rectangle
 * and are neither drawn nor blocked out.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Place a clickable button in 3D space, used in early relationship work.
/// </summary>
public class RelationshipOverlay : MonoBehaviour
{
    public GUISkin OverlaySkin;

    private class OverlayItems
    {
        public GameObject G;
        public Vector3 Location;
        public string Text;

        public Rect ScreenLocation;
    }

    private List<OverlayItems> Items = new List<OverlayItems>();
    private List<Rect> Rct = new List<Rect>();

    /// <summary>
    /// The anchor is fixed when the label is added and does not follow the object if it later
    /// moves.
    /// </summary>
    public void AddOverlay(GameObject G, string Text, Vector3 Offset)
    {
        OverlayItems It = new OverlayItems();
        It.Location = G.transform.position + Offset;
        It.Text = Text;
        It.G = G;

        Items.Add(It);
    }

    /// <summary>
    /// A second label for the same object is appended to the existing one on a new line instead of
    /// adding another button.
    /// </summary>
    public void AddOverlay(GameObject G, string Text)
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            if (Items[i].G == G)
            {
                Items[i].Text += "\r\n" + Text;
                return;
            }
        }

        OverlayItems It = new OverlayItems();
        It.Location = G.transform.position;
        It.Text = Text;
        It.G = G;

        Items.Add(It);
    }

    public void Clear()
    {
        Items.Clear();
    }

    void OnGUI()
    {
        GUI.skin = OverlaySkin;

        Rct.Clear();

        GUI.color = new Color(0f, 0f, 0f, 1f);

        foreach (OverlayItems I in Items)
        {
            if (I.ScreenLocation.width > 0f)
                Rct.Add(I.ScreenLocation);

            if (I.ScreenLocation.width > 0f && GUI.Button(I.ScreenLocation, I.Text))
            {
                RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
                RV.Clear();
                RV.ShowRelationships(I.G);
            }
        }
    }

    void LateUpdate()
    {
        foreach (Rect R in Rct)
        {
            // GUI rectangles measure y from the top, so y is flipped to the bottom-left origin of
            // screen coordinates.
            ControlSystem.BlockoutRect(new Rect(R.x, Screen.height - R.y - R.height, R.width, R.height));
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            Vector3 ScreenPos = Camera.main.WorldToScreenPoint(Items[i].Location);
            if (ScreenPos.z > 0)
            {
                // A 200 by 25 rectangle whose top sits 17.5 pixels above the projected point,
                // converted to top-down GUI y.
                Rect Loc = new Rect(ScreenPos.x, Screen.height - (ScreenPos.y + 17.5f), 200f, 25f);

                //Check Rect Isnt Clear
                int j = 0;
                for (j = 0; j < i; ++j)
                {
                    // Checks two points of the new rectangle against each earlier label; on a hit
                    // it moves up 15 pixels and sets j to -1 so the scan restarts from the first
                    // label.
                    if (Items[j].ScreenLocation.Contains(new Vector2(Loc.x, Loc.y)) || Items[j].ScreenLocation.Contains(new Vector2(Loc.x + 100f, Loc.y + 25f)))
                    {
                        Loc = new Rect(Loc.x, Loc.y - 15f, Loc.width, Loc.height);
                        j = -1;
                    }
                }

                Items[i].ScreenLocation = Loc;
            }
            else
            {
                Items[i].ScreenLocation = new Rect(0f, 0f, 0f, 0f);
            }
        }
    }
}
