/*
 * Shows the Plant Rules object when On is exactly "yes" and hides it otherwise.
 */
using UnityEngine;

public class rulesystem : ScriptStep {

    public string On = "yes";
    private static GameObject cachedRules;
    public rulesystem()
    {
       
    }

    public override void Begin()
    {
        // GameObject.Find skips inactive objects, so once the object is hidden, only the static
        // cache lets a later step find it again.
        GameObject Rules =  GameObject.Find("Plant Rules");
        if(Rules == null)
        {
            Rules = cachedRules;
        }
        else
        {
            cachedRules = Rules;
        }
        if(Rules != null)
        {
            if(On == "yes")
            {
                Rules.active = true;
            }
            else
            {
                Rules.active = false;
            }

        }
        Finished();
    }
}
