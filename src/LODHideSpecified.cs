using UnityEngine;

public class LODHideSpecified : MonoBehaviour
{
    public GameObject[] ObjectsToHide;
    public GameObject[] ObjectsToExcept;
    public AdvancedLOD.LODItem.HideMode Mode = AdvancedLOD.LODItem.HideMode.hidecontents;
    public AdvancedLOD.LODLevel Level = AdvancedLOD.LODLevel.far;

    void Start()
    {
        // if we are doing an inverse set where the children are hidden instead..
        if (ObjectsToExcept.Length>0)
        {
            // for each child go through and see if they are an exception.. if not, register for LOD..
            int cnt = this.transform.childCount;

            bool Ex;
            for (int i = 0; i < cnt; i++)
            {
                 Ex = false;
                GameObject G = this.transform.GetChild(i).gameObject;
                foreach(GameObject K in ObjectsToExcept)
                {
                    if (G == K)
                        {
                            Ex = true;
                        break;
                        }
                }

                if (Ex)
                    continue;

                AdvancedLOD.RegisterHideContents(G, Mode, (int)Level);

            }

        }
        else
        foreach (GameObject K in ObjectsToHide)
        {
            AdvancedLOD.RegisterHideContents(K, Mode, (int)Level);
        }

        // now that LODs are set, we don't need this..
        Destroy(this); // remove this component from the tree once it has created LODS
    }

}
