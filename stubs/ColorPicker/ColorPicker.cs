// Stand-in for HSV-Color-Picker-Unity's ColorPicker: holds the colour as RGB and HSV and raises onValueChanged
// (and onHSVChanged) when it changes. No picker widgets here; the colour is set through CurrentColor or H/S/V.
using UnityEngine;
using UnityEngine.Events;

[System.Serializable] public class ColorChangedEvent : UnityEvent<Color> { }
[System.Serializable] public class HSVChangedEvent : UnityEvent<float, float, float> { }

/// <summary>
/// The colour can be set only through CurrentColor and H, S, V in this stub, unlike the library's
/// ColorPicker, which also has R, G, B and A setters and AssignColor.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    float _hue = 0, _saturation = 0, _brightness = 0;
    float _red = 0, _green = 0, _blue = 0, _alpha = 1;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();
    public HSVChangedEvent onHSVChanged = new HSVChangedEvent();

    public Color CurrentColor
    {
        get { return new Color(_red, _green, _blue, _alpha); }
        set
        {
            if (CurrentColor == value) return;
            _red = value.r; _green = value.g; _blue = value.b; _alpha = value.a;
            Color.RGBToHSV(value, out _hue, out _saturation, out _brightness);
            SendChangedEvent();
        }
    }

    public float H { get { return _hue; } set { if (_hue == value) return; _hue = value; HSVChanged(); SendChangedEvent(); } }
    public float S { get { return _saturation; } set { if (_saturation == value) return; _saturation = value; HSVChanged(); SendChangedEvent(); } }
    public float V { get { return _brightness; } set { if (_brightness == value) return; _brightness = value; HSVChanged(); SendChangedEvent(); } }

    void HSVChanged()
    {
        Color c = Color.HSVToRGB(_hue, _saturation, _brightness);
        _red = c.r; _green = c.g; _blue = c.b;
    }

    void SendChangedEvent()
    {
        onValueChanged.Invoke(CurrentColor);
        onHSVChanged.Invoke(_hue, _saturation, _brightness);
    }
}
