using System;
using UnityEngine;

/// <summary>
/// Performs blinking on our avatars, which gives us a bit of a cartoon.
/// </summary>
public class EyeMovement : MonoBehaviour {

    private Vector3 InitialScale;
    private float LastBlink;
    public float BlinkMaxTiming = 20f; // How longish we're meant to go in between blinks.
    private float BlinkTimer = -1;

    // Use this for initialization
    void Start ()
    {
        InitialScale = transform.localScale;
        
        LastBlink = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Blinking code
        // Check if we recently last blinked, blink if we haven't for a while.
        float RelativeTime = UnityEngine.Random.value * 2 + (Time.time - LastBlink);
        if (RelativeTime > BlinkMaxTiming && BlinkTimer == -1)
        {
            BlinkTimer = (Time.time - (UnityEngine.Random.value - 0.1f));
            transform.localScale = new Vector3(InitialScale.x, InitialScale.y, 0.005f);
            LastBlink = Time.time;
        }

        // Check if we should unblink (because our BlinkTimer is activated and we're over a second since last blink)
        if (BlinkTimer > -1 && (Time.time - BlinkTimer) > 1)
        {
            transform.localScale = InitialScale;
            BlinkTimer = -1;
        }

    }
}
