/*
 * Holds an editable list of named points, each with position, rotation and smoothing, for a named
 * relationship, and links each point to its parent by name when the component starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class RelationshipConduit : MonoBehaviour
{   
    [System.Serializable]
    public class ConduitPoint
    {
        public enum ConduitSmoothing {Linear, Smooth};

        public string Name = string.Empty;
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public string ParentName = string.Empty;
        public ConduitSmoothing Smoothing;

        [HideInInspector]
        public ConduitPoint Parent;
    }

    public string Relationship = string.Empty;
    public List<ConduitPoint> Points = new List<ConduitPoint>();

    private void Start()
    {
        // A point naming a missing parent keeps a null Parent; if several points share that name,
        // the last one in the list wins.
        foreach (ConduitPoint Point in Points)
        {
            if (Point.ParentName != string.Empty)
                foreach (ConduitPoint Parent in Points)
                {
                    if (Parent.Name == Point.ParentName) Point.Parent = Parent;
                }
        }
    }
}
