/*
 * Computes the same blended per-vertex field as HeatMap, then passes each vertex value through the
 * scene's DisplayModeBase found on the DataCore object. It stores the first two returned
 * components in the red and green of the mesh's vertex colours. Start builds the per-vertex layer
 * weights from the layer textures. When OnlyUpdateWhenRequired is set, Update recalculates only
 * after HasChanged or UpdateRequired raises the flag. The original vertex colours are saved in
 * Start and restored in OnDisable.
 */
using UnityEngine;

public class HeatMapColours : DisplayComplexData
{
    public HeatMapLayer[] Points;
    public float Ambient = 0;
    public bool FixedRange;
    public bool AverageAmbient;

    private Mesh Msh;

    public bool OnlyUpdateWhenRequired = false;

    private bool Changed = true;
    /// <summary>
    /// Display mode that converts a blended value to colour coordinates; it is looked up once in
    /// Start.
    /// </summary>
    private DisplayModeBase DM;

    private Color[] BackupValues;

    public void HasChanged()
    {
        Changed = true;
    }

    /// <summary>
    /// The activation hooks required by DisplayComplexData do nothing here, and SetResponseTexture
    /// likewise ignores its texture.
    /// </summary>
    public override void Activate()
    {
    }

    public override void Deactivate()
    {
    }

    public override void SetResponseTexture(Texture2D Tex)
    {
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {
        Msh.colors = BackupValues;
    }

    /// <summary>
    /// Per-vertex layer weights with a final ambient slot, built the same way as in HeatMap.
    /// </summary>
    private class UVSet
    {
        public int Vertex;
        public float[] Layers;

        public void Normalise()
        {
            float Total = 0;
            for (int i = 0; i < Layers.Length; i++)
            {
                Total += Layers[i];
            }
            // The remaining weight goes to the ambient slot so the weights total 1; the multiplier
            // that follows is then 1.
            if (Total != 1)
            {
                Layers[Layers.Length - 1] += 1 - Total;
                Total = 1;
            }

            if (Total != 0)
            {
                float Multiplier = (1 / Total);
                for (int i = 0; i < Layers.Length; i++)
                {
                    Layers[i] *= Multiplier;
                }
            }
        }
    }

    private UVSet[] Vertexes;

    void Start()
    {
        // DataCore.GetCore() must return an object that carries a DisplayModeBase, since Update
        // calls it for every vertex.
        DM = DataCore.GetCore().GetComponent<DisplayModeBase>();

        MeshFilter MF = GetComponent<MeshFilter>();
        Msh = MF.mesh;
        Vertexes = new UVSet[Msh.vertexCount];
        BackupValues = new Color[Msh.vertexCount];
        for (int i = 0; i < Msh.vertexCount; i++)
        {
            UVSet U = new UVSet();
            U.Layers = new float[Points.Length + 1];
            U.Vertex = i;
            Vertexes[i] = U;

            // Colours are saved only when the mesh has them; otherwise OnDisable writes back
            // default colours of the same length.
            if ((Msh.colors != null) && (Msh.colors.Length > 0))
            {
                BackupValues[i] = Msh.colors[i];
            }
        }

        int Layer = -1;
        foreach (HeatMapLayer L in Points)
        {
            Layer++;
            float TexWidth = L.Tex.width;
            float TexHeight = L.Tex.height;

            for (int i = 0; i < Msh.vertexCount; i++)
            {
                // Layer weight is the red channel of the layer texture at the vertex's primary UV.
                Color Val = L.Tex.GetPixel((int)(TexWidth * Msh.uv[i].x), (int)(TexHeight * Msh.uv[i].y));
                Vertexes[i].Layers[Layer] = Val.r;
            }
        }
        for (int i = 0; i < Msh.vertexCount; i++)
        {
            float Total = 0;
            for (int j = 0; j < Points.Length; j++)
            {
                Total += Vertexes[i].Layers[j];
            }
            if (Total < 1)
            {
                // Where the layer weights fall short of 1, ambient takes the remainder.
                Vertexes[i].Layers[Points.Length] = 1 - Total;
            }
            Vertexes[i].Normalise();
        }
    }

    void Update()
    {
        if ((OnlyUpdateWhenRequired) && (!Changed))
        {
            return;
        }

        Changed = false;

        MeshFilter MF = GetComponent<MeshFilter>();
        Msh = MF.mesh;

        float Sum = 0;
        // Minimum and Maximum come from the base type; as in HeatMap, Maximum ends as the maximum
        // minus the minimum.
        Maximum = -500;
        Minimum = 9999;
        for (int i = 0; i < Points.Length; i++)
        {
            if (Points[i].Value < Minimum)
            {
                Minimum = Points[i].Value;
            }
            if (Points[i].Value > Maximum)
            {
                Maximum = Points[i].Value;
            }
            Sum += Points[i].Value;
        }
        if (AverageAmbient)
        {
            // With AverageAmbient set, Ambient becomes the mean of the layer values.
            Ambient = Sum / Points.Length;
        }
        if (Ambient < Minimum)
        {
            Minimum = Ambient;
        }
        if (Ambient > Maximum)
        {
            Maximum = Ambient;
        }
        Maximum -= Minimum;

        Color[] NewValues = new Color[Vertexes.Length];

        int HiX = 0;
        int LoX = 0;
        for (int i = 0; i < Vertexes.Length; i++)
        {
            Sum = 0;
            for (int j = 0; j < Points.Length + 1; j++)
            {
                if (Vertexes[i] == null)
                {
                    continue;
                }
                if (j < Points.Length)
                {
                    if (Vertexes[i].Layers[j] != 0)
                    {
                        Sum += Vertexes[i].Layers[j] * Points[j].Value;
                    }
                }
                else
                {
                    if (Vertexes[i].Layers[j] != 0)
                    {
                        Sum += Vertexes[i].Layers[j] * Ambient;
                    }
                }
            }
            // Scaling is left to DM.CalcValue; only the x and y of its result are kept, in red and
            // green, with blue and alpha set to zero.
            Vector3 XY = DM.CalcValue(Sum);
            NewValues[i] = new Color(XY.x, XY.y, 0, 0);
            if (NewValues[i].r > NewValues[HiX].r)
            {
                HiX = i;
            }
            if (NewValues[i].r < NewValues[LoX].r)
            {
                LoX = i;
            }
        }

        Msh.colors = NewValues;
    }

    /// <summary>
    /// Same effect as HasChanged, reached through the DisplayComplexData interface.
    /// </summary>
    public override void UpdateRequired()
    {
        Changed = true;
    }

    /// <summary>
    /// Fixed range of 0 to 100, independent of the layer values.
    /// </summary>
    public override Vector2 GetRange()
    {
        return (new Vector2(0,100));
    }

}
