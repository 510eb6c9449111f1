/*
 * Fits the environment into the SteamVR play area once tracking comes into range. On the first
 * in-range frame, it takes the smaller of the asset bounds and the environment object bounds. It
 * compares that diagonal with the play area's size and scales the camera's grandparent by the
 * ratio. It then moves the base transform to the bounds' horizontal centre at height zero, records
 * the position and scale in VROriginPoint, and disables itself. If the play area bounds cannot be
 * read, it retries on a later frame.
 */
using UnityEngine;
using Valve.VR;

public class VRRestoreLost : MonoBehaviour {
	private bool InRange;
	public float Height = 10;
	public Vector3 EnvironmentSize;
	public Vector3 EnvironmentMin;
	public bool FlipY;
	public OptimisedEnvBuild Builder;
    private Bounds TotalBounds;
    public bool ApplyDelayedTransform;
    public Vector3 DelayedScale = Vector3.one;
    public Vector3 DelayedPosition = Vector3.zero;

    // Use this for initialization
    void Start () {
		InRange = SteamVR.outOfRange;
	}
	void OnDisable()
	{
		InRange = false;
	}

	// Update is called once per frame
	void Update () {
		if (SteamVR.outOfRange == false)
		{
			if (InRange == false)
			{
				InRange = true;
                var AssetBounds = scriptperspective.GetAssetBounds();
                Debug.Log("Asset Bounds - " + AssetBounds);

                // Asset bounds replace the environment figures only when their diagonal is under
                // half the environment's: assets of 4 against an environment of 10 qualify, but 6
                // does not.
                if (AssetBounds.size.magnitude < EnvironmentSize.magnitude * 0.5f)
                {
                    EnvironmentSize = AssetBounds.size;
                    EnvironmentMin = AssetBounds.center;
                    if (FlipY)
                    {
                        EnvironmentMin += AssetBounds.size;
                    }
                    Debug.Log("VR Scaling Based On Assets, Not Environment - " + AssetBounds);
				}

                HmdQuad_t rect = new HmdQuad_t();
				if (SteamVR_PlayArea.GetBounds(SteamVR_PlayArea.Size.Calibrated, ref rect) == false)
				{
					// Clearing InRange makes the next in-range frame retry the whole fit.
					InRange = false;
					return;
				}

				var f0 = new Vector3(rect.vCorners0.v0, rect.vCorners0.v1, rect.vCorners0.v2);     //TL
				var f1 = new Vector3(rect.vCorners1.v0, rect.vCorners1.v1, rect.vCorners1.v2);     //TR
				var f2 = new Vector3(rect.vCorners2.v0, rect.vCorners2.v1, rect.vCorners2.v2);     //BR
				var f3 = new Vector3(rect.vCorners3.v0, rect.vCorners3.v1, rect.vCorners3.v2);     //BL


				float PlayAreaSize = 0;
				// PlayAreaSize is the larger of two values: the distance of corner 2 from the
				// origin and the distance between corners 1 and 3.
				float diag = (-(new Vector3(rect.vCorners2.v0, rect.vCorners2.v1, rect.vCorners2.v2))).magnitude;
				if (diag > PlayAreaSize) PlayAreaSize = diag;

				diag = ((new Vector3(rect.vCorners1.v0, rect.vCorners1.v1, rect.vCorners1.v2)) - (new Vector3(rect.vCorners3.v0, rect.vCorners3.v1, rect.vCorners3.v2))).magnitude;
				if (diag > PlayAreaSize) PlayAreaSize = diag;

				Debug.Log("VR Tracking Established. Play space size = " + PlayAreaSize + " vs Environment Size of " + EnvironmentSize.magnitude);
				Debug.Log(f0 + " - " + f1 + " - " + f2 + " - " + f3);

                TotalBounds = Builder.GetEnvironmentObjectBounds();
				if (AssetBounds.size.magnitude < TotalBounds.size.magnitude)
				{
                    Debug.Log("Switching to Asset Sizing");
                    TotalBounds = AssetBounds;
				}

                Debug.Log("***************** Environment Bounds: " + TotalBounds.center);
				// A bounds diagonal of 20 and a play area size of 4 give a scale of 5.
				float scale = TotalBounds.size.magnitude / PlayAreaSize;
				float X = TotalBounds.center.x;
				float Y = TotalBounds.center.y * 0.7f;
				float Z = TotalBounds.center.z;
				if (Y == 0)
				{
					Y = 1;
				}
                // This needs VR.Cam to be set with a parent and a grandparent, which VR.EnableVR
                // provides.
                VR.Cam.transform.parent.parent.localScale = new Vector3(scale, scale, scale);
                var target = OptimisedEnvBuild.GetBaseTransform(VR.Cam.transform);
                Y /= 1 * scale;
                target.position = new Vector3(X, 0, Z);
                // A VROriginPoint must sit on this same object.
                GetComponent<VROriginPoint>().OriginPosition = target.position;
                GetComponent<VROriginPoint>().OriginScale = VR.Cam.transform.parent.parent.localScale;
                // Disabling stops Update so the fit runs once, and OnDisable resets InRange.
                this.enabled = false;
                if (ApplyDelayedTransform)
                {
                    this.transform.localScale = DelayedScale;
                    this.transform.position = DelayedPosition;
                }
			}

		}
		else
		{
			InRange = false;
		}
	}
}
