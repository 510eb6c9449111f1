/*
 * Rocks the object's local rotation around its starting rotation, with axis weighting each Euler
 * angle.
 */
using UnityEngine;

public class VibrateResponse : MonoBehaviour
{
    public bool invert = false;
    private float Timing = 0.0f;
    public float speed = 1.0f;
    public float amount = 5.0f;
    public Vector3 axis = new Vector3(0.0f, 1.0f, 0.0f);
    Quaternion BaseRotation = Quaternion.identity;
    // Use this for initialization
    void Start()
    {
        BaseRotation = transform.localRotation;
    }

    // Update is called once per frame
    void Update()
    {

        if(float.IsNaN(Timing))
        {
            Timing = 0.0f;
        }

        Timing += Time.deltaTime* speed;

        // With amount 5, val spans -5 to 5 and the angles span ±25 degrees times axis, applied on
        // top of the base rotation.
        float val = Mathf.PingPong(Timing, 1.0f)* (amount*2) - amount;

        Vector3 Diff = new Vector3(axis.x*val*amount, axis.y * val * amount, axis.z * val * amount);
        transform.localRotation = BaseRotation * Quaternion.Euler(Diff);
    }
}
