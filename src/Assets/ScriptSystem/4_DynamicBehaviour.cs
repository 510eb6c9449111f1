/*
 * Two DynamicBehaviour subclasses whose Apply builds a child object from a Resources prefab,
 * configures it from string fields, and returns it with the Internals list in a Created.
 * DynamicFlatIndicator picks an indicator prefab by style, then places, rotates and scales it,
 * sets its label and colours, and can add a SimpleFaceCamera. DynamicVideoPanel instantiates a
 * video overlay, passes the feed name, offset and style to its FaderBillboardVideo, and scales the
 * overlay from a two-value size.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class DynamicFlatIndicator : DynamicBehaviour
{
    /// <summary>
    /// Hides an inherited Text member. The value goes through ParseString before it is shown on the
    /// indicator's Text component.
    /// </summary>
    new public string Text = "HERE";
    public string Offset = "1,0,0";
    public string Facing = "-1,0,0";
    public string Scale = "0.5";
    public string Style = "Large 2D";
    public string Colour = "0,1,0";
    public string LockToCamera = "1";
    public string TextColour = "0,0,0";

    override public Created Apply()
    {
        GameObject obj = gameObject;

        // Pick the prefab to use
        string prefabName = "LargeIndicator"; // Default for unknown styles
        // Lowercasing and stripping spaces lets "Small Top 2D" match "smalltop2d". Any unmatched
        // style, including the default "Large 2D", keeps LargeIndicator.
        switch (Style.ToLower().Replace(" ", string.Empty))
        {
            case "smalltop2d":
            case "smalltop": prefabName = "SmallIndicatorTop"; break;
            case "smallmid2d":
            case "smallmid": prefabName = "SmallIndicatorMid"; break;
            case "speechmid": prefabName = "BubbleIndicatorBottom"; break;
        }

        // Load the prefab
        GameObject prefab = (GameObject)Resources.Load("ScriptSystem/Indicators/2D/" + prefabName);
        // With no prefab, Apply logs and returns base.Apply(), so nothing is instantiated.
        if (prefab == null)
        {
            Debug.LogError("Indicator object not found - please check your Resources folder");
            return base.Apply();
        }

        // Instantiate it, apply offset and rotation
        GameObject indicatorObj = GameObject.Instantiate(prefab);

        // Offset must hold at least three comma-separated numbers. Invariant culture makes "0.5"
        // parse the same in every locale. This parse has no try block, so bad input throws out of
        // Apply.
        String[] parse = Offset.Split(',');
        Vector3 posOffset = new Vector3(float.Parse(parse[0], CultureInfo.InvariantCulture), float.Parse(parse[1], CultureInfo.InvariantCulture), float.Parse(parse[2], CultureInfo.InvariantCulture));
        // The object is parented first, so the offset below is relative to the host object.
        indicatorObj.transform.SetParent(gameObject.transform);
        indicatorObj.transform.localPosition = posOffset;

        parse = Facing.Split(',');
        Vector3 rotOffset = new Vector3(float.Parse(parse[0], CultureInfo.InvariantCulture), float.Parse(parse[1], CultureInfo.InvariantCulture), float.Parse(parse[2], CultureInfo.InvariantCulture));
        // Facing is read as Euler angles in degrees.
        indicatorObj.transform.localRotation = Quaternion.Euler(rotOffset);

        indicatorObj.SetActive(true);

        // Scale it to fit the object, by default
        Bounds rendererBounds = new Bounds(obj.transform.position, Vector3.zero);
        MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
        foreach (Renderer rend in renderers)
            rendererBounds.Encapsulate(rend.bounds);

        // Work out the smallest dimension of the mesh, apply scale
        float multiplier = 1;
        try
        {
            // If Scale does not parse, multiplier stays 1. The value sets a uniform local scale;
            // for example, "0.5" halves every axis.
            multiplier = float.Parse(Scale, CultureInfo.InvariantCulture);
        }
        catch { };

        float minDimension = Mathf.Min(rendererBounds.size.x, rendererBounds.size.y, rendererBounds.size.z);
        indicatorObj.transform.localScale = new Vector3(multiplier, multiplier, multiplier);

        // Colour
        Text indicatorText = indicatorObj.GetComponentInChildren<Text>();
        indicatorText.text = ParseString(Text, "text", indicatorText);
        indicatorText.color = ParseColour(TextColour);

        Vector3 bgColour = new Vector3(1, 1, 1); // White by default
        try
        {
            // If Colour does not parse, the background stays at the white default.
            parse = Colour.Split(',');
            bgColour = new Vector3(float.Parse(parse[0], CultureInfo.InvariantCulture), float.Parse(parse[1], CultureInfo.InvariantCulture), float.Parse(parse[2], CultureInfo.InvariantCulture));
        }
        catch { }

        // Only Image children named "Foreground" take the background colour.
        Image[] renderers2D = indicatorObj.GetComponentsInChildren<Image>();
        foreach (Image img in renderers2D)
            if (img.gameObject.name == "Foreground")
                img.color = new Color(bgColour.x, bgColour.y, bgColour.z);

        // Locking to face camera?
        if (ParseBool(LockToCamera))
        {
            // OffsetA turns the indicator 180 degrees about Y. OffsetB gets Offset parsed again.
            // The component goes into Internals so that Created reports it.
            SimpleFaceCamera sfc = indicatorObj.AddComponent<SimpleFaceCamera>();
            sfc.OffsetA = new Vector3(0, 180, 0);
            sfc.LockCam = Camera.main.gameObject;
            sfc.OffsetB = ParseVector3(Offset);
            Internals.Add(sfc);
        }

        return new Created(Internals.ToArray(), new GameObject[] { indicatorObj });
    }
}

public class DynamicVideoPanel : DynamicBehaviour
{
    public string offset = "1,0,0";
    public string size = "1,1";
    public string rotation = "0,0,0";
    public string feedname = string.Empty;
    public string style = "normal";

    override public Created Apply()
    {
        // The loaded prefab is cast and instantiated directly, with no null check.
        GameObject vidPanel = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/VideoOverlay"));
        vidPanel.name = gameObject.name + " Video Panel";
        vidPanel.transform.parent = gameObject.transform;
        // The same offset string sets both the local position and FaderBillboardVideo.Offset.
        vidPanel.transform.localPosition = ParseVector3(offset);

        FaderBillboardVideo fbbv = vidPanel.GetComponent<FaderBillboardVideo>();
        fbbv.VideoFeedName = feedname;
        fbbv.Offset = ParseVector3(offset);
        fbbv.Style = style;

        Internals.Add(fbbv);

        // Apply size as scale
        Vector2 scale = ParseVector2(size);
        // A size of "x,y" maps to X and Z scale, and Y stays 1. For example, "2,1" doubles only X.
        vidPanel.transform.localScale = new Vector3(scale.x, 1, scale.y);
        vidPanel.transform.localRotation = Quaternion.Euler(ParseVector3(rotation));
        vidPanel.SetActive(true);

        return new Created(Internals.ToArray(), new GameObject[] { vidPanel });
    }
}
