using UnityEngine;

// Area-of-effect settings of an asset from its ARDI "AOE" property (added by the builders):
// the radius of the zone and whether it is kept out of clusters.
public class ARDIAOEData : MonoBehaviour
{
    public float Radius;
    public bool DontCluster;
}
