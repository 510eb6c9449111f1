/*
 * Unity component holding two public integer fields alongside two parameterless public methods.
 */
using UnityEngine;

public class MeasureOptions : MonoBehaviour
{
    public int Property;
    public int Asset;
    public void PinProperty()
    {

    }

    public void DisplayProperty()
    {

    }
}
