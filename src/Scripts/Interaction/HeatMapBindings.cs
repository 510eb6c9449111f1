/*
 * Copies shared property values into named heat map layers. Each binding links a property, looked
 * up at Start, to a layer name. Property updates only set a flag, and the layers are refreshed in
 * the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HeatMapBinding {

    public string HeatMapName = string.Empty;
    public string PropertyName = string.Empty;
    public SharedProperty Var;
}

public class HeapMapPropertyBinding : MonoBehaviour, ISharedPropertyUser {

    private bool ChangesDetected = false;
    public List<HeatMapBinding> Bindings = new List<HeatMapBinding>();
    public HeatMapColours Map;
 
    void Start() {
        for (int i = 0; i < Bindings.Count;i++)
        {
            Bindings[i].Var = InteractionSystem.Depend(gameObject, this, Bindings[i].PropertyName);
        }

        UpdateAll();
    }

    void Update() {
        if (ChangesDetected) {
            UpdateAll();
            ChangesDetected = false;
        }
    }

    public void PropertyUpdated() {
        // Only sets a flag, so several updates within one frame cause a single refresh.
        ChangesDetected = true;
    }

    private void UpdateAll() {
        foreach (HeatMapBinding b in Bindings)
        {
            foreach (HeatMapLayer l in Map.Points)
            {
                // Only the first layer with a matching name receives the value.
                if (l.Name==b.HeatMapName)
                {
                    // The property's text value must parse as a float.
                    l.Value = float.Parse(b.Var.Value);
                    break;
                }
            }
        }
        // Called once, after every binding has been applied.
        Map.HasChanged();
    }
}
