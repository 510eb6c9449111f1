using UnityEngine;

// Change the colour of an attached gameobject based on the current value of a shared property
public class AnalogueTintResponse : MonoBehaviour
{
    public Color ColourMin = Color.blue; // Colour used when value is at MinValue
    public Color ColourAvg = Color.green; // Colour used when value is at AvgValue
    public Color ColourMax = Color.red; // Colour used when value is at MaxValue

    public float MinValue; // The lowest possible value that Value can normally take
    public float AvgValue = float.MinValue; // The midpoint value; halfway between MinValue and MaxValue when unassigned
    public float MaxValue = 100; // The highest possible value Value can normally take
    public float Value; // The current value

    public float Priority = 1; // This request priority

    private float LastChange = -1;
    private Color LastColor = new Color(0.1f,0.2f,0.3f, 1); // Last used colour.

    string ActiveColor = "_Tint";


    MeshRenderer MR;
    bool LastState = false;
    bool Replaced = true;

    Shader OriginalShader;
    Shader CustomShader;

    ShaderHistory SH;

    // Use this for initialization
    void Start()
    {
        var TintedMat = (Material)Resources.Load("Materials/Tinted");
        CustomShader = TintedMat.shader;

        GameObject[] O = Identity.GetObjectsUnder(gameObject);

        if (AvgValue == float.MinValue)
            AvgValue = (((MaxValue - MinValue) / 2) + MinValue);

        Replaced = true;
        MR =  gameObject.GetComponentInChildren<MeshRenderer>();
        if (MR != null)
        {
            if (MR.material.shader.name.Contains("Standard"))
            {
                ActiveColor = "_Color";
                Replaced = false;
            }
            else
            {
                ShaderHistory.AssignShader(gameObject, TintedMat.shader, this, true, 8, true);
            }
        }
    }

    /// <summary>
    /// Apply the tint shader and the current colour when enabled.
    /// </summary>
    void OnEnable()
    {
        LastChange = -1;
                
        if (Replaced)
        {
            if (CustomShader == null)
            {
                var TintedMat = (Material)Resources.Load("Materials/Tinted");
                CustomShader = TintedMat.shader;
            }
            ShaderHistory.AssignShader(gameObject, CustomShader, this, true, 1, true);
            SH = gameObject.GetComponent<ShaderHistory>();
        }

        ShaderHistory.AssignColour(gameObject, CalcColour(), this, 8, true);
    }

    private Color CalcColour()
    {

        if (Value <= AvgValue)
        {
            if (MinValue == AvgValue)
                return ColourAvg;

            float Factor = (Value - MinValue) / Mathf.Abs(AvgValue - MinValue);
            return Color.Lerp(ColourMin, ColourAvg, Factor);
        }

        {
            float Factor = (Value - AvgValue) / (MaxValue - AvgValue);
            return Color.Lerp(ColourAvg, ColourMax, Factor);
        }

    }
    /// <summary>
    /// Reinstate the previous shader unless we've started a new job
    /// </summary>

    void OnDisable()
    {
        LastChange = -1;
        if (Replaced)
        {
            ShaderHistory.Unassign(gameObject, this);
        }
        else
        {
            ShaderHistory.Unassign(gameObject, this);
        }
    }

    void OnDestroy()
    {
        OnDisable();
    }

    /// <summary>
    /// Update colour every tick
    /// </summary>
    void Update()
    {
        if (!ShaderHistory.Instance.IsActive(gameObject, this))
        {
            return;
        }

        {
            Color NewColor = CalcColour();
            if (NewColor.r != LastColor.r || NewColor.g != LastColor.g || NewColor.b != LastColor.b)
            {
                ShaderHistory.AssignColour(gameObject, NewColor, this, 8, true);
                LastColor = NewColor;
            }
        }

    }
}
