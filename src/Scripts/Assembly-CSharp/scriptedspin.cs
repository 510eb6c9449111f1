/*
 * Spins the object steadily about axis and restores its starting local rotation when destroyed.
 */
using UnityEngine;

public class scriptedspin : MonoBehaviour {
    public bool invert=false;
    public Quaternion Base;
    public float speed=10;
    public Vector3 axis=new Vector3(0, 1, 0);
    // Use this for initialization
    void Start() 
    {
        Base = transform.localRotation;
    }

    // Update is called once per frame
    void Update() 
    {
        // A NaN speed pauses the spin.
        if (float.IsNaN(speed))
        {
            return;
        }

        // Scaling by deltaTime makes speed a rate per second: speed 10 turns 10 degrees each
        // second whatever the frame rate.
        transform.Rotate(axis * speed * Time.deltaTime);
    }
    
    void OnDestroy() 
    {
        transform.localRotation = Base;

    }
}
