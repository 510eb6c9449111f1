using UnityEngine;

// One entry of the alarm list (AlarmManager).
public class AlarmDetail
{
    // Lowest first; the list shows the highest first.
    public enum AlarmPriority
    {
        ErrorMinor,
        ErrorCritical,
        Critical
    }

    public enum AlarmState
    {
        Alarm
    }

    public string Name;
    public string Comment;
    public string Type;
    public float Stamp;                 // Time.time when raised
    public GameObject Origin;           // Asset the alarm is on (null for messages)
    public Vector3 Offset;              // From the origin's position to the alarm point
    public Color AlarmColor = Color.red;
    public AlarmPriority Priority;
    public AlarmState State;
}
