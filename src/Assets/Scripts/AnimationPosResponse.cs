using UnityEngine;

// This script waits until the component it is attached to has been enabled, and then animates it to the set amount.

public class AnimationPosResponse : MonoBehaviour
{
    public float amount = 1.0f;

    Laminator AnimationProvider; // The component animation provider (Laminator - must not be looped or it'll never stop).


    // Use this for initialization
    void Start()
    {
        AnimationProvider = gameObject.GetComponent<Laminator>();
    }

    /// <summary>
    /// Apply the set animation position
    /// </summary>
    void Update()
    {
        if (AnimationProvider == null)
            AnimationProvider = gameObject.GetComponent<Laminator>();


        if (AnimationProvider != null)
        {
            AnimationProvider.Perc = (amount/100.0f);
        }
    }

    /// <summary>
    /// As script is deactivated, restore the animation to its default position
    /// </summary>
    void OnDisable()
    {
        if (AnimationProvider != null)
        {
            AnimationProvider.Perc = 0;
        }
    }


    void OnEnable()
    {

        if (AnimationProvider == null)
            AnimationProvider = gameObject.GetComponent<Laminator>();

        AnimationProvider.Perc = (amount/100.0f);
    }
}
