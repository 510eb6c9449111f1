/*
 * Update compares position, rotation and world scale with the values stored at Start or at the
 * last rebuild. It calls Master.Rebuild once in any frame where one of them differs.
 */
using UnityEngine;

// Sits on a point of a LinkEditorAdjustable and rebuilds the link whenever the point moves.
public class RebuildOnChange : MonoBehaviour
{
    public LinkEditorAdjustable Master;
    private Vector3 LastPosition;
    private Quaternion LastRotation;
    private Vector3 LastScale;

    void Start()
    {
        LastPosition = transform.position;
        LastRotation = transform.rotation;
        LastScale = transform.lossyScale;
    }

    void Update()
    {
        // The stored values stay as they are meanwhile, so a move made while Master is null still
        // triggers a rebuild once Master is set.
        if (Master == null)
            return;

        if (LastPosition != transform.position || LastRotation != transform.rotation || LastScale != transform.lossyScale)
        {
            LastPosition = transform.position;
            LastRotation = transform.rotation;
            LastScale = transform.lossyScale;
            Master.Rebuild();
        }
    }
}
