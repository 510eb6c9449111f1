using System;
using UnityEngine;

// A named viewpoint listed by MapUI (its POI menu guides the viewer to Location); built from server cameras by DynamicEnvBuild
[Serializable]
public class PointsOfInterest
{
	public string Name;
	public Transform[] Location;
}
