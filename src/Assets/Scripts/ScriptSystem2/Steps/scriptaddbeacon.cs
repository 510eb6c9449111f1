/*
 * Marks a scene asset with a coloured light shaft. Begin looks up the Target name in
 * VEAssetHierarchy, clones the first child of the scene object named LShaft, places the clone on
 * the target and hands the target to the clone's LightShaft component. An optional Color string
 * tints the shaft, and the Trix character, if present, points at the target. Begin calls Finished
 * in both the found and not-found branches, so the step completes within that one call.
 */
using UnityEngine;

public class scriptaddbeacon : ScriptStep {

    public string Target;
    public string Color;
    GameObject theTarget;
    GameObject lightShaft;


    public scriptaddbeacon()
    {
    }

    public override void Begin()
    {
        Debug.Log("Attempting to add a beacon to " + Target);
        theTarget= VEAssetHierarchy.Find(Target,null);
        if (theTarget != null)
        {
            GameObject lsCamera = GameObject.Find("LShaft"); //prefab object 
            // The template is child index 0, so the LShaft object must have at least one child.
            GameObject LSprefab = lsCamera.transform.GetChild(0).gameObject; //child object
            LSprefab.SetActive(true);


            if (LSprefab == null)
            {
                Debug.Log("Error: addbeacon lightshaft prefab couldnt be found");
            }
            else
            {
                LSprefab.SetActive(true); //set active for game to find child, it will be deactivated after instantiation
            }

            // Instantiate copies the template's active state, which is why the template is
            // switched on just before this and off again right after, while the clone stays
            // active.
            lightShaft = Object.Instantiate(LSprefab); //spawns lightshaft from the prefab
            LSprefab.SetActive(false);  //disables prefab
           
            if (lightShaft == null)
            {
                Debug.Log("Error: addbeacon lightshaft prefab couldnt be instantiated");
            }
            else
            {
                Debug.Log("LightShaft Instantiated");
            }

            lightShaft.transform.position = theTarget.transform.position;
            lightShaft.AddComponent<ScriptedObject>();
            LightShaft ln = lightShaft.GetComponent<LightShaft>();

            ln.TargetObject = theTarget;
            ln.destroyThis = false;
            if (Color != null)
            {
                // Color is "r,g,b" or "r,g,b,a"; for example, "1,0,0" gives (1, 0, 0, 0.1). Any
                // other count leaves beaconColor as new Color(), all zeros, and that value is
                // still applied.
                string[] colorComponents = Color.Split(',');
                Color beaconColor = new Color();

                
                if (colorComponents.Length == 4)
                {
                    beaconColor.r = float.Parse(colorComponents[0]);
                    beaconColor.g = float.Parse(colorComponents[1]);
                    beaconColor.b = float.Parse(colorComponents[2]);
                    beaconColor.a = float.Parse(colorComponents[3]);
                }
                //If value for alpha is omitted, a default of 0.1 is used
                else if (colorComponents.Length ==3)
                {
                    beaconColor.r = float.Parse(colorComponents[0]);
                    beaconColor.g = float.Parse(colorComponents[1]);
                    beaconColor.b = float.Parse(colorComponents[2]);
                    beaconColor.a = 0.1f;
                }

                // The child mesh's _TintColor and the child Light get the same value, so the
                // visible shaft and its light match.
                lightShaft.GetComponentInChildren<MeshRenderer>().material.SetColor("_TintColor", beaconColor);
                lightShaft.GetComponentInChildren<Light>().color = beaconColor;

            }
            //Point trix at the target object, and look at it
            if (TrixBehaviour.Instance != null)
            {
                Vector3 objProj;
                objProj = theTarget.transform.position;
                TrixBehaviour.Instance.ArmsAway();
                TrixBehaviour.Instance.PointRightAngled(theTarget, 30f, 50f);
                TrixBehaviour.Instance.PointLaserAt(theTarget);
                TrixBehaviour.Instance.LookAtCam();

            }

        }
        else
        {
            Debug.Log("Error: Could not find target to add beacon: " + Target);
            AlarmManager.AddError("9Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

        }

        Finished();
    }

    public override void Cleanup()
    {
        base.Cleanup();

    }
}
