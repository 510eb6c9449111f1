/*
 * Holds a GameObject and a SharedVariable for display-mode registration methods whose bodies are
 * empty.
 */
using UnityEngine;

public class ShowPropertyInMode : MonoBehaviour
{
    public GameObject Obj;
    public SharedVariable Property;

    public void RegisterInDisplayMode( )
    {
    }

    public void UnregisterInDisplayMode( )
    {
    }
}
