/*
 * Prepares scene objects for physics and links them together. AddBaseCollider gives a
 * collider-less object a box collider sized to the combined renderer bounds of it and its
 * qualifying descendants, and adds a kinematic rigidbody unless an Imobile ancestor forbids it.
 * OptimiseRigidBodies walks the Created list and uses IsAssetMobile to decide, collider by
 * collider, whether a kinematic rigidbody is kept or removed. AddRelationshipsToAssets resolves
 * stored ID pairs through IDMapping and Created into paired RelatedTo components, consuming each
 * relation it applies from Relations. MobileBehaviourNames is a shared lookup built lazily on
 * first use.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Depth-first search that is true when some object in the hierarchy has a MeshRenderer, is off
    /// UnfadedLayer and has no Identity. An object that has a MeshRenderer decides its branch
    /// itself, so its children are not searched.
    /// </summary>
    private bool FindMemberMeshRenderer(GameObject G)
    {
        MeshRenderer renderer = G.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            Identity Id = G.GetComponent<Identity>();
            if (G.layer != UnfadedLayer)
            {
                return (Id == null);
            }
            return false;
        }
        foreach (Transform transform in G.transform)
        {
            if (this.FindMemberMeshRenderer(transform.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A renderer on G itself counts whatever its layer or Identity; only descendants go through
    /// the FindMemberMeshRenderer filter.
    /// </summary>
    private bool HasValidMeshRenderers(GameObject G)
    {
        MeshRenderer renderer = G.GetComponent<MeshRenderer>();
        if (renderer)
        {
            return true;
        }
        foreach (Transform transform in G.transform)
        {
            if (this.FindMemberMeshRenderer(transform.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    private void AddBaseCollider(GameObject G)
    {
        if (G.GetComponent<Collider>() == null)
        {
            if (this.HasValidMeshRenderers(G))
            {
                List<GameObject> list = new List<GameObject>();
                StringBuilder builder = new StringBuilder("Preparing " + G.name + "...\r\n");

				// Starts from G's own world-space renderer bounds, or from a zero-size box at G's
				// position when G has no renderer.
				Bounds bounds;
                MeshRenderer renderer = G.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    bounds = new Bounds(renderer.bounds.center, renderer.bounds.size);
                }
                else
                {
                    bounds = new Bounds(G.transform.position, Vector3.zero);
                }
                foreach (Transform transform in G.transform)
                {
                    list.Add(transform.gameObject);
                }
                int num = 0;

                // Iterative walk using the list as a stack, so the last child pushed is visited
                // first.
                while (list.Count > 0)
                {
                    GameObject obj2 = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    var component2 = obj2.GetComponent<Identity>();
                    // A descendant with an Identity and no Redirect is skipped along with its
                    // whole subtree, because it is treated as a separate object.
                    if ((component2 == null) || (component2.Redirect != null))
                    {
                        // Unfaded objects are skipped before their children are pushed, so their
                        // subtree is excluded too.
                        if (obj2.layer == UnfadedLayer)
                        {
                            continue;
                        }
                        MeshRenderer renderer2 = obj2.GetComponent<MeshRenderer>();
                        if (renderer2 != null)
                        {
                            // A zero-size renderer is also skipped with its children, as the
                            // continue comes before they are pushed.
                            if (renderer2.bounds.size.sqrMagnitude == 0f)
                            {
                                continue;
                            }
                            // A zero-width start box is replaced rather than grown, so G's pivot
                            // does not stretch the result. Example: G at the origin with no
                            // renderer and a child of size 2 centred at (10,0,0) gives bounds
                            // centred at 10 with size 2, not a box spanning 0 to 11.
                            if (bounds.size.x == 0f)
                            {
                                bounds = new Bounds(renderer2.bounds.center, renderer2.bounds.size);
                            }
                            else
                            {
                                bounds.Encapsulate(renderer2.bounds);
                            }
                            builder.Append(string.Concat(new object[] { "  Encapsulating ", obj2.name, " @ ", renderer2.bounds, "\r\n" }));
                            num++;
                        }
                        foreach (Transform transform2 in obj2.transform)
                        {
                            list.Add(transform2.gameObject);
                        }
                        continue;
                    }
                    continue;
                }
                BoxCollider collider = G.AddComponent<BoxCollider>();
                // BoxCollider size and center are in G's local space, so the world-space bounds
                // are converted through G's transform.
                collider.size = G.transform.InverseTransformVector(bounds.size);
                collider.center = G.transform.InverseTransformPoint(bounds.center);
                bool flag = true;
                // Walks from G itself up through its parents. An object named "Dynamic Object
                // Base" ends the search, and an Imobile found before it prevents the rigidbody.
                for (Transform transform3 = G.transform; transform3 != null; transform3 = transform3.parent)
                {
                    if (transform3.gameObject.name == "Dynamic Object Base")
                    {
                        break;
                    }
                    if (transform3.gameObject.GetComponent<Imobile>() != null)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    // Kinematic, so the collider follows its transform without being simulated.
                    Rigidbody body = G.AddComponent<Rigidbody>();
                    body.isKinematic = true;
                }
                ShaderHistory.Instance.OrderRendering(G);
            }
        }
    }

	/// <summary>
	/// Adds the "Mobile" tag, creating the Tagged component when it is absent.
	/// </summary>
	public static void MarkAssetMobile(GameObject G)
    {
        Tagged tag = G.GetComponent<Tagged>();
        if (tag == null)
        {
            tag = G.AddComponent<Tagged>();
            tag.Tags = new string[] { "Mobile" };
        }
        else
        {
            // Builds a copy one slot longer. If "Mobile" is already present it returns early, so
            // the tag is never duplicated and the copy is dropped.
            string[] tags = new string[tag.Tags.Length + 1];
            for (int i = 0; i < tag.Tags.Length; i++)
            {
                if (tag.Tags[i] == "Mobile")
                {
                    return;
                }
                tags[i] = tag.Tags[i];
            }
            tags[tag.Tags.Length] = "Mobile";
            tag.Tags = tags;
        }
    }

    /// <summary>
    /// True when G's own Tagged holds "Mobile", or when any MonoBehaviour on G has a type name
    /// mapped to 0 in MobileBehaviourNames. Parents and children are not checked.
    /// </summary>
    private bool IsAssetMobile(GameObject G)
    {
		Tagged component = G.GetComponent<Tagged>();
        if (component != null)
        {
            foreach (string str in component.Tags)
            {
                if (str == "Mobile")
                {
                    return true;
                }
            }
        }
        foreach (var build2 in G.GetComponents<MonoBehaviour>())
        {
            string typeName = build2.GetType().Name;
            if (typeName != null)
            {
                // Built once on the first MonoBehaviour examined and then reused by every later
                // call.
                if (MobileBehaviourNames == null)
                {
                    Dictionary<string, int> dictionary = new Dictionary<string, int>(10) {
                        { "AbsoluteAngle", 0 },
                        { "CylinderMove", 0 },
                        { "CylinderStretch", 0 },
                        { "CylinderStroke", 0 },
                        { "DynamicPath", 0 },
                        { "FollowObjectTransform", 0 },
                        { "FollowPosition", 0 },
                        { "Animator", 0 },
                        { "Lanimator", 0 },
                        { "MechanimAnimate", 0 }
                    };
                    MobileBehaviourNames = dictionary;
                }
                int num;
                if (MobileBehaviourNames.TryGetValue(typeName, out num))
                {
                    // Every listed entry is 0, so any listed type name makes the object mobile.
                    if (num == 0)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For every collider under each created object, a mobile object gets a kinematic rigidbody
    /// with zero mass, and any other object loses its rigidbody so it stays static.
    /// </summary>
    private void OptimiseRigidBodies()
    {
        bool flag = false;
        foreach (ObjectIndex index in this.Created)
        {
            Collider[] componentsInChildren = index.G.GetComponentsInChildren<Collider>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                // Recomputed for each collider, using the collider's own GameObject rather than
                // the created root.
                flag = this.IsAssetMobile(componentsInChildren[i].gameObject);
                Rigidbody component = componentsInChildren[i].GetComponent<Rigidbody>();
                if (flag)
                {
                    if (component == null)
                    {
                        component = componentsInChildren[i].gameObject.AddComponent<Rigidbody>();
                    }
                    component.mass = 0f;
                    component.isKinematic = true;
                }
                else if (component != null)
                {
                    UnityEngine.Object.Destroy(component);
                }
            }
        }
    }

    /// <summary>
    /// Removes five binding and animation component types from G and, recursively, from every
    /// descendant. Destroy is deferred, so the components remain until the end of the frame.
    /// </summary>
    private void StripSuspectBehaviours(GameObject G)
    {
        foreach (BindingResponse response in G.GetComponents<BindingResponse>())
        {
            UnityEngine.Object.Destroy(response);
        }
        foreach (AbsoluteAngle angle in G.GetComponents<AbsoluteAngle>())
        {
            UnityEngine.Object.Destroy(angle);
        }
        foreach (MechanimAnimate animate in G.GetComponents<MechanimAnimate>())
        {
            UnityEngine.Object.Destroy(animate);
        }
        foreach (RotationBindingCombined combined in G.GetComponents<RotationBindingCombined>())
        {
            UnityEngine.Object.Destroy(combined);
        }
        foreach (PositionBindingCombined combined2 in G.GetComponents<PositionBindingCombined>())
        {
            UnityEngine.Object.Destroy(combined2);
        }
        foreach (Transform transform in G.transform)
        {
            this.StripSuspectBehaviours(transform.gameObject);
        }
    }

    private void AddRelationshipsToAssets()
    {
        // IDs of relationship types named "Model". Relations of these types are neither applied
        // nor removed.
        List<int> list = new List<int>();
        foreach (RelationInfo info in this.Relationships)
        {
            if (info.Name == "Model")
            {
                list.Add(info.ID);
            }
        }
        RelInfo info2 = null;
        // Iterates backwards so that RemoveAt(i) never shifts an entry that has not yet been
        // visited.
        for (int i = this.Relations.Count - 1; i >= 0; i--)
        {
            GameObject obj2 = null;
            GameObject obj3 = null;
            info2 = this.Relations[i];
            if (this.IDMapping.ContainsKey(info2.from))
            {
                obj2 = this.IDMapping[info2.from];
            }
            if (this.IDMapping.ContainsKey(info2.to))
            {
                obj3 = this.IDMapping[info2.to];
            }
            // A match in Created overrides the IDMapping lookup. The loop stops once both ends are
            // found.
            foreach (ObjectIndex index in this.Created)
            {
                if (index.ID == info2.from)
                {
                    obj2 = index.G;
                }
                if (index.ID == info2.to)
                {
                    obj3 = index.G;
                }
                if ((obj2 != null) && (obj3 != null))
                {
                    break;
                }
            }
            // Relations with type 0 are skipped and left in the list.
            if (info2.type == 0)
            {
                continue;
            }
            RelationInfo info3 = null;
            foreach (RelationInfo info4 in this.Relationships)
            {
                if (info4.ID == info2.type)
                {
                    info3 = info4;
                    break;
                }
            }
            if (info3 == null)
            {
                // An unknown type is only logged, and its relation stays in Relations.
                Debug.LogError("ERROR - Relationship Information Not Found For " + info2.type);
            }
            else if (list.Contains(info3.ID))
            {
                continue;
            }
            else if ((obj2 != null) && (obj3 != null))
            {
                // Removed before the duplicate check, so a relation already present on the objects
                // is still consumed.
                this.Relations.RemoveAt(i);
                bool flag = false;
                foreach (RelatedTo to in obj2.GetComponents<RelatedTo>())
                {
                    if ((to.Target == obj3) && (to.Relationship == info3.Name))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    continue;
                }
                // Links the pair in both directions: the "from" object points at the "to" object
                // with Forwards false, and the "to" object points back with Forwards true.
                RelatedTo to2 = obj2.AddComponent<RelatedTo>();
                to2.Target = obj3;
                to2.Relationship = info3.Name;
                to2.Forwards = false;
                to2 = obj3.AddComponent<RelatedTo>();
                to2.Target = obj2;
                to2.Relationship = info3.Name;
                to2.Forwards = true;
                GameObject anchor = null;
                GameObject obj6 = null;
                // GetAnchor is called for both ends with the relationship name, passing true for
                // the "to" object and false for the "from" object.
                anchor = this.GetAnchor(obj3, true, info3.Name);
                obj6 = this.GetAnchor(obj2, false, info3.Name);
            }
            else
            {
                // Relations whose ends cannot be resolved are only logged and stay in Relations.
                Debug.Log("  Coundn't Find GameObjects For A Relationship Between " + info2.from + " and " + info2.to);
            }
        }
    }
}
