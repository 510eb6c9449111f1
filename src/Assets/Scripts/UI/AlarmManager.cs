using UnityEngine;
using System.Collections.Generic;

// The user-visible list of alarms, errors and alerts (on DataCore).
// The list is kept in priority order, highest first.
public class AlarmManager : MonoBehaviour
{
    public List<AlarmDetail> CurrentAlarms = new List<AlarmDetail>();

    // True for the frame in which the list changed.
    public bool AlarmListChanged;

    // Icon per AlarmDetail.AlarmPriority.
    public Texture[] PriorityIcons;

    private static AlarmManager Instance;
    private int ChangedFrame;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (AlarmListChanged && Time.frameCount > ChangedFrame)
            AlarmListChanged = false;
    }

    private static AlarmManager Get()
    {
        if (Instance == null)
            Instance = DataCore.GetCore().GetComponent<AlarmManager>();
        return Instance;
    }

    private void Changed()
    {
        AlarmListChanged = true;
        ChangedFrame = Time.frameCount;
    }

    public Texture[] GetIcon(AlarmDetail A)
    {
        if (PriorityIcons == null || (int)A.Priority >= PriorityIcons.Length || PriorityIcons[(int)A.Priority] == null)
            return null;
        return new Texture[] { PriorityIcons[(int)A.Priority] };
    }

    // Raise an alarm; placed after those of the same or higher priority.
    public static void Alarm(AlarmDetail A)
    {
        AlarmManager AM = Get();
        if (AM.CurrentAlarms.Contains(A))
            return;

        int i = 0;
        while (i < AM.CurrentAlarms.Count && AM.CurrentAlarms[i].Priority >= A.Priority)
            i++;
        AM.CurrentAlarms.Insert(i, A);
        AM.Changed();
    }

    public static void AddError(string Message, Color AlarmColor, bool Log, AlarmDetail.AlarmPriority Priority)
    {
        if (Log)
            Debug.LogWarning(Message);

        AlarmDetail A = new AlarmDetail();
        A.Name = Message;
        A.Comment = string.Empty;
        A.Type = "Error";
        A.Stamp = Time.time;
        A.AlarmColor = AlarmColor;
        A.Priority = Priority;
        A.State = AlarmDetail.AlarmState.Alarm;
        Alarm(A);
    }

    // A passing message to the user.
    public static void AddAlert(string Message)
    {
        Debug.Log(Message);

        AlarmDetail A = new AlarmDetail();
        A.Name = Message;
        A.Comment = string.Empty;
        A.Type = "Alert";
        A.Stamp = Time.time;
        A.AlarmColor = Color.yellow;
        A.Priority = AlarmDetail.AlarmPriority.ErrorMinor;
        A.State = AlarmDetail.AlarmState.Alarm;
        Alarm(A);
    }

    public static void Remove(AlarmDetail A)
    {
        AlarmManager AM = Get();
        if (AM.CurrentAlarms.Remove(A))
            AM.Changed();
    }

    // Remove the alarms of this name ("Name" or "Name on Asset") raised on an object.
    public static void Remove(string Name, GameObject Origin)
    {
        AlarmManager AM = Get();
        for (int i = AM.CurrentAlarms.Count - 1; i >= 0; i--)
        {
            AlarmDetail A = AM.CurrentAlarms[i];
            if (A.Origin == Origin && (A.Name == Name || A.Name.StartsWith(Name + " on ")))
            {
                AM.CurrentAlarms.RemoveAt(i);
                AM.Changed();
            }
        }
    }
}
