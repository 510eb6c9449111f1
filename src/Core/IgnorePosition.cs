/*
 * Empty component that adds no data or behaviour to its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class IgnorePosition : MonoBehaviour
{
}
