/*
 * Records named actions with their parameter strings. The static Action call forwards to the
 * single Instance, which logs each call and appends it to a list in call order.
 */
using System.Collections.Generic;
using UnityEngine;

public class Actioneer : MonoBehaviour
{
    public static Actioneer Instance;

    public class ActionData
    {
        public string Action;
        public string Parameters;
        public ActionData(string A, string B)
        {
            Action = A;
            Parameters = B;
        }
    }

    List<ActionData> Actions = new List<ActionData>();

    /// <summary>
    /// Relies on Instance having been set beforehand, since it is used without a check.
    /// </summary>
    public static void Action(string Action, string Parameters)
    {
        Instance.Acted(Action, Parameters);
    }

    void Acted(string Action, string Parameters)
    {
        Debug.Log("ACTION: <" + Action + " " + Parameters + ">");
        Actions.Add(new ActionData(Action, Parameters));
    }
}
