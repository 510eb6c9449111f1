/*
 * Builds a list of buttons, one per alarm held by the AlarmManager on DataCore's core object, by
 * cloning the VMButton template into the template's parent. Update tints AlarmButton red while any
 * alarm exists and grey otherwise. The list is rebuilt when the panel opens or is restored, and
 * after RemoveButton drops an alarm by name. Alms is looked up lazily in each entry point, so
 * these calls work in any order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class AlarmUI : UITransition
{
    public GameObject VMButton;
    public Image AlarmButton;
    AlarmManager Alms;

	/// <summary>
	/// Erases the old clones, then adds one clone per alarm. The first row keeps the template's
	/// position, and each later row sits 46 units lower per index, so the third alarm lands at y =
	/// -92. ObjectsCount and Alarms always hold the same count.
	/// </summary>
	public void RefreshList()
    {
        int ObjectsCount = 0;
        int Alarms = 0;
        EraseList();

        if (Alms == null)
        {
            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
        }

        foreach(AlarmDetail A in Alms.CurrentAlarms)
        {
            GameObject Btn = Instantiate(VMButton);
            Btn.GetComponent<Image>().color = A.AlarmColor;
            // Passing false keeps the template's local layout values rather than its world
            // position.
            Btn.transform.SetParent(VMButton.transform.parent, false);
            RectTransform BtnRT = Btn.GetComponent<RectTransform>();

            Btn.transform.GetChild(0).gameObject.GetComponent<Text>().text = A.Name;
            UIAlarmButton UAB = Btn.GetComponent<UIAlarmButton>();
            UAB.Origin = A.Origin;
            UAB.AlarmRef = A;

            // Only ErrorMinor alarms set TimeOut; other priorities keep whatever value the
            // template carries.
            if (A.Priority == AlarmDetail.AlarmPriority.ErrorMinor) UAB.TimeOut = true;

            Btn.SetActive(true);
            
            if (ObjectsCount != 0)
            {
                float x = BtnRT.anchoredPosition.x;
                BtnRT.anchoredPosition = new Vector2(x, -ObjectsCount * 46);
            }

            ObjectsCount++;
            Alarms++;
        }

        // Beyond four rows the content panel grows by 46 per extra row, so six alarms give a
        // height of 92, and the scroll view snaps back to the top.
        if (Alarms > 4)
        {
            RectTransform ContentPanel = VMButton.transform.parent.gameObject.GetComponent<RectTransform>();
            ContentPanel.sizeDelta =new Vector2(0,  (Alarms - 4) * 46);
            ScrollRect SR = VMButton.transform.parent.parent.GetComponent<ScrollRect>();
            SR.verticalNormalizedPosition = 1;
        }
    }

    void Update()
    {
        if (Alms == null)
        {
            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
        }

        if (Alms.CurrentAlarms.Count > 0)
        {
            AlarmButton.color = new Color(0.8f, 0, 0, 0.8f);
        } else {
            AlarmButton.color = new Color32(133,133,133, 75);
        }
    }

    /// <summary>
    /// Hands the object to scriptperspective.Standalone with "auto", then selects it in the main
    /// camera's VEMouseUI on its "Values" view.
    /// </summary>
    public void View(GameObject GO)
    {
        Identity ID = GO.GetComponent<Identity>();
        scriptperspective.Standalone(GO, "auto");
        VEMouseUI VMUI = Camera.main.GetComponent<VEMouseUI>();
        VMUI.Select(GO, "Values", true);
    }

    void EraseList()
    {
        // Destroy is deferred to the end of the frame, so this forward index loop still visits
        // every child. It keeps the template and the siblings named "Style" and "ModeButton".
        int ChildCount = VMButton.transform.parent.childCount;
        for (int i = 0; i < ChildCount; i++)
        {
            GameObject Obj = VMButton.transform.parent.GetChild(i).gameObject;
            if (Obj != VMButton)
            {
                if (Obj.name != "Style")
                {
                    if (Obj.name != "ModeButton")
                    {
                        Destroy(Obj);
                    }
                }
            }
        }
    }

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

    //Call when a button is pressed.
    public void RemoveButton(string aName)
    {
        // Removes only the first alarm whose Name matches. The break is required because removing
        // from a List inside its foreach would throw on the next step. The list is rebuilt even
        // when nothing matched.
        if (Alms == null)
        {
            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
        }

        if (Alms != null)
        {
            foreach (AlarmDetail ad in Alms.CurrentAlarms)
            {
                if (ad.Name == aName)
                {
                    Alms.CurrentAlarms.Remove(ad);
                    break;
                }
            }
        }

        RefreshList();
    }
}
