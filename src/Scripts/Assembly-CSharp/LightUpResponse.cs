/*
 * Tints the object's material through its _Paint colour, with alpha 1 for on and 0 for off, and
 * blinks when FlashRate is positive. Enabling switches it on and disabling switches it off;
 * LastState and LastChange record the latest switch for Update to time from.
 */
using UnityEngine;

public class LightUpResponse : MonoBehaviour
{
    public float FlashRate;
    public Color Colour=Color.red;

	private float LastChange=-1;
	private bool LastState;
	
    void Start()
    {
        LightOn();
    }
    

    void OnEnable()
    {
		LastChange=-1.0f;
        LightOn();
    }

    void OnDisable()
    {
		LastChange=-1.0f;
        LightOff();
    }


    void LightOn()
    {
		LastState=true;
		LastChange=Time.time;
        MeshRenderer t = gameObject.GetComponent<MeshRenderer>();
        t.material.SetColor("_Paint", new Color(Colour.r, Colour.g, Colour.b, 1));
    }

    void LightOff()
    {
		LastState=false;
		LastChange=Time.time;
        MeshRenderer t = gameObject.GetComponent<MeshRenderer>();
        t.material.SetColor("_Paint", new Color(Colour.r, Colour.g, Colour.b, 0));
    }

    void Update()
    {
        if(FlashRate>0)
        {
            // State passes 1 once 1/FlashRate seconds have gone by since the last switch. For
            // example, FlashRate 2 toggles about every 0.5 s, so lit and unlit phases each last
            // that long.
            float State=(Time.time-LastChange)*FlashRate;
            if(State>1)
            {
                if(LastState)
                {
                 LightOff();   
                }
                else
                {
                 LightOn();
                }
            }
        }
    }
}
