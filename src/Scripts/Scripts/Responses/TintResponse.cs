/*
 * Tints the child MeshRenderer through ShaderHistory and, when FlashRate is positive, alternates
 * the tint between ColourA and ColourB. On enable, unless the renderer already uses a Standard
 * shader, it asks ShaderHistory to put in the shader of the Tinted material and then applies
 * ColourA. On disable or destroy, it drops its ShaderHistory claims.
 */
using UnityEngine;

public class TintResponse : MonoBehaviour
{
    public Color ColourA = Color.red;
    public Color ColourB = Color.green;
    private bool LastState;
    public int Priority = 1;
    public float FlashRate = 0.0f;
    MeshRenderer MR;
    

    private float LastChange = -1.0f;

    Shader CustomShader;
    string ActiveColor = "_Tint";

    bool Replaced = true;
    ShaderHistory SH;

    // Use this for initialization
    void Start()
    {
    }

    void OnEnable()
    {
        LastChange = -1.0f;
        // The Tinted shader is loaded once and kept across later enables.
        if (CustomShader == null)
        {
            Material MatA = Resources.Load("Materials/Tinted") as Material;
            CustomShader = MatA.shader;
        }
       MR = gameObject.GetComponentInChildren<MeshRenderer>();
        if(MR != null)
        {
            if (MR.material.shader.name.Contains("Standard"))
            {
                ActiveColor = "_Color";
                Replaced = false;
            }
            else
            {
                ShaderHistory.AssignShader(gameObject, CustomShader, this, true, Priority-1, true);
            }
        }
        LightOn();
    }

    void OnDisable()
    {
        LastChange = -1.0f;
        ShaderHistory.Unassign(gameObject, this, true);
    }
    private void OnDestroy()
    {
        ColourB = Color.white;
        OnDisable();
    }

    private void LightOn()
    {
        LastState = true;
        LastChange = Time.time;
       ShaderHistory.AssignColour(gameObject, ColourA, this, Priority, true);
    }

    private void LightOff()
    {
        LastState = false;
        LastChange = Time.time;
        ShaderHistory.AssignColour(gameObject, ColourB, this, Priority, true);
    }

    // Update is called once per frame
    void Update()
    {
        // Flashing only advances while ShaderHistory reports this component as the active one for
        // the object.
        if(ShaderHistory.Instance.IsActive(gameObject, this, true) == false)
        {
            return;
        }

        if (FlashRate > 0.0f)
        {
            // Val exceeds 1 once more than 1/FlashRate seconds have passed since the last change;
            // with FlashRate 2, the tint flips about every half second.
            float Val = (Time.time - LastChange) * FlashRate;
            if (Val > 1.0f)
            {
                if(LastState == true)
                {
                    LightOff();
                }
                else
                {
                    LightOn();
                }
            }
        }
    }
}
