/*
 * Shows one named per-vertex value on meshes produced by the PLY importer. Activate finds the
 * DisplayModeVertexMap whose Property matches and writes each value into the second UV channel of
 * every chunk mesh, at the chunk-local index given by that chunk's BaseVertexMap. It also widens
 * the stored range and swaps every child renderer to MatToUse, keeping the original materials.
 * Deactivate puts those materials back, and UpdateRequired pushes the view range to the shader
 * when it changes. SetResponseTexture and UpdateRequired iterate Rens, which Activate fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaticMeshDataDisplay : DisplayComplexData 
{

	#region Variables

	public string Property ="temperture";
    public Material MatToUse;

	MeshRenderer[] Rens;
	float LastMin;
	float LastMax;

	/// <summary>
	/// Materials each renderer had before the first Activate, used by Deactivate to restore them.
	/// </summary>
	Dictionary<MeshRenderer, Material[]> Originals = new Dictionary<MeshRenderer, Material[]>();

    #endregion

    #region Unity Life

    void Start() 
	{
	}

    void OnDestroy()
    {
        Deactivate();
    }

    #endregion

    public override void Activate() 
	{
		MeshFilter[] Filters = gameObject.GetComponentsInChildren<MeshFilter>();

		if(Rens == null)
			Rens = gameObject.GetComponentsInChildren<MeshRenderer>();

        // The maps are looked up on the first filter found, which for an imported object is the
        // root that carries DisplayModeVertexMaps.
        MeshFilter BaseMeshFilter = Filters[0];

        DisplayModeVertexMaps.DisplayModeVertexMap Mapping = null;
        DisplayModeVertexMaps VertexMaps = BaseMeshFilter.gameObject.GetComponent<DisplayModeVertexMaps>();
        if(VertexMaps != null)
        {
            foreach(DisplayModeVertexMaps.DisplayModeVertexMap map in VertexMaps.Maps)
            {
                if(map.Property == Property)
                {
                    Mapping = map;
                    break;
                }
            }
        }

        // If no maps component or no matching map exists, the first dereference throws inside this
        // try and is logged, and the material swap below still runs.
        try
        {
            foreach (DisplayModeVertexMaps.BaseVertexMap baseVertexMap in VertexMaps.VertexMaps)
            {
                MeshFilter filter = baseVertexMap.GO.GetComponent<MeshFilter>();

                if (filter == null)
                    continue;

                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                {
                    mesh = filter.mesh;
                }

                // Vertices that no value reaches keep (0,0); each filled entry stores the value in
                // x and its own chunk-local index in y.
                Vector2[] uvs = new Vector2[mesh.vertexCount];

                int index = -1;
                int limit = Mapping.Values.Length;
                int MapIndex = 0;
                int Count = 0;

                // Values are indexed by original vertex number, which Mapping turns into this
                // chunk's index, or -1 when the chunk lacks that vertex; e.g. vertex 70000 placed
                // in the second chunk at local 5012 writes uvs[5012].
                foreach (float val in Mapping.Values)
                {
                    float targetvalue = val;
                    index++;
                    if (index >= limit)
                        break;

                    try
                    {
                        MapIndex = baseVertexMap.Mapping[index];

                        if (MapIndex != -1)
                        {
                            uvs[MapIndex] = new Vector2(targetvalue, (float)MapIndex);

                            if (targetvalue > InternalMax)
                                InternalMax = targetvalue;
                            if (targetvalue < InternalMin)
                                InternalMin = targetvalue;

                            Count++;
                        }
                    }
                    catch { }
                }
                Debug.Log("Assigned UV to " + baseVertexMap.GO.name + " - " + Count + " Points Were Assigned.");
                // filter.mesh gives this filter its own mesh instance, so uv2 is written there and
                // not on the shared mesh.
                filter.mesh.uv2 = uvs;
            }
        }
        catch(Exception ex)
        {
            Debug.Log("Exception When Assiging Values - " + ex.Message + " / " + ex.StackTrace);
        }

        foreach (MeshRenderer ren in Rens)
		{
			// Originals are stored only once per renderer, so a second Activate does not record
			// MatToUse as the original.
			if(!Originals.ContainsKey(ren))
				Originals.Add(ren, ren.materials);

			ren.material = MatToUse;
            ShaderHistory.AssignMaterial(ren.gameObject, MatToUse, this, true, 400, false, false);
		}
	}

	public override void Deactivate() 
	{
        if (Rens == null)
            return;

        foreach (MeshRenderer ren in Rens)
        {
            ShaderHistory.Unassign(ren.gameObject, this, false);
            try
            {
                // A renderer with no stored original throws on lookup and is skipped.
                ren.materials = Originals[ren];
            }
            catch { }
		}
	}

	public override void SetResponseTexture(Texture2D Tex) 
	{
        foreach (MeshRenderer meshren in Rens)
			meshren.material.SetTexture("_MainTex", Tex);
	}

	public override void UpdateRequired() 
	{
		// Material floats are set only when the view range changed since the last push; LastMin
		// and LastMax start at 0, so a range of 0 to 0 is never pushed.
		if (LastMin != ViewMinimum || LastMax != ViewMaximum)
		{
			foreach (MeshRenderer meshren in Rens)
			{
				meshren.material.SetFloat("_MinLevel", ViewMinimum);
				meshren.material.SetFloat("_MaxLevel", ViewMaximum);
			}

			LastMin = ViewMinimum;
			LastMax = ViewMaximum;
		}
    }

	public override Vector2 GetRange() 
	{
		return new Vector2(InternalMin, InternalMax);
    }
}
