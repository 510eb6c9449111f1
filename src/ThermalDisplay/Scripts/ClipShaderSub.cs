/*
 * Serializable pair of shaders, a conventional one and a clip one.
 */
using UnityEngine;
[System.Serializable]
public class ClipShaderSub
{
    public Shader Conventional;
    public Shader Clip;
}
