using System.Collections.Generic;
using UnityEngine;

public class DisplayModeVertexMaps : MonoBehaviour
{
    [HideInInspector]
    public List<DisplayModeVertexMap> Maps = new List<DisplayModeVertexMap>();
    public List<BaseVertexMap> VertexMaps = new List<BaseVertexMap>();

    public class DisplayModeVertexMap
    {
        //The name of the property we are targeting, to be sent to the shader
        public string Property;

        public float[] Values;
    }

    public class BaseVertexMap
    {
        public GameObject GO;
        /// <summary>
        /// Mapping belongs to the object GO.
        /// </summary>
        public int[] Mapping;
    }
}
