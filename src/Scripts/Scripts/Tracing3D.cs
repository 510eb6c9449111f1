/*
 * Replays the points recorded by Tracker by moving its Beacon along a Catmull-Rom curve through
 * them, offset by TrackStart, and loops back to the start after the last segment. Update owns the
 * playback state: a CurrentOffset of -1 means not started, and clearing Running resets it so the
 * next run starts from the first segment.
 */
using UnityEngine;

public class Tracing3D : MonoBehaviour
{

    public MovementTraceFromHistory Tracker;

    float BaseOffset = 0.0f;

    float BaseLength = 0.0f;

    float CurrentOffset = -1.0f;

    int CurrentDestination = 1;

    public bool Running = false;

    float TimeScale = 1.0f;

    // Use this for initialization
    void Start()
    {
        CurrentOffset = -1.0f;
        CurrentDestination = 1;

    }

    // Update is called once per frame
    void Update()
    {
        if (Running == false)
        {
            CurrentOffset = -1.0f;
            return;
        }
        if (Tracker.Beacon == null)
        {
            Debug.Log("Skipping - No Beacon Found");
            return;
        }
        if (CurrentOffset == -1.0f)
        {
            Debug.Log("Beginning Run!");
            CurrentOffset = 0.0f;

            CurrentDestination = 1;

            BaseOffset = Tracker.Points[0].TimeOffset;
            BaseLength = Tracker.Points[1].TimeOffset - BaseOffset;
            // Needs at least two points. The first segment always takes 5 s, and later segments
            // take 5 times their recorded gap divided by the first gap; a 2 s first gap gives
            // TimeScale 0.4, so a 4 s gap then lasts 10 s.
            TimeScale = BaseLength / 5.0f;
        }

        CurrentOffset += Time.deltaTime*TimeScale;

        // Fraction of the current segment: 0 at point CurrentDestination-1 and 1 at
        // CurrentDestination.
        float Pos = CurrentOffset / BaseLength;

        if (Pos>1.0f)
        {
            CurrentDestination++;

            if(CurrentDestination>=Tracker.Points.Count)
            {
                CurrentOffset = 0.0f;
                CurrentDestination = 1;
                BaseOffset = Tracker.Points[0].TimeOffset;
                BaseLength = Tracker.Points[1].TimeOffset - BaseOffset;
            }
            else
            {
                CurrentOffset = 0.0f;
                BaseOffset = Tracker.Points[CurrentDestination - 1].TimeOffset;
                BaseLength = Tracker.Points[CurrentDestination].TimeOffset - BaseOffset;

            }

        }

        int Destination = CurrentDestination;

        Vector3 Before;

        Vector3 After;


        // Outer control points for the curve. Past either end, the first or last step is mirrored,
        // so for points (0,0,0) and (1,0,0) the point before the start is (-1,0,0).
        if (Destination < Tracker.Points.Count - 1)
        {
            After = Tracker.Points[Destination + 1].Position;
        }
        else
        {
            After = Tracker.Points[Tracker.Points.Count-1].Position+ ((Tracker.Points[Tracker.Points.Count-1].Position - Tracker.Points[Tracker.Points.Count - 2].Position));
        }

        if (Destination > 1)
        {
            Before = Tracker.Points[Destination - 2].Position;
        }
        else
        {
            Before = Tracker.Points[0].Position+ (Tracker.Points[0].Position - Tracker.Points[1].Position);
        }

        Vector3 Mod = SplineSolver(Before, Tracker.Points[CurrentDestination-1].Position, Tracker.Points[CurrentDestination].Position, After, Pos);

        Tracker.Beacon.transform.position = Mod + Tracker.TrackStart;

    }
    /// <summary>
    /// Uniform Catmull-Rom evaluation per component: t = 0 gives p1 and t = 1 gives p2, while p0
    /// and p3 only shape the tangents.
    /// </summary>
    Vector3 SplineSolver(Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3,float t)
    {
        float XZ, YZ, ZZ = 0.0f;
        float tt = t * t;
        float ttt = tt * t;

        XZ = 0.5f * ((2.0f * p1.x) + (-p0.x + p2.x) * t + (2.0f * p0.x - 5.0f * p1.x + 4.0f * p2.x - p3.x) * tt + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * ttt);
        YZ = 0.5f * ((2.0f * p1.y) + (-p0.y + p2.y) * t + (2.0f * p0.y - 5.0f * p1.y + 4.0f * p2.y - p3.y) * tt + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * ttt);
        ZZ = 0.5f * ((2.0f * p1.z) + (-p0.z + p2.z) * t + (2.0f * p0.z - 5.0f * p1.z + 4.0f * p2.z - p3.z) * tt + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * ttt);

        return new Vector3(XZ, YZ, ZZ);
    }
}
