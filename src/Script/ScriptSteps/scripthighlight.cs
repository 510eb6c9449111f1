/*
 * Script step that highlights a named asset and leaves the highlight in place after finishing;
 * scriptunhighlight removes it later. Begin loads the hover-highlight material and picks a colour.
 * It finds the target and adds InteractionBeacon components either to every active, non-waypoint
 * mesh object under the target or to the target alone. If the TrixBehaviour instance is active, it
 * also makes that instance point at and look toward the target.
 */
using UnityEngine;

public class scripthighlight : ScriptStep
{
    public string Target;
    public string Children = "True";
    public string Color = string.Empty;
    public string Unfaded = "True";

    Material HighlightMaterial;
    Color C;

    GameObject Obj;
    bool inclChildren = true; //included children in the highlight

    public override void Begin()
    {
        HighlightMaterial = Resources.Load("Materials/HoverHighlight") as Material;
        if (Color != string.Empty)
        {
            string[] split = Color.Split(',');
            // The colour is used only with exactly three parts. Otherwise C keeps its zeroed
            // default and the material colour is left unchanged.
            if (split.Length == 3)
            {
                // Only r, g and b are set here, so alpha stays at the new Color's default.
                C = new Color();
                C.r = ParseFloat(split[0]);
                C.g = ParseFloat(split[1]);
                C.b = ParseFloat(split[2]);
                HighlightMaterial.SetColor("_Color", C);
            }
        }
        else
        {
            C = new Color(255, 185, 0);
        }


        if (HighlightMaterial == null)
        {
            Debug.Log("Highlight Material NOT Found");
        }

        base.Begin();
        Obj = VEAssetHierarchy.Find(Target);
        inclChildren = BoolActive(Children);


        if (Obj != null)
        {
        
            // This flag only moves the target object itself to the Unfaded layer.
            if (ParseBool(Unfaded))
                Obj.layer = LayerMask.NameToLayer("Unfaded");
        
            // GetComponentsInChildren also returns the target's own MeshFilter. On this path every
            // matched mesh object is moved to Unfaded whatever the Unfaded flag says.
            if (inclChildren)
            {
                MeshFilter[] Components = Obj.GetComponentsInChildren<MeshFilter>();
                foreach (MeshFilter Mat in Components)
                {
                    // Inactive objects and objects tagged Waypoint are skipped.
                    if (Mat.gameObject.activeSelf && Mat.gameObject.tag != "Waypoint")
                    {
                        InteractionBeacon beck = Mat.gameObject.AddComponent<InteractionBeacon>();
                        beck.Highlight = HighlightMaterial;
                        beck.Active = true;
                        beck.SetColor(C);
                        Mat.gameObject.layer = LayerMask.NameToLayer("Unfaded");
                    }
                }
            }
            else
            {
                // Only the target gets a beacon, even if it has no mesh. Running the step again
                // adds another beacon rather than reusing one.
                InteractionBeacon Beck = Obj.gameObject.AddComponent<InteractionBeacon>();
                Beck.Highlight = HighlightMaterial;
                Beck.Active = true;
                Beck.SetColor(C);
            }

             if (TrixBehaviour.Instance != null && TrixBehaviour.Instance.gameObject.activeSelf)
             {
                 TrixBehaviour.Instance.ArmsAway();
                 TrixBehaviour.Instance.PointRightAngled(Obj, 30, 50);
                 TrixBehaviour.Instance.PointLaserAt(Obj);
                 TrixBehaviour.Instance.LookAtCam();
             }

        }
        else
        {
            Debug.Log("Could not find object - " + Target);
            // A missing target is reported as a critical error here, where the other steps report
            // a minor one.
            AlarmManager.AddError("Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
        }

        Finished();
    }

    public override void Cleanup()
    {
    }
}
