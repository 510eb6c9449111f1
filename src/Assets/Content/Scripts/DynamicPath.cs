/*
 * Moves this object along a piecewise-linear path of Points, each keyed by a Percentage. A shared
 * variable drives the movement, with its value scaled into the range 0 to 1 between its Minimum
 * and Maximum. PropertyUpdated turns the variable into a percentage, and SetPosition interpolates
 * position and rotation along the matching segment. Start and Update re-run this and keep retrying
 * the variable lookup while it is null. For history playback, NonTrivialRender builds a child
 * Tracker that draws the recorded values as a trail through GetPosition. NonTrivialComparison then
 * periodically redraws that trail as a two-point line.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DynamicPath : MonoBehaviour, ISharedPropertyUser,INonTrivialHistory {

    /// <summary>
    /// One waypoint: Percentage places it along the path, and Position is either a plain position
    /// or, when RelativeTo is set, an offset combined with RelativeTo's transform.
    /// </summary>
    [Serializable]
    public class Point
    {
        public Vector3 Position = Vector3.zero;
        public float Percentage;
        public GameObject RelativeTo;
        [HideInInspector] public Vector3 LastPos = Vector3.zero;
    };

    public List<Point> Points = new List<Point>();
    public string PropertyName = string.Empty;
    public float Force = 0;
    /// <summary>
    /// Added to the position that SetPosition computes. GetPosition does not add it.
    /// </summary>
    public Vector3 Offset = Vector3.zero;
    /// <summary>
    /// Euler angles, premultiplied onto both connector rotations before the slerp.
    /// </summary>
    public Vector3 ROffset = Vector3.zero;
    private float LastPerc = -999;
    private SharedVariable Var;
    private float LastUpdate = -1;
    public float Perc;

    public bool HandleMovingObjects;

    /// <summary>
    /// Selects the points before (A) and after (B) the segment that supply the rotations. When the
    /// two are equal, the segment's own endpoints are used.
    /// </summary>
    public int ConnectorAOffset = 0;
    public int ConnectorBOffset = 0;

    private GameObject Tracker;
    private int FrameCounter = 0;
    private bool FirstComparison = true;

    public void PropertyUpdated() {
        if (Var == null) {
            Perc = 0;
            SetPosition(0);
            return;
        }

        // Any exception thrown here is swallowed, so the object keeps its last pose.
        try {
            // A value of "^" is treated as the start of the path.
            if (Var.Value == "^") {
                Perc = 0;
            } else {
                // Example: Minimum 0, Maximum 10 and value 2.5 give 0.25. A zero-width range
                // yields NaN or infinity, and SetPosition ignores NaN.
                Perc = (Var.AsFloat - Var.Minimum) / (Var.Maximum - Var.Minimum);
                if (Force != 0) {
                    Perc = Force;
                }
            }
            SetPosition(Perc);
        } catch {
        }
    }

    void Start() {
        LastUpdate = Time.time;
        Var = InteractionSystem.Depend(gameObject, this, PropertyName);
        SetPosition(0);
        LastUpdate = Time.time;
        NonTrivialHistory.Enable(this);

        if (Var != null) {
            PropertyUpdated();
        } else {
            SetPosition(0);
        }

    }

    void Update() {
        if (Var == null) {
            // Retries the lookup every frame until it succeeds and reapplies the position each
            // time.
            Var = InteractionSystem.Depend(gameObject, this, PropertyName);
            PropertyUpdated();
        }

        // LastUpdate is set only in Start, so once a second has passed, this reapplies the
        // variable every frame.
        if (Time.time - LastUpdate > 1) {
            PropertyUpdated();
        }
    }

    private void SetPosition(float P) {
        // Input Validation
        if (Single.IsNaN(P)) {
            return;
        }

        // Find Appropriate Points
        for (int i = 0; i < Points.Count; i++) {
            // Points must be in ascending Percentage order. The first point past P, or the last
            // point, ends the segment, and stepping back one gives its start. With Percentages 0,
            // 0.5, 1 and P = 0.75, i stops at 2 and drops to 1, so Stage = (0.75 - 0.5) / 0.5 =
            // 0.5. An empty list moves nothing.
            if (Points[i].Percentage > P || i == Points.Count - 1) {
                if (i > 0) i--;
                // First Calculate Beginning And Terminus 
                // Translating Into World Space
                Vector3 Terminus;
                // Reached only with a single point, because any later stop has already been
                // stepped back below the last index. This branch uses RelativeTo's position
                // without adding Position.
                if (i == Points.Count - 1) {
                    Terminus = Vector3.zero;
                    if (Points[i].RelativeTo != null) {
                        Terminus = Points[i].RelativeTo.transform.position;
                    } else {
                        Terminus = Points[i].Position;
                    }
                    transform.position = Terminus + Offset;
                    break;
                }

                // Calculate Percentage of Movement in Stage
                float Stage = (P - Points[i].Percentage) / (Points[i + 1].Percentage - Points[i].Percentage);

                // Begin Rotation 
                // NOTE: Only If Identical Connectors
                if (ConnectorAOffset == ConnectorBOffset) {
                    // Rotation changes only when both connector points have a RelativeTo;
                    // otherwise the previous rotation stays. Slerp clamps Stage to the range 0 to
                    // 1.
                    if ((Points[i].RelativeTo != null) && (Points[i + 1].RelativeTo != null)) {
                        Quaternion RotationA = Points[i].RelativeTo.transform.localRotation;
                        Quaternion RotationB = Points[i + 1].RelativeTo.transform.localRotation; 
                        Quaternion R = Quaternion.Euler(ROffset);
                        transform.localRotation = Quaternion.Slerp(R * RotationA, R * RotationB, Stage);
                    }
                } else {
                    // Clamping keeps both indices inside the list, so large offsets reuse the
                    // first or last point.
                    int SelectedOffsetA = i - ConnectorAOffset;
                    if (SelectedOffsetA < 0) {
                        SelectedOffsetA = 0;
                    } 
                    int SelectedOffsetB = i + ConnectorBOffset;
                    if (SelectedOffsetB >= Points.Count) {
                        SelectedOffsetB = Points.Count - 1;
                    }
                    
                    if ((Points[SelectedOffsetA].RelativeTo != null) && (Points[SelectedOffsetB].RelativeTo != null)) {
                        Quaternion RotationA = Points[SelectedOffsetA].RelativeTo.transform.localRotation;
                        Quaternion RotationB = Points[SelectedOffsetB].RelativeTo.transform.localRotation;
                        Quaternion R = Quaternion.Euler(ROffset);
                        transform.localRotation = Quaternion.Slerp(R * RotationA, R * RotationB, Stage);
                    }
                }
                // End Dynamic Rotation System


                // Inject Final Position
                Vector3 PositionA = Points[i].Position;
                Vector3 PositionB = Points[i+1].Position;

                // Position acts as a local offset: it is RelativeTo's world position plus Position
                // passed through RelativeTo's rotation and scale.
                if (Points[i].RelativeTo != null) {
                        PositionA = Points[i].RelativeTo.transform.position;
                        PositionA += Points[i].RelativeTo.transform.TransformVector(Points[i].Position) ;
                } else {
                    PositionA = Points[i].Position;
                }

                // Always true here, because the single-point case has already returned. An end
                // point without RelativeTo keeps its raw Position. The Lerp below clamps Stage, so
                // a P past the last Percentage parks the object on the final point.
                if (Points.Count - 1 != i) {
                        if (Points[i + 1].RelativeTo != null) {
                            PositionB = Points[i + 1].RelativeTo.transform.position;
                            PositionB += Points[i + 1].RelativeTo.transform.TransformVector(Points[i + 1].Position);
                        } else {
                        // Ignored
                    }
                } else {
                    PositionB = PositionA;
                }

                // Project Onto Path
                transform.position = Vector3.Lerp(PositionA, PositionB, Stage) + Offset;


                break;  // Done
            }
        }
        LastPerc = Perc;
    }

    /// <summary>
    /// Lighter variant used for history trails. The segment must satisfy Percentage &lt; P &lt;=
    /// next Percentage, RelativeTo positions are added without rotation or scale, and Offset is not
    /// applied. A P at or below the first Percentage, or above the last, returns the last point's
    /// raw Position. An empty list throws on the index.
    /// </summary>
    private Vector3 GetPosition(float P) {
        
        for (int i = 0; i < Points.Count; i++) {
            if (i < Points.Count - 1 && Points[i].Percentage < P && Points[i + 1].Percentage >= P) {
                float Stage = (P - Points[i].Percentage) / (Points[i + 1].Percentage - Points[i].Percentage);
                Vector3 Start = Points[i].Position;
                Vector3 End = Points[i + 1].Position;
                if (Points[i].RelativeTo != null) {
                    Start+= Points[i].RelativeTo.transform.position;
                }

                if (Points[i + 1].RelativeTo != null) {
                    End += Points[i + 1].RelativeTo.transform.position;
                }

                return Vector3.Lerp(Start, End, Stage);
            }
        }

        LastPerc = Perc;
        return Points[Points.Count - 1].Position;
    }





    //
    //
    // NON TRIVIAL HISTORY RENDERING
    //
    //

    public SharedProperty[] GetNonTrivialProperties() {
        // Var can still be null here if the property lookup has not yet succeeded.
        SharedProperty[] Props = new SharedProperty[1];
        Props[0] = Var;
        return Props;
    }

    public void NonTrivialRender(NTHistoryPackage Package,bool Comparison) {
        // Each render replaces any previous trail.
        if (Tracker != null) {
            // Already Created...
            Destroy(Tracker);
            Tracker = null;
        }

        GameObject G = new GameObject();
        G.name = "Tracker";
        // Identity local transform under this object, so the trail moves with it.
        G.transform.parent = transform;
        G.transform.localPosition = Vector3.zero;
        G.transform.localScale = new Vector3(1, 1, 1);
        G.transform.localRotation = Quaternion.identity;

        
        Tracker = G;

        
        Debug.Log("Loading 3D Tracking Line for Dynamic Path");
        // Only One Channel.
        MovementTraceFromHistory Path = G.AddComponent<MovementTraceFromHistory>();

        Path.ClearPoints();
        Debug.Log("Returned Channels: " + Package.Channels.Count);

        // Add Points To Track...
        Debug.Log("Setting Up Positions");
        float CPerc = 0;
        // Each sample becomes a trail point at its timestamp, placed where the path would put this
        // object for that value. Package must hold at least one channel.
        foreach (ARDIHistoryPlayback.HistoryPoint.HistoryValue X in Package.Channels[0].Samples.Values) {
            CPerc = ((float)X.Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            Vector3 V = GetPosition(CPerc);
            Debug.Log("  Positioning @ " + V + " / " + X.Stamp);
            Path.AddPoint(X.Stamp,V );
        }

        // Force A Beacon Prefab
        if (!Comparison) {
            // Comparison renders get no beacon and no Tracing3D, only the trail.
            Path.BeaconPrefab = DataCore.LoadDefaultPrefab("MotionBeaconPrefab");
        }

        // Force A Material and Regenerate
        Path.TrailMaterial = DataCore.LoadDefaultMaterial("MotionTracker");
        Debug.Log("Setup Complete");

        if ((!Comparison) && (Path.BeaconPrefab == null)) {
            Debug.Log("Failed To Load Beacon Prefab Object, Damnit!");
        }
        // We Need To Find Start/End Points 
        CPerc = ((float)Package.Channels[0].Samples.Values[0].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
        Path.TrackStart = Vector3.zero;
         Path.Regenerate();

        if (!Comparison) {
            Tracing3D Tracer = G.AddComponent<Tracing3D>();
            Tracer.Tracker = Path;
            Tracer.Running = true;
        }

        // Offset Path To Fit On Object
        Vector3 Min = new Vector3(9999, 9999, 9999);
        Vector3 Max = new Vector3(-9999, -9999, -9999);

        // Combined world bounds of all child renderers; with none, the ±9999 seeds remain.
        Renderer[] Rs = gameObject.GetComponentsInChildren<Renderer>();

        foreach (Renderer R in Rs) {
            if (R.bounds.min.x < Min.x) {
                Min.x = R.bounds.min.x;
            }
            if (R.bounds.min.y < Min.y) {
                Min.y = R.bounds.min.y;
            }
            if (R.bounds.min.z < Min.z) {
                Min.z = R.bounds.min.z;
            }

            if (R.bounds.max.x > Max.x) {
                Max.x = R.bounds.max.x;
            } 
            if (R.bounds.max.y > Max.y) {
                Max.y = R.bounds.max.y;
            }
            if (R.bounds.max.z > Max.z) {
                Max.z = R.bounds.max.z;
            }
        }

        // Offset is half the combined size, not its centre, and Scaling is an eighth of the
        // diagonal. For example, a 2×2×1 box gives Offset (1, 1, 0.5) and Scaling 3 / 8 = 0.375.
        Vector3 Opt = (Max - Min) / 2;
        Path.Offset = Opt;
        Path.Scaling = (Max - Min).magnitude / 8;
        FirstComparison = true;
    }

  

    public void OnDestroy() {
        Destroy(Tracker);
    }

    /// <summary>
    /// Removes only the trail; the path object itself is left alone.
    /// </summary>
    public void NonTrivialCancel() {
        Debug.Log("Destroying Non-Trivial Renderer...");
        if (Tracker != null) {
            Debug.Log("Attempting To Destroy Tracker");
            Destroy(Tracker);
            Tracker = null;
        }
    }

    public void NonTrivialComparison(NTHistoryPackage Package) {
        // This allows us to Draw A Line Between States

        // Unit - Frames; UPS 60/SEC --- Refresh@5
        FrameCounter++;

        // FrameCounter counts calls, so the line is rebuilt on every sixth call and the counter
        // then resets.
        if (FrameCounter > 5) {
            // Update Again.
            MovementTraceFromHistory Path = Tracker.GetComponent<MovementTraceFromHistory>();

            Path.Points.Clear();
            Path.ClearPoints();
            float CPerc = ((float)Package.Channels[0].Samples.Values[0].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            // Two points one minute apart draw a line from the first sample's position to the
            // second's.
            Path.AddPoint(DateTime.Now, GetPosition(CPerc));
            CPerc = ((float)Package.Channels[0].Samples.Values[1].Value - Var.Minimum) / (Var.Maximum - Var.Minimum);
            Path.AddPoint(DateTime.Now.AddMinutes(1), GetPosition(CPerc));
            Path.Regenerate();

            FrameCounter = 0;
        }
    }
};
