/*
 * Resolves which asset a selected GameObject belongs to and loads that asset's property names for
 * display. SetActiveAsset finds an Identity on the object or its ancestors. When the resolved
 * ARDIID differs from the stored AssetID, it stores the new ID and calls LoadDetails, which asks
 * ARDIServer for asset/info with NewInfo as the callback. NewInfo rebuilds the lists and
 * dictionaries from the XML reply, then has ListToUpdate rebuild its buttons from them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class AssetBindingDetails : MonoBehaviour
{
    /// <summary>
    /// Decimal string of the current asset's ARDIID, or empty when no Identity was found;
    /// SetActiveAsset compares against it to skip reloading the same asset.
    /// </summary>
    public string AssetID;
    public List<string> Properties;
    public List<string> ChildAssets;
    public BehaviourTreeList ListToUpdate;
    public Dictionary<string, GameObject> AssetLinks = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> AssetProperties = new Dictionary<string, GameObject>();

    GameObject G;    

    public void NewInfo(string s)
    {
        // Every collection is replaced with a new instance rather than cleared, so references
        // taken to the old ones keep their old contents.
        Properties = new List<string>();
        ChildAssets = new List<string>();
        AssetLinks = new Dictionary<string, GameObject>();
        AssetProperties = new Dictionary<string, GameObject>();
        XmlDocument doc = new XmlDocument();
        // With no resolver, the parser does not fetch external resources that the reply refers to.
        doc.XmlResolver = null;
        doc.LoadXml(s);
        XmlNodeList propNodes = doc.GetElementsByTagName("property");
        string PropName = string.Empty, PropID = string.Empty, PropType = string.Empty;
        // Each property element must carry name, id and type attributes, since a missing one makes
        // the indexer return null and the Value access throw; only the name is kept.
        foreach (XmlNode n in propNodes)
        {
            PropName = n.Attributes["name"].Value;
            PropID = n.Attributes["id"].Value;
            PropType = n.Attributes["type"].Value;
            Properties.Add(PropName);
        }

        // Runs after parsing so the tree rebuilds from the fresh Properties list.
        ListToUpdate.updateButtons();

    }

    public void SetActiveAsset(GameObject G)
    {
        Identity AssetID = null;
        Identity IDV = G.GetComponent<Identity>();
        // An Identity on the object itself counts only with a positive ARDIID; otherwise the
        // search moves on to the ancestors.
        if ( IDV != null && IDV.ARDIID > 0)
        {
             AssetID = IDV;
        }

        if( AssetID == null )
        {
            Transform Hierarchy = G.transform;
            // Walks up to the root, keeping the latest Identity seen and stopping at the first
            // with a positive ARDIID; if none is positive, the topmost Identity found is used even
            // with a zero or negative ID.
            while (Hierarchy.parent != null)
            {
                Hierarchy = Hierarchy.parent;
                IDV = Hierarchy.gameObject.GetComponent<Identity>();
                if (IDV != null)
                {
                    AssetID = IDV;
                    if (AssetID.ARDIID > 0) break;
                }
            }
        }

        if (AssetID == null)
        {
            this.AssetID = string.Empty;
            Properties = new List<string>();
            ChildAssets = new List<string>();
            AssetLinks = new Dictionary<string, GameObject>();
            AssetProperties = new Dictionary<string, GameObject>();
        }
        else
        if (AssetID.ARDIID.ToString() != this.AssetID)
        {
            this.AssetID = AssetID.ARDIID.ToString();
            G = AssetID.gameObject;
            LoadDetails();
        }
    }


    public void LoadDetails()
    {
        ARDIServer API = DataCore.GetCore().GetComponent<
            ARDIServer>();
        // For AssetID "42" the request path is asset/info?id=42.
        API.CallAPI("asset/info?id=" + AssetID, new ARDIServer.DataCallback(NewInfo));
    }
}
