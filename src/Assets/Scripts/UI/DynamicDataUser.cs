using UnityEngine;

// Marks an object showing a live (dynamic) data value.
public class DynamicDataUser : MonoBehaviour
{
}
