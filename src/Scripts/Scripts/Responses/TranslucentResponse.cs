/*
 * Makes this object's MeshRenderer translucent by giving its material the shader of the
 * TranslucentAsset material and setting _Tint to Colour, and puts the original shader back on
 * disable. The original shader comes from an OriginalMaterial component, which is added with the
 * current shader when it is missing; an existing one takes precedence. Enable and disable do
 * nothing while the core's DisplayModeBase is active.
 */
using UnityEngine;

public class TranslucentResponse : MonoBehaviour
{
    MeshRenderer MR;

    Shader OriginalShader;

    public Color Colour = new Color(1.0f, 1.0f, 1.0f, 0.2f);

    // Use this for initialization
    void Start()
    {

        Material MatA = Resources.Load("Materials/TranslucentAsset") as Material;

        CustomShader = MatA.shader;

        MR = gameObject.GetComponent<MeshRenderer>();

        // The shader is only recorded when it isn't already the translucent one, which would
        // otherwise be saved as the original.
        if(MR.material.shader != MatA.shader)
        {

        OriginalShader = MR.material.shader;

        OriginalMaterial OG = gameObject.GetComponent<OriginalMaterial>();

        if (OG == null)
        {
            OG = gameObject.AddComponent<OriginalMaterial>();
            OG.OriginalShader = MR.material.shader;
        }
        else
        {
            OriginalShader = OG.OriginalShader;
        }

      }

        MR.material.shader = MatA.shader;

          LightOn();
    }

    private bool DisplayModeActive()
    {
        // A missing DisplayModeBase is looked up again on each call and counts as inactive.
        if (DMB == null)
        {
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        }

        if (DMB == null)
        {
            return false;
        }

        if (DMB.Active)
        {
            return true;
        }

        return false;
    }

    void OnEnable()
    {
        if (DisplayModeActive()) { return; }

        if (MR == null)
        {
            MR = gameObject.GetComponent<MeshRenderer>();
        }
        // The original shader is captured only once per component.
        if (OriginalShader == null)
        {
            OriginalShader = MR.material.shader;

            OriginalMaterial OG = gameObject.GetComponent<OriginalMaterial>();

            if (OG == null)
            {
                OG = gameObject.AddComponent<OriginalMaterial>();
                OG.OriginalShader = MR.material.shader;
                OriginalShader = MR.material.shader;
            }
            else
            {
                OriginalShader = OG.OriginalShader;
            }
        }
        if (CustomShader == null)
        {
            Material MatA = Resources.Load("Materials/TranslucentAsset") as Material;
            CustomShader = MatA.shader;
        }
        // Skips reassigning when the shader is already the translucent one.
        if (MR.material.shader != CustomShader)
        {
            MR.material.shader = CustomShader;
        }
        LightOn();
    }

    void OnDisable()
    {
        if (DisplayModeActive()) { return; }

        // With no recorded shader, the translucent one stays on.
        if (OriginalShader != null)
        {
            MeshRenderer MRMR = gameObject.GetComponent<MeshRenderer>();
            MRMR.material.shader = OriginalShader;
        }
    }

    DisplayModeBase DMB;

    Shader CustomShader;
    private void LightOn()
    {
        MeshRenderer MRMR = gameObject.GetComponent<MeshRenderer>();
        // All four channels of Colour are copied, so its alpha, 0.2 by default, reaches the
        // shader.
        MRMR.material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));
    }

    private void LightOff()
    {
        MeshRenderer MRMR = gameObject.GetComponent<MeshRenderer>();
        MRMR.material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));
    }

    // Update is called once per frame
    void Update()
    {
        if (DisplayModeActive()) { return; }
    }
}
