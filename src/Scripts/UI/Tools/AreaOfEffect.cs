using UnityEngine;

public class AOEConnection : MonoBehaviour
{
    public AreaOfEffect Target;
    public enum ConnectionDir {forwards, backwards}
    public ConnectionDir Dir;
}
