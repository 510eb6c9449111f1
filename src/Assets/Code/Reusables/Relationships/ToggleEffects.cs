using UnityEngine;

/// <summary>
/// Toggles a set of effects between on and off states.
/// </summary>
public class ToggleEffects : Interaction
{
    /// <summary>
    /// The state of the effects (true = on, false = off)
    /// </summary>
    public bool State = false;
    /// <summary>
    /// The effects to toggle
    /// </summary>
    public MonoBehaviour[] Behaviours;
    /// <summary>
    /// The name to use when the effects are on.
    /// </summary>
    public string OnName = "Turn On";
    /// <summary>
    /// The name to use when the effects are off.
    /// </summary>
    public string OffName = "Turn Off";

    /// <summary>
    /// Interact: Toggle the Effects
    /// </summary>
    /// <param name="I"></param>
    public override void Interact(Interactor I)
    {
        if (!State)
            State = true;
        else
            State = false;
        foreach (MonoBehaviour B in Behaviours)
        {
            B.enabled = State;
        }
        if (!State)
            Name = OnName;
        else
            Name = OffName;
    }
}
