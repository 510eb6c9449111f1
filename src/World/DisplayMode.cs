/*
 * Records a renderer's materials at start-up and, when visibility is alternateonly, hides the
 * object through ShaderHistory. The remaining fields are only stored here.
 */
using UnityEngine;

public class DisplayMode : MonoBehaviour {
    public enum Visibility
    {
        always,
        alternateonly,
        normalonly
    }


    public string Name = "Thermal";
    public Material Mat;
    public Material Differential;
    public bool ShowShadows;
    public Visibility Visible;

    public MonoBehaviour[] ActiveBehaviours;
    public bool IncludeChildren;
    [HideInInspector]
    public Material[] Normal;

    /// <summary>
    /// Without a MeshRenderer it logs and returns, leaving Normal unset and skipping the hide;
    /// reading materials gives this renderer its own copies.
    /// </summary>
    private void Start()
    {
        //assumes only one material array available
        MeshRenderer MR = GetComponent<MeshRenderer>();
        if (MR == null)
        {
            Debug.Log("Display Mode has been placed on " + gameObject.name + " with no renderer!");
            return;
        }

        Normal = MR.materials;

        if (Visible == Visibility.alternateonly)
            ShaderHistory.Hide(gameObject, this, true, 50);
    }
}
