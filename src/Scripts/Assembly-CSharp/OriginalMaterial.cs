/*
 * Stores one shader reference on a GameObject, as a component with no behaviour.
 */
using UnityEngine;

public class OriginalMaterial : MonoBehaviour
{
    public Shader OriginalShader;
}
