/*
 * Adds a FitMesh that fits this model into a slot defined by three points: origin, right and back.
 * Each point is an offset, optionally relative to a named asset. Offsets with no asset found go
 * through ARDIToUnity, while offsets tied to an asset only swap y and z. The fit is applied
 * immediately, and it is marked to keep updating whenever any anchor asset exists.
 */
using UnityEngine;

/// <summary>
/// xml class file to translate and fit a 3d model to a slot within another 3d model.
/// </summary>
public class DynamicFitAsset : DynamicBehaviour
{

    // parameters for the FitMesh script that do the work

    public string OriginAsset = string.Empty;
    public string OriginOffset = "0,0,0";

    public string RightAsset = string.Empty;
    public string RightOffset = "0,0,0";

    public string BackAsset = string.Empty;
    public string BackOffset = "0,0,0";

    public string Height = "5";

    public string DominantSide = "Back";

    override public Created Apply()
    {
        GameObject AssetOrigin = null;
        // An empty name leaves the anchor null, so the offset alone defines this point.
        if (OriginAsset != string.Empty)
        {
            AssetOrigin = VEAssetHierarchy.Find(OriginAsset);
        }

        Vector3 OriginV = ParseVector3(OriginOffset);

        GameObject AssetRight = null;
        if (RightAsset != string.Empty)
        {
            AssetRight = VEAssetHierarchy.Find(RightAsset);
        }

        Vector3 RightV = ParseVector3(RightOffset);


        GameObject AssetBack = null;
        if (BackAsset != string.Empty)
        {
            AssetBack = VEAssetHierarchy.Find(BackAsset);
        }

        Vector3 BackV = ParseVector3(BackOffset);


        // The conversion depends on whether the anchor was found, not only on whether a name was
        // given. A name that Find cannot resolve is therefore converted like an unanchored offset.
        if (AssetOrigin == null)
        {
            OriginV = EnvironmentConstraints.ARDIToUnity(OriginV);
        }
        else
        {
            // An anchored offset only swaps y and z. For example, 1,2,3 becomes 1,3,2.
            OriginV = new Vector3(OriginV.x, OriginV.z, OriginV.y);
        }

        if (AssetRight == null)
        {
            RightV = EnvironmentConstraints.ARDIToUnity(RightV);
        }
        else
        {
            RightV = new Vector3(RightV.x, RightV.z, RightV.y);
        }

        if (AssetBack == null)
        {
            BackV = EnvironmentConstraints.ARDIToUnity(BackV);
        }
        else
        {
            BackV = new Vector3(BackV.x, BackV.z, BackV.y);
        }


        float fHeight = ParseFloat(Height);

        FitMesh MyScript = gameObject.AddComponent<FitMesh>();
        // Any value other than "back", in any case, selects Right as the dominant side.
        if (DominantSide.ToLower() == "back")
            MyScript.Dominant = FitMesh.DominantVector.Back;
        else
            MyScript.Dominant = FitMesh.DominantVector.Right;

        // AlwaysUpdate starts false and becomes true as soon as any of the three anchors was
        // found.
        MyScript.AlwaysUpdate = false;
        MyScript.Right = RightV;
        if (AssetRight != null)
        {
            MyScript.RightOb = AssetRight.transform;
            MyScript.AlwaysUpdate = true;
        }

        MyScript.Origin = OriginV;
        if (AssetOrigin != null)
        {
            MyScript.OriginOb = AssetOrigin.transform;
            MyScript.AlwaysUpdate = true;
        }

        MyScript.Backward = BackV;
        if (AssetBack != null)
        {
            MyScript.BackwardOb = AssetBack.transform;
            MyScript.AlwaysUpdate = true;
        }

        MyScript.WorldHeight = fHeight;


        // Every field, including Asset, must be set before Adjust runs.
        MyScript.Asset = gameObject;

        // Adjust is called once here so the model is placed as soon as the behaviour is applied.
        MyScript.Adjust();

        Internals.Add(MyScript);

        return new Created(Internals.ToArray());
    }
}
