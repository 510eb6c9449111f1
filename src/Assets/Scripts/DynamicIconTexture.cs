/*
 * Adds a TextureResponse that drives the material's _MainTex from the property named in the
 * property field, records it in Internals and returns it with an empty object array.
 */
using UnityEngine;

public class DynamicIconTexture : DynamicBehaviour
{

    /// <summary>
    /// Add Texture loading wrapper..
    /// </summary>

    public string property = string.Empty;
    public string color = "0,0,0,1";

    public override Created Apply()
    {
        TextureResponse tr = gameObject.AddComponent<TextureResponse>();

        Internals.Add(tr);

        tr.Property = ParseProperty(this.property);
        tr.TextureName = "_MainTex";

        return new Created(Internals.ToArray(), new GameObject[] { });
    }

}
