using UnityEngine;

// Highlight glow on an object: while Active, a copy of the Highlight material is drawn as an
// extra material layer over the object's renderer, tinted by SetColor (else the material's
// own colour). Destroying the component removes the glow.
public class InteractionBeacon : MonoBehaviour
{
    public Material Highlight;
    public bool Active;

    Color Colour;
    bool Tinted;
    Material Glow;
    Renderer Rend;
    Material[] Original;

    public void SetColor(Color C)
    {
        Colour = C;
        Tinted = true;
        if (Glow != null)
        {
            Glow.color = Colour;
        }
    }

    void Update()
    {
        if (Active && Glow == null)
        {
            Show();
        }
        else if (!Active && Glow != null)
        {
            Hide();
        }
    }

    void Show()
    {
        Rend = GetComponent<Renderer>();
        if (Rend == null || Highlight == null)
        {
            return;
        }
        Original = Rend.sharedMaterials;
        Glow = new Material(Highlight);
        if (Tinted)
        {
            Glow.color = Colour;
        }
        Material[] Mats = new Material[Original.Length + 1];
        Original.CopyTo(Mats, 0);
        Mats[Original.Length] = Glow;
        Rend.sharedMaterials = Mats;
    }

    void Hide()
    {
        if (Rend != null)
        {
            Rend.sharedMaterials = Original;
        }
        Destroy(Glow);
        Glow = null;
    }

    void OnDestroy()
    {
        if (Glow != null)
        {
            Hide();
        }
    }
}
