/*
 * Each frame while enabled, this shows or hides a text label and, when a selected object exists,
 * writes the offset from that object to the main camera into it; while disabled the label and its
 * text are left as they are.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayRelativeCoordinates : MonoBehaviour
{
    public bool IsDisplayed;
    public Text TextDisplay;
    public GameObject SelectedObject;
    public bool IsEnabled;

    // Update is called once per frame
    private void Update()
    {
        if (this.IsEnabled)
        {
            // If it should be displayed
            if (this.IsDisplayed)
            {
                if (!this.TextDisplay.gameObject.activeSelf)
                {
                    this.TextDisplay.gameObject.SetActive(true);
                }
                GameObject a = VEMouseUI.GetSelectedObject();
                // With nothing selected, the label keeps whatever text it showed last.
                if (a != null)
                {
                    // The vector points from the object to the camera, so camera (0,2,0) and
                    // object (1,0,0) give (-1,2,0).
                    Vector3 relativecoords = Camera.main.transform.position - a.transform.position;
                    this.TextDisplay.text = "Distance to selected: " + relativecoords;
                }
            }
            else
            {
                if (this.TextDisplay.gameObject.activeSelf)
                {
                    this.TextDisplay.gameObject.SetActive(false);
                }
            }
        }
    }
}
