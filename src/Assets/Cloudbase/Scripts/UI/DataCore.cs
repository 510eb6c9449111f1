/*
 * Gives static access to a shared core GameObject and loads default prefabs and materials from
 * Resources.
 */
using UnityEngine;

public class DataCore : MonoBehaviour
{
    public static GameObject Core;
    public static bool LoadedBaseScene;
    public bool KeepAlive = false;

    public static GameObject LoadDefaultPrefab(string Pth)
    {
        // Pth is relative, so "Chair" loads "Ixvolix/Default/Chair".
        return Resources.Load<GameObject>("Ixvolix/Default/" + Pth);
    }

    public static Material LoadDefaultMaterial(string Pth)
    {
        return Resources.Load<Material>("Ixvolix/Default/" + Pth);
    }

    public static GameObject GetCore()
    {    
        // Lookup runs in order: first the cached Core, then an object named "DataCore", then the
        // main camera's GameObject. Each hit is cached.
        if (Core != null)
            return Core;
        
        GameObject C = GameObject.Find("DataCore");
        if (C != null)
        {
            Core = C;
            return Core;
        }

        try
        {
            // With no MainCamera-tagged camera, Camera.main is null and this line throws. The
            // catch then returns null and leaves Core unset.
            Core = Camera.main.gameObject;
        }catch
        {
            return null;        
        }

        return Core;
    }


	void Start ()
    {
        // Keeps this component's GameObject across scene loads.
        if (KeepAlive)
            DontDestroyOnLoad(this);
	}
}
