using UnityEngine;

/// <summary>
/// This is the behaviour portion that runs on the 3 blaster rings of the rainbow. This rotates the texture underneath to give an appearance of spin.
/// </summary>
/// <seealso cref="SpinDistortion.shader">Uses an offset to distort an underlying texture to smear in a circular motion.</seealso>
public class SpinDistortion : MonoBehaviour
{
    public int TextureIndex;
    MeshRenderer MR;

    // Use this for initialization
    void Start()
    {
        MR = this.gameObject.GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        MR.materials[TextureIndex].SetTextureOffset("_NoiseTex", (new Vector3(Time.time, 0)));
    }
}
