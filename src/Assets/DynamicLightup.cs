/*
 * Sets up an indicator light. It adds a LightUpResponse with the parsed flash rate and colour and
 * ties it to this behaviour's enabled state. It then replaces the object's materials with the
 * Light material, tinted with that colour.
 */
using UnityEngine;

/// <summary>
/// Light up an indicator
/// </summary>
public class DynamicLightup : DynamicBehaviour
{
    public string colour = "1,0,0,1";
    public string flashrate = "0";

    override public Created Apply()
    {
        var A = gameObject.AddComponent<LightUpResponse>();
        A.FlashRate = ParseFloat(flashrate, "FlashRate", A);
        A.Colour = ParseColour(colour, "Colour", A);

        Internals.Add(A);

        OnlyActiveWhenEnabled(A);

        var Light = (Material)Resources.Load("Materials/Light");

        var LightRenderer = gameObject.GetComponent<MeshRenderer>();
        LightRenderer.materials = new Material[] { Light };
        LightRenderer.material.color = A.Colour;
        // The _Paint copy keeps the colour's RGB but forces alpha to 0.
        LightRenderer.material.SetColor("_Paint",new Color(
            A.Colour.r, A.Colour.g, A.Colour.b, 0));

        return new Created(Internals.ToArray());
    }
}
