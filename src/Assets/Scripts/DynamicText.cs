/*
 * Builds a world-space text label from the TextWorldOverlay prefab, placed at an offset from the
 * asset, and sets up its FaderBillboard to follow the asset and face a direction chosen from that
 * offset or from facing. The label is then detached from the asset while keeping its world pose,
 * scaled and rotated, and given a TextUpdateResponse fed by the parsed text source. The overlay is
 * returned as an extra created object.
 */
using UnityEngine;

public class DynamicText : DynamicBehaviour
{
    public string text = string.Empty;
    public string label = string.Empty;

    public string offset = "0,1,0";

    public string size = "1,1,1";

    public string up = "0,1,0";

    public string facing = "auto";

    public string Color = "0,0,0,1";

    // Use this for initialization
    public override Created Apply()
    {

        GameObject Text = Object.Instantiate(Resources.Load("Prefabs/TextWorldOverlay")) as GameObject;
        Text.name = gameObject.name + " Property Text";
        Text.transform.parent = gameObject.transform;

        // Now need to correct the coordinates.....
        Vector3 off = ParseVector3(offset);

        // The y and z of the offset are swapped: the default "0,1,0" lands at local (0,0,1).
        Text.transform.localPosition = new Vector3(off.x, off.z, off.y);

        FaderBillboard fb = Text.GetComponent<FaderBillboard>();

        fb.Follow = gameObject.transform;
        fb.Offset = Text.transform.localPosition;

        // Correct coordinates :/
        fb.MaintainUpVector = ParseVector3(up);

        Vector3 test = new Vector3(0, 0, 0);

        // Facing follows the largest offset component; ties fall through, so local (1,1,0) faces
        // along y.
        if (Mathf.Abs(fb.Offset.x) > Mathf.Abs(fb.Offset.y) && Mathf.Abs(fb.Offset.x) > Mathf.Abs(fb.Offset.z))
        {
            // We are left or right
            fb.FacingDirection = new Vector3(fb.Offset.x, 0, 0);
        }
        else if (Mathf.Abs(fb.Offset.y) > Mathf.Abs(fb.Offset.z))
        {
            fb.FacingDirection = new Vector3(0, fb.Offset.y, 0);

            // An up vector of y would be parallel to a y facing, so it becomes x.
            if (fb.MaintainUpVector.y == 1)
            {
                fb.MaintainUpVector = new Vector3(1, 0, 0);
            }
        }
        else
        {
            fb.FacingDirection = new Vector3(0, 0, fb.Offset.z);
        }

        if (this.facing != "auto")
        {
            fb.FacingDirection = ParseVector3(this.facing);
        }

        Internals.Add(fb);

        // After unparenting, the localScale set below is a world scale, not relative to the asset.
        Text.transform.SetParent(null,true);

        Text.transform.localScale = ParseVector3(size);

        // The offset is swapped back to build the look direction, then tilted -90 degrees about x.
        Text.transform.rotation = Quaternion.LookRotation(new Vector3(fb.Offset.x, fb.Offset.z, fb.Offset.y), Vector3.up);

        Text.transform.Rotate(new Vector3(-90, 0, 0));

        TextMesh[] TMs = Text.GetComponentsInChildren<TextMesh>();

        TextUpdateResponse tur = Text.AddComponent<TextUpdateResponse>();
        tur.Text = ParseString(text, "Text", tur, gameObject.name + ".");

        // Only the first TextMesh is driven, so the prefab must contain at least one.
        tur.TM = TMs[0];
        tur.Label = label;

        Internals.Add(tur);

        Text.SetActive(true);

        return new Created(Internals.ToArray(), new GameObject[] { Text });
    }
}
