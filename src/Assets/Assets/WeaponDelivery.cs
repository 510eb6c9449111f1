/*
 * Lets the player cycle through a list of item prefabs held at an attach point, where index -1
 * means nothing is held. Each switch destroys the held instance and spawns the new one under
 * ConnectionPoint. The new instance is reset to local origin, unit scale and no rotation, then
 * reloaded if it has a GunFire component.
 */
using System;
using UnityEngine;

[Serializable]
public class InventoryItem {
    public string Name;
    public GameObject Prefab;
}

public class WeaponDelivery : MonoBehaviour {
    public InventoryItem[] Items;
    public Transform ConnectionPoint;

    public GameObject Current;
    /// <summary>
    /// Ranges from -1 to Items.Length-1, with -1 meaning empty hands.
    /// </summary>
    int ItemID = -1;
    public int SelectedItem = -1;

	// Use this for initialization
	void Start () {
		
	}
	
    /// <summary>
    /// With 3 items, repeated calls give -1, 0, 1, 2, -1, so the empty slot is part of the cycle.
    /// </summary>
    public void NextItem() {
        ItemID++;
        if (ItemID >= Items.Length) {
            ItemID = -1;
        }
        if (ItemID < 0) {
            ItemID = -1;
        }
 
		// The old instance is removed first, so at most one item hangs off ConnectionPoint.
		if (Current!=null) {
            Destroy(Current);
        }
        Current = null;

        if (ItemID != -1) {
		    Current = GameObject.Instantiate(Items[ItemID].Prefab);
            Current.transform.parent = this.ConnectionPoint;
            Current.transform.parent = this.ConnectionPoint;
            Current.transform.localPosition = Vector3.zero;
            Current.transform.localScale = new Vector3(1,1,1);
            Current.transform.localRotation = Quaternion.identity;
            GunFire g = Current.GetComponent<GunFire>();
            if (g != null) {
                g.Reload();
            }
        }
    }

    public void PrevItem() {
        // From empty this wraps to the last index: with 3 items it goes -1, 2, 1, 0, -1, and with
        // no items it stays -1.
        if (ItemID == -1) { ItemID = Items.Length; } else { ItemID --; }
        if (ItemID >= Items.Length) {
            ItemID = Items.Length -1;
        }
        if (ItemID < 0) {
            ItemID = -1;
        }

		if (Current!=null) {
            Destroy(Current);
        }
        Current = null;
       
        if (ItemID != -1) {
		    Current = GameObject.Instantiate(Items[ItemID].Prefab);
            Current.transform.parent = this.ConnectionPoint;
            Current.transform.localPosition = Vector3.zero;
            Current.transform.localScale = new Vector3(1,1,1);
            Current.transform.localRotation = Quaternion.identity;
            GunFire g = Current.GetComponent<GunFire>();
            if (g != null) {
                g.Reload();
            }
        }
    }

    public void Equip(string S) {

    }

	// Update is called once per frame
	void Update () {
        // Only forward cycling is bound to a key.
        if (Input.GetKeyDown(KeyCode.G)) {
            NextItem();
        }
	}

    /// <summary>
    /// Sets the active flag on G and then on every descendant, depth first.
    /// </summary>
    void Activate(GameObject G, bool Mode) {
        G.active = Mode;
        for (int i=0; i < G.transform.childCount; i++) {
            Activate(G.transform.GetChild(i).gameObject, Mode);
        }
    }
}
