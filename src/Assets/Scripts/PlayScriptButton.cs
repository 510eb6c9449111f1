/*
 * Runs the input field's text as a script on this object, wrapped with a manualfade option and a
 * closing four-second pause.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayScriptButton : MonoBehaviour
{
    ScriptSystem2 Running;
    public InputField Fld;

    public void RunScript()
    {
        string TEXT = Fld.text;
        // Stops the earlier run first, so one press never leaves two scripts from this button
        // playing.
        if (Running!=null)
        {
            Running.Stop();
            Running = null;
        }
        Running = ScriptSystem2.Run(this.gameObject, "<script><option name=\"manualfade\"/>" + TEXT +"<pause Time=\"4\"/></script>", string.Empty);
    }
}
