using UnityEngine;

// On-screen debug text: the last DebugOutput is shown while Visible.
public class DevConsole : MonoBehaviour
{
    public bool Visible;

    static string Output = string.Empty;

    public static void DebugOutput(string S)
    {
        Output = S;
    }

    void OnGUI()
    {
        if (Visible)
        {
            GUI.Label(new Rect(10, 10, 400, Screen.height - 20), Output);
        }
    }
}
