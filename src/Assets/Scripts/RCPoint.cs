/*
 * Each frame, casts a ray toward BasePoint that was fixed at Start, and on the first object hit
 * that has an EE_Sequence with a LightIndicator, it sets Delay to 3 and turns the indicator on.
 */
using UnityEngine;

public class RCPoint : MonoBehaviour {

    public GameObject BasePoint;
    private Ray ray = new Ray();
    private RaycastHit rayout = new RaycastHit();

    /// <summary>
    /// The ray is set only once here, so later movement of either object does not change it.
    /// </summary>
    void Start()
    {
        ray.origin = this.transform.position;
        ray.direction = BasePoint.transform.position - this.transform.position;
    }

    void Update()
    {


        if (Physics.Raycast(ray, out rayout))
        {
            EE_Sequence script = rayout.collider.gameObject.GetComponent<EE_Sequence>();


            if (script != null)
            {
                if (script.LightIndicator != null)
                {
                    script.Delay = 3;
                    script.LightIndicator.SetActive(true);

                }
            }
        }
    }
}
