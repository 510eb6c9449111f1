using UnityEngine;
using System.Collections.Generic;

// Waits for the keys of a Scenario KeyPress step, then reports ActionComplete to the Scenario (like RotateCheck).
public class KeyPressCheck : MonoBehaviour
{
    public enum KeyPressType
    {
        Any = 0,        //any one of the keys pressed
        All = 1,        //all of the keys held down together
        Hold = 2        //any of the keys held down for Hold seconds
    }

    public KeyPressType CheckType;
    public float Hold;
    public float HeldFor;
    public List<KeyCode> WaitForKey = new List<KeyCode>();
    public string ActionComplete;

    void OnEnable()
    {
        HeldFor = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (WaitForKey == null || WaitForKey.Count == 0)
            return;

        bool done = false;
        switch (CheckType)
        {
            case KeyPressType.Any:
                foreach (KeyCode K in WaitForKey)
                {
                    if (Input.GetKeyDown(K))
                        done = true;
                }
                break;
            case KeyPressType.All:
                done = true;
                foreach (KeyCode K in WaitForKey)
                {
                    if (!Input.GetKey(K))
                        done = false;
                }
                break;
            case KeyPressType.Hold:
                bool held = false;
                foreach (KeyCode K in WaitForKey)
                {
                    if (Input.GetKey(K))
                        held = true;
                }
                if (held)
                    HeldFor += Time.deltaTime;
                else
                    HeldFor = 0;
                done = HeldFor >= Hold;
                break;
        }

        if (done)
        {
            Scenario.ActionComplete(ActionComplete);
            this.enabled = false;
        }
    }
}
