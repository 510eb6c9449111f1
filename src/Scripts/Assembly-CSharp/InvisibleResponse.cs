/*
 * Hides or shows this object through ShaderHistory when the component is enabled or disabled, with
 * Invert choosing which of the two events hides. With Children set, the change spreads down the
 * hierarchy: Identity holders found by a breadth-first walk and the MeshRenderers returned by
 * GetComponentsInChildren are hidden or shown, and colliders and canvases beneath are switched off
 * or on to match. Hides pass Priority, while shows pass fixed values. UpdateVisibility and
 * IncludeChildren rerun the handlers, so changes to the fields take effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvisibleResponse : MonoBehaviour
{
    public bool Invert; //Inverts visibility prior/after events. i.e, should it be hidden before or after event fires?
			   		    //Setting Invert to false and flipping a button, switches the visibility of an object to 'visible'

    public int Priority = 400;
	/// <summary>
	/// When false, only this object is hidden or shown, and colliders and canvases are left
	/// untouched.
	/// </summary>
	public bool Children;			   		    

    /// <summary>
    /// Only true is acted on, so passing false leaves Children as it was. OnEnable is rerun
    /// whatever the real enabled state is, so with Invert false the subtree gets hidden even on a
    /// disabled component.
    /// </summary>
    public void IncludeChildren(bool chld)
    {
        if (chld)
        {
            Children = true;
            OnEnable();
        }
    }

    /// <summary>
    /// Takes the front of the queue, collects its Identity if it has one, and appends its children.
    /// T itself is included and results come in level order. Walking the Transform this way also
    /// reaches inactive children, and it reads only the first Identity on each object.
    /// </summary>
    private Identity[] GetAllIdentities(Transform T)
    {
     	var result = new List<Identity>();
		var queue = new List<Transform>();
		queue.Add(T);
		while (queue.Count > 0)
		{
		    var item = queue[0];
		    var ident = item.gameObject.GetComponent<Identity>();
		    if (ident!=null) { result.Add(ident); }
		    queue.RemoveAt(0);
		    foreach (Transform child in item) { queue.Add(child); }
		}
		return result.ToArray();
    }

    /// <summary>
    /// With Invert set, disabling hides; otherwise it shows. Each subtree branch returns early so
    /// the single-object call after it is skipped.
    /// </summary>
    void OnDisable()
    {
        if (Invert)
        {
            //we need to check if we have to hide all children of this gameobject.
            //check Children
            if (Children)
            {
                Identity[] ditems = GetAllIdentities(gameObject.transform);

                foreach (var ditem in ditems)
                {
                    ShaderHistory.Hide(ditem.gameObject, this, true, Priority);
                }

                MeshRenderer[] rends = gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (MeshRenderer rend in rends)
                {
                    ShaderHistory.Hide(rend.gameObject, this, true, Priority);
                }

                Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

                foreach (Collider col in cols)
                {
                    col.enabled = false;
                }

                Canvas[] cans = gameObject.GetComponentsInChildren<Canvas>();

                foreach (Canvas can in cans)
                {
                    can.enabled = false;
                }
                return;
            }

            ShaderHistory.Hide(gameObject, this, true, Priority);
        }
        else
        {
            if (Children)
            {
                Identity[] ditems = GetAllIdentities(gameObject.transform);

                foreach (var ditem in ditems)
                {
                    // The subtree show uses a fixed 400 here, not Priority.
                    ShaderHistory.Show(ditem.gameObject, this, true, 400);
                }

                MeshRenderer[] rends = gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (MeshRenderer rend in rends)
                {
                    ShaderHistory.Show(rend.gameObject, this, true, 400);
                }


                Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

                foreach (Collider col in cols)
                {
                    col.enabled = true;
                }


                Canvas[] cans = gameObject.GetComponentsInChildren<Canvas>();

                foreach (Canvas can in cans)
                {
                    can.enabled = true;
                }
                return;
            }

            // Passes true as the third argument, where the matching call in OnEnable passes false.
            ShaderHistory.Show(gameObject, this, true, 2);
        }
    }

    /// <summary>
    /// Mirror of OnDisable: with Invert false, enabling hides; with Invert true, it shows.
    /// </summary>
    void OnEnable()
    {
        if (Invert==false)
        {
            if (Children)
            {
                Identity[] ditems = GetAllIdentities(gameObject.transform);

                foreach (var ditem in ditems)
                {
                    ShaderHistory.Hide(ditem.gameObject, this, true, Priority);
                }

                MeshRenderer[] rends = gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (MeshRenderer rend in rends)
                {
                    ShaderHistory.Hide(rend.gameObject, this, true, Priority);
                }

                Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

                foreach (Collider col in cols)
                {
                    col.enabled = false;
                }

                Canvas[] cans = gameObject.GetComponentsInChildren<Canvas>();

                foreach (Canvas can in cans)
                {
                    can.enabled = false;
                }
                return;
            }
            // Only this object is hidden, and false is passed as the third argument, unlike the
            // subtree calls.
            ShaderHistory.Hide(gameObject, this, false, Priority);
        }
        else
        {
            if (Children)
            {
                Identity[] ditems = GetAllIdentities(gameObject.transform);

                foreach (var ditem in ditems)
                {
                    ShaderHistory.Show(ditem.gameObject, this, true, 400);
                }

                MeshRenderer[] rends = gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (MeshRenderer rend in rends)
                {
                    ShaderHistory.Show(rend.gameObject, this, true, 400);
                }

                Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

                foreach (Collider col in cols)
                {
                    col.enabled = true;
                }


                Canvas[] cans = gameObject.GetComponentsInChildren<Canvas>();

                foreach (Canvas can in cans)
                {
                    can.enabled = true;
                }
                return;
            }
            ShaderHistory.Show(gameObject, this, false, 2);

        }
    }

    /// <summary>
    /// Both handlers read Invert and Children at call time, so calling this after changing them
    /// applies the new settings for the current enabled state.
    /// </summary>
    public void UpdateVisibility()
    {
        if (!enabled)
        {
            OnDisable();
        }
        else
        {
            OnEnable();
        }
    }

    void OnStart()
    {
        OnEnable();
    }
}
