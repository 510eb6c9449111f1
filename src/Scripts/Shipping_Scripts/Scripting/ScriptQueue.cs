/*
 * Collects script strings in a list guarded by a mutex and, once per delay interval in Unity's
 * frame update, drains them into a single batch for ScriptSystem2.Run. Producers call AddScript or
 * AssembleScript. ProcessAll pops entries in arrival order through GetNextScript and concatenates
 * them, by default wrapped in script tags. Instance and the list are only set in Start, so the
 * static methods depend on Start having run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

public class ScriptQueue : MonoBehaviour
{
    public List<string> Queue = null;
    public static ScriptQueue Instance = null;
    private Mutex QueueAccess = null;

    /// <summary>
    /// Countdown in seconds. It is reset to MaxDelayTime after each batch, so batches run at most
    /// once every 0.2 seconds by default.
    /// </summary>
    public float DelayTime = 0;
    public float MaxDelayTime = 0.2f;

	// Use this for initialization
	void Start ()
    {
        Instance = this;

        Queue = new List<string>();
        QueueAccess = new Mutex();
	}

    public static void AddScript(string Script)
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.Add(Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
        Debug.Log("New Script arrived into queue: " + Script);
    }

    public static string GetNextScript()
    {
        string Script = null;

        Instance.QueueAccess.WaitOne();
        try {
            // On an empty queue Script stays null, and null is returned.
            if (Instance.Queue.Count > 0)
            {
                Script = Instance.Queue[0];
                Instance.Queue.RemoveAt(0);
            }
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
        return Script;
    }

    public static void RemoveScript(string Script)
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.Remove(Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }

    public static void RemoveScript(int index)
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            Instance.Queue.RemoveAt(index);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }

    public static void AssembleScript(string Command, string[] parameters, string[] values)
    {
        Instance.QueueAccess.WaitOne();
        try
        {
            string Script = "<" + Command + " ";

            // Each parameter becomes name="value" followed by a space. For example, Command
            // "move", parameters {"x"} and values {"3"} give <move x="3" />. values needs at least
            // as many entries as parameters.
            for (int i = 0; i < parameters.Length; i++) Script += parameters[i] + "=\"" + values[i] + "\" ";

            Script += "/>";

            Instance.Queue.Add(Script);
            Debug.Log("New Script arrived into queue: " + Script);
        }
        finally
        {
            Instance.QueueAccess.ReleaseMutex();
        }
    }

    public static string ProcessNext( bool IncludeScriptTags = true )
    {
        string BigScript = string.Empty;
        if (IncludeScriptTags) BigScript = "<script> ";

        string SubScript = GetNextScript();

        // Concatenating null adds nothing, so an empty queue yields "<script> </script>".
        BigScript += SubScript;
        
        if (IncludeScriptTags) BigScript += "</script>";
        return BigScript;
    }

    public static string ProcessAll(bool IncludeScriptTags = true)
    {
        string BigScript = string.Empty;

        if (IncludeScriptTags) BigScript = "<script> ";

        // Each pass removes the head entry through GetNextScript, which takes the mutex itself, so
        // the loop ends once the list is empty.
        while (Instance.Queue.Count > 0)
        {
            string SubScript = GetNextScript();

            BigScript += SubScript;
        }

        if (IncludeScriptTags) BigScript += "</script>";

        Debug.Log("Processing scripts: " + BigScript);

        return BigScript;
    }

	void Update ()
    {
        DelayTime -= Time.deltaTime;
        // While the queue is empty, DelayTime keeps falling below zero, so a newly arrived script
        // runs on the next frame.
        if (DelayTime <= 0 && Queue.Count > 0)
        {
            DelayTime = MaxDelayTime;
            ScriptSystem2.Run(DataCore.GetCore(), ScriptQueue.ProcessAll(), string.Empty);
            Debug.Log("Processing All Scripts");
        }
    }
}
