/*
 * Holds per-value display settings (name, colour, visibility) and a render mode for a voxel
 * display, and rebuilds the display through VR.Regenerate on request.
 */
using UnityEngine;

[System.Serializable]
public class VoxelDisplaySettings {
	public string Name;
	public int Value;
	public Color32 Colour;
	public bool Visible;
}

public class VoxelDisplay : MonoBehaviour {
	public VoxelDisplaySettings[] Settings;
	
	public enum VoxelDisplayMode {solid=0, interfaceonly};
	
	public VoxelDisplayMode Mode = VoxelDisplayMode.solid;
	
	public bool Bottomless = false;
	
	[HideInInspector]
	public VoxRenderer VR;
	
	public void ForceUpdate () {
		VR.Regenerate();
	}
}
