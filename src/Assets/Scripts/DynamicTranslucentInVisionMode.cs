/*
 * Gives the asset, and its mesh-renderer children when children is "1", a DisplayMode named by
 * mode that uses its own copy of the TranslucentAsset material. Each object is tagged
 * "Visualisation", and its _Paint colour comes either from colour or from the object's current
 * renderer. Only the root's DisplayMode goes to OnlyActiveWhenEnabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicTranslucentInVisionMode : DynamicBehaviour
{
    /*
     * 
     * behaviour event="render" type="visiontranslucent" 
     * 
     * Change an asset to a visual representation when in the sensor scene
     * 
     * Inputs
     * visibility = "modename"
     * opaque --> translucent or transparent
     * 
     * colour = "opaque colour"
     * (default the colour of the asset)
     * 
     * 
     * */

    public string colour = string.Empty;
    public string mode = "Temperature";
    public string children = "1";

    // Use this for initialization
    public override Created Apply()
    {
        List<GameObject> assets = new List<GameObject>();
        assets.Add(gameObject);

        // The material to use..
        Material mat = (Material)Resources.Load("Materials/TranslucentAsset");

        // Only the exact string "1" includes children; "true" does not.
        if (children == "1")
        {
            MeshRenderer[] ch = gameObject.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer m in ch)
            {
                // GetComponentsInChildren also returns the root, which is already in the list.
                if (m.gameObject == gameObject)
                    continue;

                assets.Add(m.gameObject);

            }
        }

        DisplayMode dm = null;

        foreach (GameObject g in assets)
        {
            DisplayMode d = g.AddComponent<DisplayMode>();

            g.tag = "Visualisation";

            if (dm == null)
            {
                dm = d;
            }

            // Each object gets its own material copy, so setting _Paint on one leaves the others
            // unchanged.
            d.Mat = new Material(mat);

            if (colour == string.Empty)
            {
                MeshRenderer r = g.GetComponent<MeshRenderer>();
                // An object without a MeshRenderer keeps the material's default _Paint.
                if (r != null)
                    d.Mat.SetColor("_Paint", r.material.GetColor("_Paint"));
            }
            else
            {
                Color col = ParseColour(colour);
                d.Mat.SetColor("_Paint", col);
            }


            d.Name = this.mode;
            Internals.Add(d);

        }


        // The object list is reloaded only when children were added.
        if (assets.Count > 1)
        {
            DisplayModeBase db = DataCore.GetCore().GetComponent<DisplayModeBase>();
            db.ReloadObjectList();
        }

        OnlyActiveWhenEnabled(dm);

        return new Created(Internals.ToArray());
    }
}
