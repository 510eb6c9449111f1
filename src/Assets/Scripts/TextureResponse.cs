/*
 * Follows a shared property and, whenever its value changes to new non-empty text, asks the
 * TextureHub on DataCore for that texture. Update then polls the returned request each frame. Once
 * the texture has loaded, it is set in the TextureName slot of every child renderer's material; if
 * loading failed, a warning is logged instead.
 */
using UnityEngine;

// Shows the image named by a shared property (a server path or address of a texture)
// on the object's materials, loaded through the TextureHub on DataCore.
public class TextureResponse : MonoBehaviour, ISharedPropertyUser
{
    public string Property;
    public string TextureName = "_MainTex";     // Material slot to fill

    private LatePropertyBinding Prop;
    private TextureHub.Request Pending;
    private string Current = string.Empty;

    void Start()
    {
        Prop = InteractionSystem.DependLate(gameObject, this, Property);
        if (Prop.OK)
        {
            PropertyUpdated();
        }
    }

    public void PropertyUpdated()
    {
        if (Prop == null || Prop.Prop == null)
        {
            return;
        }
        string V = Prop.Prop.Value;
        // Repeats of the last requested value are skipped. Current is set before the hub check, so
        // a value that found no hub is not retried.
        if (V == null || V == string.Empty || V == "^" || V == Current)
        {
            return;
        }
        Current = V;

        TextureHub Hub = DataCore.GetCore().GetComponent<TextureHub>();
        if (Hub == null)
        {
            Debug.LogWarning("TextureResponse: no TextureHub to load " + V);
            return;
        }
        // A newer value replaces any pending request, so only the latest one is applied.
        Pending = Hub.GetTexture(V);
    }

    void Update()
    {
        if (Pending == null)
        {
            return;
        }
        switch (Pending.Texture.Loaded)
        {
            case TextureHub.TextureBank.TexStatus.loaded:
                foreach (Renderer R in GetComponentsInChildren<Renderer>())
                {
                    R.material.SetTexture(TextureName, Pending.Texture.Tex);
                }
                ShaderHistory.UpdateBaseMaterials(gameObject, true);
                Pending = null;
                break;
            case TextureHub.TextureBank.TexStatus.failed:
                Debug.LogWarning("TextureResponse: unable to load " + Pending.Name);
                Pending = null;
                break;
        }
    }
}
