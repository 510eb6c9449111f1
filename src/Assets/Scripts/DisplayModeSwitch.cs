/*
 * Each frame, pressing T flips the DisplayModeBase on the data core between the "Thermal" mode and
 * "None".
 */
using UnityEngine;
using UnityEngine.UI;


public class DisplayModeSwitch : MonoBehaviour
{

    public DisplayModeSwitch()
    {
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
            // Any mode other than "Thermal", including an empty name, switches to "Thermal".
            if (dmb.ModeName == "Thermal")
                dmb.ModeName = "None";
            else
                dmb.ModeName = "Thermal";
        }
    }
}
