/*
 * Subclasses implement HandleOther to process a command string from a ControlClient.
 */
using UnityEngine;

public abstract class CustomIPCHandler {

    public char HandleChar = 'O';

    public abstract bool HandleOther(string Command, ControlClient Client);
}
