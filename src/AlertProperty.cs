/*
 * Turns one shared float property into an edge-triggered alarm. Start binds to the property named
 * by Property. Each PropertyUpdated call tests the current value against ReferenceValue, and
 * against ReferenceValueB for the window modes, using Function. AlarmActive records whether an
 * alarm is up, so AlarmManager.Alarm runs only when the test turns true and AlarmManager.Remove
 * only when it turns false again. PropertyUpdated reads through LP, so Start must have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AlertProperty : MonoBehaviour, ISharedPropertyUser {
    /// <summary>
    /// This value is both the prefix of the raised alarm's name and the name handed to
    /// AlarmManager.Remove.
    /// </summary>
    public string Name = "Alarm";
    /// <summary>
    /// Selects the test in PropertyUpdated. ge and le include ReferenceValue, window_in is
    /// inclusive at both bounds, window_out is its exact complement, and only the window modes read
    /// ReferenceValueB.
    /// </summary>
    public enum ValueComparison
    {
        greater,
        lower,
        ge,
        le,
        equal,
        notequal,
        window_in,
        window_out
    }

    public string Property;
    public float ReferenceValue;
    public float ReferenceValueB;
    public ValueComparison Function;
    LatePropertyBinding LP;
    bool AlarmActive = false;
    /// <summary>
    /// A single detail object, refilled in place each time the alarm is raised.
    /// </summary>
    AlarmDetail Det = new AlarmDetail();

    void Start()
    {
        LP = InteractionSystem.DependLate(gameObject,this,Property);
    }

    public void PropertyUpdated()
    {
        bool Alert = false;

        float Value = LP.Prop.AsFloat;
        // NaN raises the alarm under every Function; without this check the ordered comparisons
        // below would all be false for NaN and stay silent.
        if (Single.IsNaN(Value))
        {
            Alert = true;
        }
        else
        {
            switch (Function)
            {
                case ValueComparison.equal:
                    if (Value == ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.greater:
                    if (Value > ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.lower:
                    if (Value < ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.ge:
                    if (Value >= ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.le:
                    if (Value <= ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.notequal:
                    if (Value != ReferenceValue)
                    {
                        Alert = true;
                    }
                    break;
                // ReferenceValue is the lower bound and ReferenceValueB the upper: with 10 and 20,
                // both 10 and 20 alert here and 9.9 alerts under window_out; with the bounds
                // swapped, no value passes here.
                case ValueComparison.window_in:
                    if ((Value >= ReferenceValue) && (Value <= ReferenceValueB))
                    {
                        Alert = true;
                    }
                    break;
                case ValueComparison.window_out:
                    if ((Value < ReferenceValue) || (Value > ReferenceValueB))
                    {
                        Alert = true;
                    }
                    break;
            }
        }
        
        if (Alert)
        {
            // Raises only on the change from clear to alert, so repeated updates while the value
            // stays in the alert range post nothing more.
            if (!AlarmActive)
            {
                Identity i = gameObject.GetComponent<Identity>();      //Generate an alarm
                if (i == null)
                {
                    Det.Name = Name + " on " + gameObject.name;
                }
                else
                {
                    Det.Name = Name + " on " + i.Name;
                }
                Det.Comment = string.Empty;
                Det.Type = string.Empty;
                Det.Stamp = Time.time;
                Det.Priority = AlarmDetail.AlarmPriority.Critical;
                Det.State = AlarmDetail.AlarmState.Alarm;
                Det.Origin = gameObject;
                Det.Offset = Vector3.zero;
                // World-space offset from the object's pivot to the centre of its renderer bounds;
                // it stays zero when the object has no Renderer.
                if (gameObject.GetComponent<Renderer>()!=null) { Det.Offset = gameObject.GetComponent<Renderer>().bounds.center - gameObject.transform.position; }
                AlarmManager.Alarm(Det);
                AlarmActive = true;
            }
        }
        else
        {
            if (AlarmActive)
            {
                AlarmManager.Remove(Name, gameObject);   //Remove the alarm
                AlarmActive = false;
            }
        }
    }
}
