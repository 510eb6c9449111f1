/*
 * Holds a public name string on a scene object and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
public class DisplayRegion : MonoBehaviour
{
    public string Name;
}
