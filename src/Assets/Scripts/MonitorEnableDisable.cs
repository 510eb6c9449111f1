/*
 * Logs this object's name each time the component is enabled or disabled.
 */
using UnityEngine;

public class EnableMonitor : MonoBehaviour
{
    public void OnEnable()
    {
        Debug.Log(name + " has been enabled");
    }
    public void OnDisable()
    {
        Debug.Log(name + " has been disabled");
    }
}
