using UnityEngine;

public class NotOnMobile : MonoBehaviour
{
    void DestroyAllChildren(GameObject GO)
    {
        for (int I = 0; I < GO.transform.childCount; I++)
        {
            GameObject C = GO.transform.GetChild(I).gameObject;
            DestroyAllChildren(C);
        }

        Destroy(GO);
    }

    void Start()
    {
#if MOBILE_INPUT
        DestroyAllChildren(gameObject);
#endif
    }
}
