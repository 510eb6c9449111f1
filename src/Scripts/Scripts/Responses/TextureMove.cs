/*
 * Scrolls a texture offset on this object's MeshRenderer material each frame and restores
 * BaseOffset when the object is destroyed.
 */
using UnityEngine;

public class TextureMove : MonoBehaviour {
	public float speed = 1;
	public Vector2 direction = new Vector2(0, 1);
    public string texname = "_MainTex";
    public Vector2 BaseOffset;
	MeshRenderer MR;
	// Use this for initialization
	public void Init () {
        if (MR == null)
        {
            MR = gameObject.GetComponent<MeshRenderer>();
        }
        // Unless Init runs, OnDestroy restores whatever BaseOffset already held.
        BaseOffset = MR.material.GetTextureOffset(texname);
    }
	// Update is called once per frame
	void Update () {
        if (float.IsNaN(speed)) { return; }
        if (MR == null)
        {
            MR = gameObject.GetComponent<MeshRenderer>();
        }
        // With speed 1 and direction (0,1), the offset rises by 0.5 in V over half a second.
        MR.material.SetTextureOffset(texname, MR.material.GetTextureOffset(texname)+(direction*speed* Time.deltaTime));
	}
	void OnDestroy()
	{
        if (MR == null)
        {
            MR = gameObject.GetComponent<MeshRenderer>();
        }
        MR.material.SetTextureOffset(texname, BaseOffset);
    }
}
