using UnityEngine;

/// <summary>
/// Smoothed transitions between animation states (e.g. door opens)
/// </summary>
public class AnimationSpeedResponse : MonoBehaviour
{
    public float speed = 100;
    public float maxspeed = 1;

    Laminator AnimationProvider; // The component animation provider (Laminator - must not be looped or it'll never stop).


    // Use this for initialization
    void Start()
    {
        AnimationProvider = gameObject.GetComponent<Laminator>();
    }

    /// <summary>
    /// Apply the speed
    /// </summary>
    void Update()
    {
        float VSpeed = maxspeed * (speed / 100.0f);
        AnimationProvider.Speed = VSpeed;
    }

    /// <summary>
    /// As script is deactivated, restore the animation to its default position
    /// </summary>
    void OnDisable()
    {
        float RequestedSpeed = maxspeed;
        if (RequestedSpeed > 0)
        {
            AnimationProvider.Perc = 1;
            AnimationProvider.Speed = -RequestedSpeed;
        }
        else
        {
            AnimationProvider.Perc = 0;
            AnimationProvider.Speed = -RequestedSpeed;
        }

    }

    /// <summary>
    /// Starts the animation running at the set speed
    /// </summary>
    void OnEnable()
    {

        if (AnimationProvider == null)
            AnimationProvider = gameObject.GetComponent<Laminator>();

        float VSpeed = maxspeed * (speed / 100.0f);

        if (speed > 0)
        {
            AnimationProvider.Perc = 0;
            AnimationProvider.Speed = VSpeed;
        }
        else
        {
            AnimationProvider.Perc = 1;
            AnimationProvider.Speed = VSpeed;
        }
    }
}
