/*
 * Counts a delay down by one each frame; while it runs, the Logo's mesh shows only when a ray cast
 * forward from this object first hits the Logo, and once it reaches zero the light indicator
 * switches off and the Logo stays hidden.
 */
using UnityEngine;

public class EE_Sequence : MonoBehaviour
{
    public GameObject LightIndicator;
    public GameObject Logo;
    public int Delay;

    RaycastHit rayout;
    Ray ray = new Ray();

    void Update()
    {
        if (Delay > 0)
        {
            // Counts in frames rather than seconds, because it drops by one on each Update call.
            Delay--;
            if (Delay <= 0)
                LightIndicator.SetActive(false);

            ray.origin = this.transform.position;
            ray.direction = this.transform.forward;
            if (Physics.Raycast(ray, out rayout))
            {
                if (rayout.collider.gameObject == Logo)
                {
                    Logo.GetComponent<MeshRenderer>().enabled = true;
                } else
                {
                    Logo.GetComponent<MeshRenderer>().enabled = false;
                }
            } else {
                Logo.GetComponent<MeshRenderer>().enabled = false;
            }
        }
        else {
            Logo.GetComponent<MeshRenderer>().enabled = false;
        }
    }
}
