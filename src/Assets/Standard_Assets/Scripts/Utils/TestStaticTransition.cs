/*
 * On start, for each child filter that has a maps component, copies the values of every map whose
 * Property matches into UV channel 1 of that filter's shared mesh as (value, 0), tracks their min
 * and max, and gives every child renderer MatToUse. Update sends Minimum and Maximum to the
 * materials; LastMin and LastMax are never assigned here, so it sends them every frame while
 * either differs from 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestStaticTransition : MonoBehaviour
{
    #region Variables
    public float Maximum = 100f;
    public float Minimum = 0;
    public string Property ="temperture"; 
    public Material MatToUse;

    MeshRenderer[] Rens;
    float LastMin;
    float LastMax;

    /// <summary>
    /// These start at the opposite float extremes, so the first value read sets both bounds.
    /// </summary>
    public float InternalMax = float.MinValue;
    public float InternalMin = float.MaxValue;
    #endregion
    
    #region Start/Update
    void Start()
    {
        MeshFilter[] Filters = gameObject.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter filter in Filters)
        {
            List<Vector2> uvs = new List<Vector2>();

            DisplayModeVertexMaps VertexMaps = filter.gameObject.GetComponent<DisplayModeVertexMaps>();
            if(VertexMaps != null)
            {
                foreach(DisplayModeVertexMaps.DisplayModeVertexMap map in VertexMaps.Maps)
                {
                    if(map.Property == Property)
                    {
                        foreach(float val in map.Values)
                        {
                            float targetvalue = val;
                            uvs.Add(new Vector2(targetvalue, 0));
                            if(targetvalue > InternalMax)
                                InternalMax = targetvalue;
                            if(targetvalue < InternalMin)
                                InternalMin = targetvalue;
                        }
                    }
                }
            }

            // A filter without a maps component or a matching map gets an empty list; several
            // matching maps append their values one after another.
            filter.sharedMesh.SetUVs(1, uvs);
        }
        Rens = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer ren in Rens)
        {
            ren.material = MatToUse;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (LastMin != Minimum || LastMax != Maximum)
        {
            foreach (MeshRenderer meshren in Rens)
            {
                meshren.material.SetFloat("_MinLevel", Minimum);
                meshren.material.SetFloat("_MaxLevel", Maximum);
            }
        }
    }
    #endregion
}
