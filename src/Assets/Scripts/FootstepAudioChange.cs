/*
 * Checks whether a trigger entry comes from the assigned Player object.
 */
using UnityEngine;

public class FootstepAudioChange : MonoBehaviour
{
    public GameObject Player;
    public AudioClip Clip;
    void OnTriggerEnter(Collider Other)
    {
        if (Other.gameObject == Player)
        {
        }
    }
}
