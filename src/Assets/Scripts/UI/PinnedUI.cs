/*
 * Keeps the list of pinned SharedVariables and draws them as rows cloned from the measurement or
 * enumeration template. AddTag and ToggleTag change the list and rebuild the rows through
 * RefreshList, which first deletes every non-template sibling via EraseList; opening or restoring
 * the panel rebuilds too. While BG is active, Update copies each pin's current value into the Text
 * cached on it during the rebuild. Pinnie is set in Start so scripts such as PinButton reach the
 * panel statically.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class PinnedUI : UITransition 
{
    public GameObject MeasurementButton;
    public GameObject EnumButton;
    public Image AlarmButton;
    public ToggleSet Toggle;
    public static PinnedUI Pinnie;

    public class MyPin
    {
        public enum PinStyle {measurement , enumeration };
        public SharedVariable Var;
        public string LongName;
        public PinStyle Style;
        public Text Txt;

        public Identity ID;
    }
    List<MyPin> Pins = new List<MyPin>();

    public GameObject BG;

    /// <summary>
    /// Walks up from G, itself included, to the nearest object with an Identity; returns null when
    /// no ancestor has one.
    /// </summary>
    Identity GetIdentity(GameObject G)
    {
        Identity I = G.GetComponent<Identity>();
        if(I==null)
        {
            if (G.transform.parent != null)
            {
                return GetIdentity(G.transform.parent.gameObject);
            }
            return null;
        }
        return I;
    }
    /// <summary>
    /// Returns the live list, so changes made by callers affect what is drawn.
    /// </summary>
    public List<MyPin> GetList()
    {
        return Pins;
    }

    /// <summary>
    /// Returns false when Var was pinned and is now removed, true when it is now added.
    /// </summary>
    public bool ToggleTag(SharedVariable Var)
    {
        for(int i=0; i<Pins.Count; i++)
        {
            if(Pins[i].Var == Var)
            {
                Pins.RemoveAt(i);
                RefreshList();
                return false;
            }
        }

        AddTag(Var);
        return true;
    }
    public void AddTag(SharedVariable Var)
    {
        // The group message carries object name and variable name and is sent before the duplicate
        // check.
        if (CollabConnection.Broadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("ADDPIN^" + Var.gameObject.name + "." + Var.Name);
        }

        for (int i = 0; i < Pins.Count; i++)
        {
            if (Pins[i].Var == Var)
            {
                return;
            }
        }
        MyPin Nu = new MyPin();
        Nu.Style = MyPin.PinStyle.measurement;
        // A format starting with '|' selects the enumeration template; anything else is drawn as a
        // measurement.
        if(Var.Format[0] == '|')
        {
            Nu.Style = MyPin.PinStyle.enumeration;
        }
        Nu.Var = Var;
        Nu.LongName = Var.gameObject.name;
        Nu.ID = GetIdentity(Var.gameObject);
        Pins.Add(Nu);

        RefreshList();

        // Only the first pin switches the toggle set to Pins.
        if (Pins.Count == 1)
        {
            Toggle.ToggleTo("Pins");
        }
    }

    public void RefreshList()
    {
        int count = 0;
        int i = 0;
        EraseList();

        Debug.Log("----PREPARING LIST----");

        for (i = 0; i < Pins.Count; i++)
        {
            MyPin MP = Pins[i];
            GameObject ToUse = MeasurementButton;
            if (MP.Style == MyPin.PinStyle.enumeration)
            {
                ToUse = EnumButton;
            }
            GameObject NewMeasurement = GameObject.Instantiate(ToUse);
            // With worldPositionStays false the clone keeps the template's local position, which
            // the row offset below is added to.
            NewMeasurement.transform.SetParent(MeasurementButton.transform.parent, false);

            ARDIServer SV = DataCore.GetCore().GetComponent<ARDIServer>();

            RectTransform DupTransform = NewMeasurement.GetComponent<RectTransform>();
            Text[] ChildText = NewMeasurement.GetComponentsInChildren<Text>();
            foreach (Text Txt in ChildText)
            {
                if (Txt.name == "Name")
                {
                    string Label = MP.Var.Name;
                    string[] Parts = Label.Split('-');
                    // A name like "A-B" shows as "B ( A ) "; names with no dash or several dashes
                    // show unchanged.
                    if (Parts.Length == 2)
                    {
                        Label = Parts[1] + " ( " + Parts[0] + " ) ";
                    }
                    Txt.text = Label;
                    PinButton PB = Txt.gameObject.GetComponent<PinButton>();
                    if (PB != null)
                    {
                        PB.Var = MP.Var;
                    }
                }
                else if (Txt.name == "Location")
                {
                    Txt.text = MP.ID.Name;
                    URLButton URL = Txt.gameObject.GetComponent<URLButton>();
                    if (URL != null)
                    {
                        URL.URL = "+" + MP.ID.ARDIID;
                    }
                }else if (Txt.name == "Value")
                {
                    Txt.text = MP.Var.AsString();
                    // Caching the Text lets Update refresh the value without searching the row
                    // again.
                    Pins[i].Txt = Txt;
                    MP.Txt = Txt;
                    URLButton URL = Txt.gameObject.GetComponent<URLButton>();
                    if (URL != null)
                    {
                        URL.URL = "http://" + SV.WebURL + "/chart/trend/live/" + MP.ID.ARDIID + "/" + SV.GetPropertyFromName(MP.Var.Name).ID;
                    }
                }
            }

            // Rows step down 45 units each, so the third pin sits 90 below the template.
            NewMeasurement.transform.localPosition = new Vector3(0.0f, -count * 45.0f, 0.0f) + NewMeasurement.transform.localPosition;
            NewMeasurement.SetActive(true);
            count++;
        }
	}
    void Update()
    {
        if(BG.activeInHierarchy)
        {
            for(int i=0; i<Pins.Count; i++)
            {
                if(Pins[i].Txt.text!=null)
                {
                    Pins[i].Txt.text = Pins[i].Var.AsString();
                }
            }
        }
    }

    public void View(GameObject GO)
    {
        Identity I = GO.GetComponent<Identity>();
        scriptperspective.Standalone(GO, "auto");
        VEMouseUI SS = Camera.main.GetComponent<VEMouseUI>();
        SS.Select(GO, "Values", true);
    }

    void EraseList()
    {
        int count = MeasurementButton.transform.parent.childCount;
        for (int k = 0; k < count; ++k)
        {
            GameObject cld = MeasurementButton.transform.parent.GetChild(k).gameObject;
            // Both templates are kept so later rebuilds can still clone them.
            if (cld == MeasurementButton)
            {
                continue;
            }
            if(cld == EnumButton)
            {
                continue;
            }
            Destroy(cld);
         }
    }
    /// <summary>
    /// Rows are rebuilt before the base transition, so values are current when the panel appears.
    /// </summary>
    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }
    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

	void Start () 
    {
        Pinnie = this;
	}
}
