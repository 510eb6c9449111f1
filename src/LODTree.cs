/*
 * Walks an object's hierarchy at start and registers it with AdvancedLOD. Children named "LOD_n"
 * become mesh swap tiers on their parent at level 4 - n. Any object with no LOD child anywhere in
 * its subtree is registered to vanish at the far level.
 */
using UnityEngine;

public class LODTree : MonoBehaviour
{
    public LODTree()
    {
    }

    void Start()
    {
        AddToLOD();
    }

    private enum ScanResult { removable, haschild, islod };

    /// <summary>
    /// Returns islod when G has a direct LOD child, haschild when only a deeper descendant does,
    /// and removable otherwise. A childless object is removable and is therefore registered to
    /// vanish.
    /// </summary>
    private ScanResult Scan(GameObject G)
    {
        ScanResult R = ScanResult.removable;

        // scan for LOD nodes in the object
        int cnt = G.transform.childCount;

        for (int i = 0; i < cnt; i++)
        {
            GameObject Tg = G.transform.GetChild(i).gameObject;
            string Nm = Tg.name;

            if (Nm.Length >= 3 && Nm.Substring(0,3)=="LOD")
            {

                    int LODn = 0;
                    string[] arr = Nm.Split('_');
                    string L;

                    try
                    {
                        L = arr[1];
                        LODn = int.Parse(L);
                    }
                    catch
                    {
                        LODn = 0;
                    }

                    R = ScanResult.islod;

                    AdvancedLOD.RegisterSwap(G, Tg, 4 - LODn);
            }
            else
            {
                ScanResult SS = Scan(Tg);
                if (SS != ScanResult.removable)
                {
                    if (R != ScanResult.islod)
                        R = ScanResult.haschild;
                }

            }
        }

        if (R == ScanResult.removable) // there is no valid mesh content or LOD nodes are part of children
        {
            AdvancedLOD.RegisterVanishing(G, (int)AdvancedLOD.LODLevel.far);

        }

        return R;

    }

    private void AddToLOD()
    {
        Scan(this.gameObject);

    }

	void Update ()
    {
    }
}
