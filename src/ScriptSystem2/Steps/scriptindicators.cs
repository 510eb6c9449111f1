/*
 * Turns the indicator display on when On is exactly "yes" and off for any other value, then
 * finishes.
 */
using UnityEngine;

public class indicators : ScriptStep {


    DisplayModeBase Bs;
    public string On = "yes";

    public indicators()
    {

       
    }


    public override void Begin()
    {
        if (On == "yes")
        {
            IndicatorVis.On();

        }
        else
        {
            IndicatorVis.Off();
        }
       
     
        Finished();
    }
   
}
