using UnityEngine;

/// <summary>
/// Holds the relationship names this marker applies to.
/// </summary>
public class NonReturnPoint : MonoBehaviour
{
    public string[] Relationships;
}
