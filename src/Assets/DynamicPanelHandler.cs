/*
 * Keeps one scene-wide list of UI panels cloned from a template. Start stores the component in the
 * static Instance, and every static method reads it, so none can run before Start. The create
 * methods clone PanelBase beside it and append the clone to Panels. Lookup and removal then work
 * from that list, which stays in creation order.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicPanelHandler : MonoBehaviour
{
    public static DynamicPanelHandler Instance;

    public GameObject PanelBase;
    public List<GameObject> Panels;

    void Start()
    {
        Instance = this;
    }
    
    public static GameObject CreatePanel()
    {
        Debug.Log("Instantiating Panel");
        // The clone shares the template's parent, so it lands in the same UI container, and it is
        // activated so it shows even when the template is kept inactive.
        GameObject panelInstance = GameObject.Instantiate(Instance.PanelBase, Instance.PanelBase.transform.parent);
        panelInstance.SetActive(true);
        Instance.Panels.Add(panelInstance);
        return panelInstance;
    }
    
    public static GameObject CreatePanel(string Name)
    {
        Debug.Log("Instantiating Panel with name: " + Name);
        GameObject panelInstance = GameObject.Instantiate(Instance.PanelBase, Instance.PanelBase.transform.parent);
        panelInstance.name = Name;
        panelInstance.SetActive(true);
        Instance.Panels.Add(panelInstance);
        return panelInstance;
    }

    public static GameObject FindPanelByName(string Name)
    {
        // When names repeat this returns the first match, and it returns null when nothing
        // matches.
        return Instance.Panels.Find(x => x.name == Name);
    }
    public static void RemoveLastPanel()
    {
        if (Instance.Panels.Count > 0)
        {
            GameObject removePanel = Instance.Panels[Instance.Panels.Count - 1];
            Instance.Panels.Remove(removePanel);
            GameObject.Destroy(removePanel);
        }
    }
    public static void RemovePanel(int index)
    {
        if (index > 0)
        {
            if (Instance.Panels.Count > index)
            {
                GameObject removePanel = Instance.Panels[index];
                Instance.Panels.Remove(removePanel);
                GameObject.Destroy(removePanel);
            }
        }
    }
    public static void RemovePanel(GameObject removePanel)
    {
        if (removePanel != null)
        {
            if (Instance.Panels.Contains(removePanel))
            {
                Instance.Panels.Remove(removePanel);
            }
            // The object is destroyed even if it was never tracked in Panels.
            GameObject.Destroy(removePanel);
        }
    }
}
