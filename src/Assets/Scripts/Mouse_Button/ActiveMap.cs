using System;
using UnityEngine;

// A floor-plan minimap shown by MapUI: the area it covers (world units from MapUI.Origin) and one texture per level.
// MapUI picks the layer nearest the viewer's height and works out Height from Width and Aspect.
[Serializable]
public class ActiveMap
{
	public enum Mount { Wall, Floor };	// Wall: plan in x/z with levels by height; Floor: plan in x/y

	[Serializable]
	public class MapLayer
	{
		public float LayerDepth;	// Height of this level
		public Texture2D Tex;
	}

	public float Width;
	public float Height;
	public float Aspect = 1f;
	public Mount Orientation = Mount.Wall;
	public MapLayer[] Layers;
	public int ActiveLayer;
}
