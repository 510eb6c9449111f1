/*
 * Forwards pointer enter, exit and click events to the ConnectionEditor, passing this button's
 * RelationshipIndex; each call is skipped when CE is unset.
 */
using UnityEngine;

public class RelationshipButton : MonoBehaviour
{
    public int RelationshipIndex;
    public ConnectionEditor CE;

    public void OnEnter()
    {
        if (CE != null)
            CE.HoverRel(RelationshipIndex);
    }

    public void OnExit()
    {
        if (CE != null)
            CE.UnHoverRel(RelationshipIndex);
    }

    public void OnClick()
    {
        if (CE != null)
            CE.RelSelected(RelationshipIndex);
    }
}
