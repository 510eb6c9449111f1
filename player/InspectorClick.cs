// A UI button's persistent onClick call as the inspector sets it (a method of a script on the button itself or on a
// named scene object): strings only, so a button the code copies with Instantiate calls its own copy's script.
using UnityEngine;
using UnityEngine.EventSystems;

public class InspectorClick : MonoBehaviour, IPointerClickHandler
{
    public string Target = "", Script = "", Method = "", Arg = "";   // Arg: the call's string argument, if it takes one

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isActiveAndEnabled) return;
        Component c = (Target == "" ? gameObject : Target == ".." ? transform.parent.gameObject : Program.Resolve(Target)).GetComponent(StartScene.Find(Script));
        if (Arg == "") c.GetType().GetMethod(Method, System.Type.EmptyTypes).Invoke(c, null);
        else c.GetType().GetMethod(Method, new[] { typeof(string) }).Invoke(c, new object[] { Arg });
    }
}
