/*
 * Turns a command and name/value pairs set in the Unity inspector into a script string, then sends
 * it to the collaboration group as a "RUNSCRIPT^" message or runs it locally through
 * ScriptSystem2. Each method calls ScriptQueue.AssembleScript and then, straight away,
 * ScriptQueue.ProcessNext, relying on ProcessNext to return the script that was just assembled.
 * The camera and selection methods build their own fixed parameters instead of using the
 * Parameters list.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ScriptQueueSender : MonoBehaviour
{
    /// <summary>
    /// A single name/value pair, edited in the inspector and split into two parallel arrays before
    /// it is sent.
    /// </summary>
    [System.Serializable]
    public class ScriptParameter
    {
        public string Parameter;
        public string Value;
    }

    public NewUIMode UISelector = null;

    public string Command;

    public List < ScriptParameter > Parameters;

    /// <summary>
    /// Index i in parameters matches index i in values; an empty Parameters list sends the command
    /// with no parameters.
    /// </summary>
    public void BroadcastScript()
    {
        string[] parameters = new string[Parameters.Count];
        string[] values = new string[Parameters.Count];

        for ( int i = 0; i < Parameters.Count; i++ )
        {
            parameters[i] = Parameters[i].Parameter;
            values[i] = Parameters[i].Value;
        }
        Debug.Log("Sending Command: " + Command);
        ScriptQueue.AssembleScript(Command, parameters, values);
        CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + ScriptQueue.ProcessNext() );
    }

    /// <summary>
    /// Same assembly as BroadcastScript, but the script runs only on this client against the
    /// DataCore object, and nothing is broadcast.
    /// </summary>
    public void ProcessScript()
    {
        string[] parameters = new string[Parameters.Count];
        string[] values = new string[Parameters.Count];

        for (int i = 0; i < Parameters.Count; i++)
        {
            parameters[i] = Parameters[i].Parameter;
            values[i] = Parameters[i].Value;
        }
        Debug.Log("Sending Command: " + Command);
        ScriptQueue.AssembleScript(Command, parameters, values);

        ScriptSystem2.Run(DataCore.GetCore(), ScriptQueue.ProcessNext(), string.Empty);

    }

    /// <summary>
    /// Reads the parent of the main camera, which must exist. Numbers are written with the
    /// invariant culture so the decimal separator is always '.'; a position of (1.5, 0, -2) becomes
    /// "1.5,0,-2", and Duration is fixed at 2.
    /// </summary>
    public void BroadcastCurrentCameraLocation()
    {
        string[] parameters = new string[3];
        string[] values = new string[3];

        Vector3 Pos = Camera.main.transform.parent.position;
        Quaternion Rot = Camera.main.transform.parent.rotation;

        parameters[0] = "Position";
        parameters[1] = "QRotation";
        parameters[2] = "Duration";

        values[0] = Pos.x.ToString(CultureInfo.InvariantCulture) + "," + Pos.y.ToString(CultureInfo.InvariantCulture) + "," + Pos.z.ToString(CultureInfo.InvariantCulture);
        values[1] = Rot.x.ToString(CultureInfo.InvariantCulture) + "," + Rot.y.ToString(CultureInfo.InvariantCulture) + "," + Rot.z.ToString(CultureInfo.InvariantCulture) + "," + Rot.w.ToString(CultureInfo.InvariantCulture);
        values[2] = "2";

        ScriptQueue.AssembleScript("updatecamera", parameters, values);
        CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + ScriptQueue.ProcessNext());
    }

    /// <summary>
    /// Sends Command with a Target that is the slash-separated path of the selected object; it does
    /// nothing when UISelector is null.
    /// </summary>
    public void BroadcastFromUISelection()
    {
        if (UISelector != null)
        {
            string[] parameters = new string[1];
            string[] values = new string[1];

            Transform T = UISelector.Ident.gameObject.transform;

            Transform R = T.root;
            string ID = T.gameObject.name;

            // Each pass prepends the parent's name, so Door under Room under Building becomes
            // "Building/Room/Door".
            while (T != R)
            {
                T = T.parent;
                ID = T.gameObject.name + "/" + ID;
            }

            parameters[0] = "Target";
            values[0] = ID;

            ScriptQueue.AssembleScript(Command, parameters, values);
            CollabConnection.Instance.BroadcastToGroup("RUNSCRIPT^" + ScriptQueue.ProcessNext());
        }
    }

    public void ToggleBroadcasting()
    {
        CollabConnection.Instance.IsBroadcasting = !CollabConnection.Instance.IsBroadcasting;
    }
}
