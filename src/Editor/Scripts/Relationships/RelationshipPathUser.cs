using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attached to object to tell them what BIM path its linked to.
/// </summary>
public class RelationshipPathUser : MonoBehaviour
{
    /// <summary>
    /// Serializable so entries persist with the object. PathLinkID is a point ID in
    /// RelationshipPathCollection.
    /// </summary>
    [System.Serializable]
    public class Entry
    {
        public enum PathUserType { Incoming, Outgoing };

        public int Relationship;
        public int PathLinkID;
        public PathUserType Direction;
    }

    [HideInInspector]
    public List<Entry> Entries = new List<Entry>();
}
