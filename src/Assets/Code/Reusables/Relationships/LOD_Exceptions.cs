using UnityEngine;
using System.Collections.Generic;

//keeps chosen objects at full detail: renderers the LOD system switched off are turned back on
//while forced, and put back as they were when released
public class LOD_Exceptions
{
    private Dictionary<GameObject, List<Renderer>> Forced = new Dictionary<GameObject, List<Renderer>>();

    public void Force(GameObject G)
    {
        if (G == null || Forced.ContainsKey(G))
            return;
        List<Renderer> Enabled = new List<Renderer>();
        foreach (Renderer R in G.GetComponentsInChildren<Renderer>(true))
        {
            if (!R.enabled)
            {
                R.enabled = true;
                Enabled.Add(R);
            }
        }
        Forced.Add(G, Enabled);
    }

    public void UnForce(GameObject G)
    {
        if (G == null || !Forced.ContainsKey(G))
            return;
        foreach (Renderer R in Forced[G])
        {
            if (R != null)
                R.enabled = false;
        }
        Forced.Remove(G);
    }

    public void Clear()
    {
        foreach (GameObject G in new List<GameObject>(Forced.Keys))
            UnForce(G);
    }
}
