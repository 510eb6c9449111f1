/*
 * Holds per-marker data on a GameObject: tracker info, marker and asset IDs, XML properties and a
 * flag for secondaries; it has no behaviour.
 */
using UnityEngine;
using System.Xml;

public class MarkerDetail : MonoBehaviour 
{
	public UnifiedMarkerTracking.MarkerInfo Info;
	public int MarkerID;
	public XmlDocument XmlProperties;
	public int AssetID;
	public bool SecondariesAvailable;
}
