/*
 * Adds a TextureMove that scrolls the texture named by name at speed along direction, calls Init
 * once its fields are set, and ties it to this behaviour being enabled.
 */
using UnityEngine;


public class DynamicTextureMove : DynamicBehaviour
{
    /*
     *  
     * 
     * MoveTexture
     * 
     * */

    public string speed = "1";
    public string direction = "1,0";
    public string name = "_MainTex";

    public override Created Apply()
    {
        TextureMove tm = gameObject.AddComponent<TextureMove>();

        tm.speed = ParseFloat(this.speed, "speed", tm);
        tm.direction = ParseVector2(this.direction);
        tm.texname = name;

        tm.Init();

        Internals.Add(tm);

        OnlyActiveWhenEnabled(tm);

        return new Created(Internals.ToArray());
    }
}
