using System;
using UnityEngine;

/// <summary>
/// This is the laser tool that children can trigger to toggle a laser towards a new specified target.
/// </summary>
public class LaserTool : TrixTool
{
    public GameObject LaserEmitter;
    public GameObject LaserBeam;
    public GameObject LaserPoint;
    public GameObject Target;
    
    public TrixBehaviour TrixBot;
    public DynamicPoint DP;
    
    private Boolean Active;

    private float WorldPerLocal = 1;

	/// <summary>
	/// Enables the asset's tool objects.
	/// </summary>
    public override void FitTool ()
    {
        this.gameObject.transform.GetChild(0).gameObject.SetActive(true);
    }

	/// <summary>
	/// Disables tool's tool objects.
	/// </summary>
    public override void RemoveTool ()
    {
        this.gameObject.transform.GetChild(0).gameObject.SetActive(false);
    }

	/// <summary>
	/// Enables the laser tool.
	/// </summary>
	/// <param name="Focus">The target GameObject.</param>
    public override void EnableTool (GameObject Focus)
    {
        Active = true;
        Target = Focus;
        LaserBeam.SetActive(true);
        LaserPoint.SetActive(true);
        LaserPoint.transform.position = Target.transform.position;

        Bounds localBounds = LaserBeam.GetComponent<MeshRenderer>().bounds;

        WorldPerLocal = LaserBeam.transform.localScale.y/localBounds.size.magnitude;

        base.EnableTool (Focus);
    }

	/// <summary>
	/// Disables the laser tool.
	/// </summary>
    public override void DisableTool ()
    {
        Active = false;
        LaserBeam.SetActive(false);
        LaserPoint.SetActive(false);
        base.DisableTool();
    }

    // Use this for initialization
    void Start ()
    {
        TrixBot = GetComponentInParent<TrixBehaviour>();
        DP = GetComponentInParent<DynamicPoint>();
    }

    // Update is called once per frame
    void Update ()
    {
	    if (TrixBot == null)
        {
            TrixBot = GetComponentInParent<TrixBehaviour>();
            DP = GetComponentInParent<DynamicPoint>();
        }
        else if (Active)
        {
            if ((TrixBot.AnimatorIsPlaying()) || (DP.AnimState < 1))
            {
                LaserBeam.SetActive(false);
                LaserPoint.SetActive(false);
            }
            else
            { 
                LaserBeam.SetActive(true);
                LaserPoint.SetActive(true);
            }
        }

        // Code for pointing the laser at the object
        if (LaserBeam.activeSelf)
        {
            Vector3 offset = LaserBeam.transform.position - Target.transform.position;
            LaserEmitter.transform.LookAt (Target.transform);
            LaserEmitter.transform.rotation *=  Quaternion.Euler(-90, 0, 0);

            LaserPoint.transform.position = Target.transform.position;
            LaserBeam.transform.localScale = new Vector3(1, offset.magnitude * WorldPerLocal, 1);
        }
    }
}
