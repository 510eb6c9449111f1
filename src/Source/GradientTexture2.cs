/*
 * Sets the vertical offset of the main texture from two shared properties. A match on the primary
 * value wins, then a match on the secondary value. Otherwise the offset read at Start is restored.
 */
using UnityEngine;

public class TextureOffset3SResponse : MonoBehaviour, ISharedPropertyUser {
    public string PrimaryProperty;
    public string PrimaryValue;
    public float PrimaryOffset;
    public string SecondaryProperty;
    public string SecondaryValue;
    public float SecondaryOffset;

    SharedProperty Primary;
    SharedProperty Secondary;

    float DefaultOffset;
    // Use this for initialization
    void Start() {
        // Each property is looked up by name and passed this object as the ISharedPropertyUser.
        Primary = InteractionSystem.Depend(gameObject, this, PrimaryProperty);
        Secondary = InteractionSystem.Depend(gameObject, this, SecondaryProperty);

        // The starting y offset is saved before any change so the fallback can restore it.
        DefaultOffset = GetComponent<Renderer>().material.GetTextureOffset("_MainTex").y;
    }

    void SetOffset(float Off) {
        // The horizontal offset is always set to zero.
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, Off));
    }

    public void PropertyUpdated() {
        if (Primary.Value == PrimaryValue) {
            SetOffset(PrimaryOffset);
            return;
        }

        if (Secondary.Value == SecondaryValue) {
            SetOffset(SecondaryOffset);
            return;
        }

        SetOffset(DefaultOffset);
    }
}
