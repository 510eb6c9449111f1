/*
 * Three script steps that scan every loaded GameObject, read its Tagged component and act through
 * the shared FaderSystem. fadeuntagged exempts the objects carrying Tag and fades everything else.
 * fadetag fades only the objects carrying Tag, and unfadetag unfades them. In all three, an object
 * whose Tagged is Immune is added as an exception instead of being matched against Tag, and
 * objects without a Tagged component are skipped.
 */
using UnityEngine;

public class fadeuntagged : ScriptStep
{
    public string Tag;
    private FaderSystem FS;
    public string Amount = "0.05";

    public override void Begin()
    {
        FS = DataCore.GetCore().GetComponent<FaderSystem>();

        // FindObjectsOfType returns only active objects, so inactive ones are never exempted or
        // faded here.
        Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Obj)
        {
            Tagged T = G.GetComponent<Tagged>();
            if (T != null)
            {
                // Immune objects are exempted whatever their tags are.
                if (T.Immune)
                {
                    FS.AddException(G);
                }
                else
                {
                    if (T.IsTagged(Tag))
                    {
                        FS.AddException(G);
                    }
                }
            }
        }

        float F = 0.05f;
        // Example: Amount "0.2" sets DefaultAlpha to 0.2, and AllBut(true) then fades every object
        // not on the exception list.
        F = float.Parse(Amount, System.Globalization.CultureInfo.InvariantCulture);
        FS.DefaultAlpha = F;
        FS.AllBut(true);

        this.Finished();
    }

    void ExceptChildren(GameObject G)
    {

        // Recursion walks the whole subtree, so grandchildren and deeper descendants become
        // exceptions too.
        for (int i = 0; i < G.transform.childCount; i++)
        {
            GameObject g = G.transform.GetChild(i).gameObject;
            FS.AddException(g);
            ExceptChildren(g);
        }
    }
}
public class fadetag : ScriptStep
{
    public string Tag;
    private FaderSystem FS;
    public string Amount = "0.05";


    public override void Begin()
    {
        FS = DataCore.GetCore().GetComponent<FaderSystem>();

        Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Obj)
        {
            Tagged T = G.GetComponent<Tagged>();
            if (T != null)
            {
                if (T.Immune)
                {
                    FS.AddException(G);
                }
                else
                {
                    if (T.IsTagged(Tag))
                    {
                        // The alpha comes from the FaderSystem's current DefaultAlpha.
                        FS.FadeItem(G, FS.DefaultAlpha, false, false, 250);
                    }
                }
            }
        }

        this.Finished();
    }
}

public class unfadetag : ScriptStep
{
    public string Tag;
    private FaderSystem FS;
    public string Amount = "0.05";

    public override void Begin()
    {
        FS = DataCore.GetCore().GetComponent<FaderSystem>();

        Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Obj)
        {
            Tagged T = G.GetComponent<Tagged>();
            if (T != null)
            {
                if (T.Immune)
                {
                    // Immune objects are still registered as exceptions during an unfade.
                    FS.AddException(G);
                }
                else
                {
                    if (T.IsTagged(Tag))
                    {
                        FS.UnFadeItem(G, true);
                    }
                }
            }
        }

        this.Finished();
    }
}
