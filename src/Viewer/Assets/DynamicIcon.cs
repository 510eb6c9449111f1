/*
 * Spawns an ImageWorldOverlay icon for one of this object's properties, and sets its
 * FaderBillboardImage to follow the object at the given offset. The facing is the dominant axis of
 * the offset unless facing overrides it. The icon is then detached, scaled, rotated, activated and
 * returned as an extra created object.
 */
using UnityEngine;

/// <summary>
/// Add an icon that animates to display the property
/// </summary>
public class DynamicIcon : DynamicBehaviour
{
    public string property = string.Empty;
    public string offset = "0,1,0";
    public string size = "1,1,1";
    public string facing = "auto";
    public string up = "0,0,1";
    public string Color = "1,1,1,1";

    override public Created Apply()
    {
        var IconIndicator = Object.Instantiate((GameObject)Resources.Load("Prefabs/ImageWorldOverlay"));
        IconIndicator.name = gameObject.name + " Property Icon";
        IconIndicator.transform.parent = gameObject.transform;
        IconIndicator.transform.localPosition = ParseVector3(offset);

        var Script = IconIndicator.GetComponent<FaderBillboardImage>();
        Script.Follow = gameObject.transform;
        Script.Offset = ParseVector3(offset);
        Script.MaintainUpVector = ParseVector3(up);

        Vector3 Facing = new Vector3(0, 0, 0);
        // This picks the axis with the largest absolute offset. Ties fall through to later
        // branches: 0,1,0 faces (0,1,0), 1,1,0 faces along y, and 0,0,0 ends with a zero facing.
        if (Mathf.Abs(Script.Offset.x) > Mathf.Abs(Script.Offset.y) && Mathf.Abs(Script.Offset.x) > Mathf.Abs(Script.Offset.z))
        {
            Script.FacingDirection = new Vector3(Script.Offset.x, 0, 0);
        }
        else if (Mathf.Abs(Script.Offset.y) > Mathf.Abs(Script.Offset.z))
        {
            Script.FacingDirection = new Vector3(0, Script.Offset.y, 0);
            // When facing along y, an up vector with y exactly 1 is replaced by the x axis. The
            // default up of 0,0,1 is left alone.
            if (Script.MaintainUpVector.y == 1)
            {
                Script.MaintainUpVector = new Vector3(1.0f, 0, 0);
            }
        }
        else
        {
            Script.FacingDirection = new Vector3(0, 0, Script.Offset.z);
        }

        // Any facing other than "auto" replaces the computed direction, but the up vector
        // adjustment above still stands.
        if (facing != "auto")
        {
            Script.FacingDirection = ParseVector3(facing);
        }

        // The property name is prefixed with this object's name and a dot.
        Script.PropertyName = gameObject.name + "." + ParseProperty(property);

        Internals.Add(Script);

        // Detaching keeps the world position, so the scale and rotation below are set in world
        // terms. Follow then tracks the object instead of parenting.
        IconIndicator.transform.SetParent(null);
        IconIndicator.transform.localScale = ParseVector3(size);
        // The icon looks along the offset with world up, then tilts -90 degrees about its x axis.
        IconIndicator.transform.rotation = Quaternion.LookRotation(Script.Offset, Vector3.up);
        IconIndicator.transform.Rotate(new Vector3(-90, 0, 0));

        var texts = IconIndicator.GetComponentsInChildren<TextMesh>();

        IconIndicator.SetActive(true);

        return new Created(Internals.ToArray(),new GameObject[] { IconIndicator});
    }
}
