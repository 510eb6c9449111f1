/*
 * Shows every listed Image while the pointer is over the element and hides them all again when it
 * leaves, by toggling each Image's enabled flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class VisibleOnMouseOver : MonoBehaviour
{
    public List<Image> Images;
    // Start is called before the first frame update
    void Start()
    {
         
    }

    public void OnMouseEnterUI()
    {
        foreach(Image img in Images)
        {
            img.enabled = true;
        }
    }

    public void OnMouseLeaveUI()
    {
        foreach (Image img in Images)
        {
            img.enabled = false;
        }
    }
}
