/*
 * Holds one isolation point's relationship name and its active, isolated or unknown state.
 */
using UnityEngine;

public class IsolationPoint : MonoBehaviour
{
    public enum IsoStatus { Active, Isolated, Unknown};

    public string Relationship;
    public IsoStatus Status = IsoStatus.Unknown;
}
