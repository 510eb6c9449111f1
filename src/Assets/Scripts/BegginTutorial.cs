/*
 * Enables the referenced Scenario if needed, then calls its Initialize.
 */
using UnityEngine;

public class BeginTutorial : MonoBehaviour
{
    public Scenario Tut;
    public void Begin()
    {
        if (!Tut.enabled)
        Tut.enabled = true;

        Tut.Initialize();
    }
}
