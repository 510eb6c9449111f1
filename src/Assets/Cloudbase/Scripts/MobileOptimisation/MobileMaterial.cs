/*
 * Swaps desktop materials for mobile ones on a GameObject and every descendant, recursing through
 * child transforms. Each SwapMat pair, set in the inspector, links one desktop material to its
 * mobile replacement by name.
 */
using UnityEngine;

[System.Serializable]
public class SwapMat
{
    public Material Desktop;
    public Material Mobile;
}

public class MobileMaterial : MonoBehaviour
{
    public SwapMat[] Swap;

    void SwapMaterials(GameObject GO)
    {
        if (GO.GetComponent<Renderer>() != null)
        {
            Material[] m = GO.GetComponent<Renderer>().materials;
            for (int x = 0; x < m.Length; x++)
            {
                // Renderer.materials hands back instances whose names end in " (Instance)".
                // Stripping that suffix lets them match the asset name, so "Stone (Instance)"
                // becomes "Stone".
                string name = m[x].name.Replace(" (Instance)", string.Empty);
                foreach(SwapMat S in Swap)
                {
                    // If several pairs match the same name, the last matching pair wins.
                    if (name == S.Desktop.name)
                        m[x] = S.Mobile;
                }
            }
            // The array must be assigned back, because materials returns a copy and editing m
            // alone would not change the renderer.
            GO.GetComponent<Renderer>().materials = m;
        }

        for (int I = 0; I < GO.transform.childCount; I++)
        {
            GameObject C = GO.transform.GetChild(I).gameObject;
            SwapMaterials(C);
        }
    }
   
    void Start()
    {
        
    }
}
