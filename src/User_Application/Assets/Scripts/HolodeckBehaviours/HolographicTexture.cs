using UnityEngine;

/// <summary>
/// This moves some UV values around in intervals, giving us some nice dynamism in a material
/// Mostly only used on spinning disks to give us the photon blaster effect used on our characters.
/// </summary>
public class HolographicTexture : MonoBehaviour
{
    private Material Mat;

    // Use this for initialization
    void Start()
    {
        Mat = this.gameObject.GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        Mat.SetFloat("_Movement", Time.time/4 % 1);
    }
}
