using UnityEngine;

public class DynamicParent : DynamicBehaviour
{
    public string offset = "2,0,0";
    public string roffset = "0,0,0";
    public string asset = "0";

    private void SwitchToMeshCollider(Transform t)
    {
        // If the object has a Box Collider, map it to an Mesh Collider
        BoxCollider bc = t.gameObject.GetComponent<BoxCollider>();

        if (bc != null)
        {
            Object.Destroy(bc);

            // Already has a mesh collider
            MeshCollider mshc = t.gameObject.GetComponent<MeshCollider>();
            if (mshc != null)
            {
                return;
            }

            // As we have just destroyed the collider,
            // Add in a new, much more detailed Mesh Collider
            try
            {
                MeshCollider mc = t.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = t.gameObject.GetComponent<MeshFilter>().sharedMesh;
            }
            catch
            {
            }
        }

        // Now do the same thing recusively for the next parent..
        if (t.parent != null)
            SwitchToMeshCollider(t.parent);
    }

    public override Created Apply()
    {

        GameObject parentto = GetObjectByARDIID(int.Parse(asset));
        Vector3 pos = ParseVector3(offset);
        Vector3 rot = ParseVector3(roffset);

        ConnectAssets ca = gameObject.AddComponent<ConnectAssets>();
        ca.Offset = pos;
        ca.ROffset = rot;
        ca.ConnectedTo = parentto.transform;

        //Position this object correctly initially...
        gameObject.transform.position = parentto.transform.localToWorldMatrix.MultiplyPoint(pos);
        gameObject.transform.rotation = parentto.transform.rotation * Quaternion.Euler(rot);

        Internals.Add(ca);

        /*
         * Create the Relationship Int_Connected
         * This does not have to be accurate at all, it just needs to be
         * added so that the relationship will exist
         * 
         * We are checking to see if the relationship has been defined already,
         * if it has then skip over it, we are only interested in seeing if the 
         * relationship has been created already.
         * 
         * */
        bool alreadyadded = false;

        ARDIServer server = DataCore.GetCore().GetComponent<ARDIServer>();

        foreach (ARDIServer.Rel r in server.ARDIRelationships)
        {
            if (r.Name == "Int_Connected")
            {
                alreadyadded = true;
                break;
            }
        }

        if (!alreadyadded)
        {
            ARDIServer.Rel newrel = new ARDIServer.Rel();
            newrel.Name = "Int_Connected";
            newrel.Upstream = "Connected From";
            newrel.Downstream = "Is Connected To";
            newrel.Colour = Color.white;
            newrel.ID = -5;

            // add the new relationship
            server.ARDIRelationships.Add(newrel);

            // Define a visual representation of the relationship
            RelationshipDetails rd = DataCore.GetCore().GetComponent<RelationshipDetails>();

            RelDetail relative = new RelDetail();
            relative.Energy = false;
            relative.Name = "Int_Connected";
            relative.Thin = true;
            relative.ID = -5;
            relative.FlowVariables = null;
            relative.Forwards = newrel.Upstream;
            relative.ForwardsString = newrel.Upstream;
            relative.Backwards = newrel.Downstream;
            relative.BackwardsString = newrel.Downstream;
            relative.Colour = Color.white;

            RelDetail[] newlist = new RelDetail[rd.Relationships.Length + 1];

            for (int i = 0; i < rd.Relationships.Length; i++)
            {
                newlist[i] = rd.Relationships[i];
            }

            newlist[newlist.Length - 1] = relative;
            rd.Relationships = newlist;
        }

        /*
         * Create the two asset maps
         * 
         * These relationships will not be added to any other
         * systems, such as save/load.
         * 
         * */


        // Edit the relationships between objects..
        {
            RelatedTo r2 = gameObject.AddComponent<RelatedTo>();
            r2.Target = parentto;
            r2.Relationship = "Int_Connected";
            r2.Forwards = false;

            r2 = parentto.AddComponent<RelatedTo>();
            r2.Target = gameObject;
            r2.Relationship = "Int_Connected";
            r2.Forwards = true;
        }



        // Ensure four dimensions don't cause problems with the mesh collider..
        try
        {
            SwitchToMeshCollider(parentto.transform);
        }
        catch { }



        // Don't allow sliders colliding with this body to force this body to move..

        Internals.Add(parentto.AddComponent<IgnorePosition>());

        ca.Apply();

        return new Created(Internals.ToArray());
    }
}
