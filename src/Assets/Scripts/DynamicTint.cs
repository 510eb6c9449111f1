using UnityEngine;

public class DynamicTint : DynamicBehaviour
{
    /*
     * 
     * Tint
     *   coloura
     *   colourb
     *   flashrate   
     *
     *   
     * If flash rate is above 0, Asset will flash between the two colours
     * At the rate given, this rate is in Hz.
     * 
     * If the flash rate is 0, Asset will switch to the second colour when
     * it is above the midpoint between it's min and max values.
     * 
     * */

    public string coloura = "1,0,0,1";
    public string colourb = "0,1,0,1";
    public string flashrate = "0";
    public string priority = "1";

    // Use this for initialization
    public DynamicTint()
        : base()
    {
        Priority = -20;
    }

    public override Created Apply()
    {
        TintResponse tr = gameObject.AddComponent<TintResponse>();

        tr.FlashRate = ParseFloat(flashrate, "FlashRate", tr);
        tr.ColourA = ParseColour(coloura, "Colour", tr);
        tr.ColourB = ParseColour(colourb, "Colour", tr);
        tr.Priority = ParseInt(priority, 2);
        Internals.Add(tr);

        OnlyActiveWhenEnabled(tr);

        if (tr.enabled == true)
        {
            // Trigger the update function so that the actual state gets updated quicker..
            tr.enabled = false;
            tr.enabled = true;
        }


        return new Created(Internals.ToArray());
    }

    // Used to restore the asset to it's 'original' colour
    public override void Unapply()
    {
        // Don't tint this asset, change it back to white..
        // If the asset was tinted by CADIVE, this was how it used to be tinted..

        MeshRenderer[] amrs = this.gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mr in amrs)
        {
            foreach (Material m in mr.materials)
            {
                if (m.HasProperty("_Tint"))
                {
                    m.SetColor("_Tint", Color.white);
                }
                else
                {
                    m.SetColor("_Color", Color.white);
                }
            }
        }
    }

}
