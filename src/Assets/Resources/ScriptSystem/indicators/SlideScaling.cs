/*
 * Stores a per-object Scale value, 1 by default, with no behaviour of its own.
 */
using UnityEngine;

public class SlideScaling : MonoBehaviour
{
public float Scale=1.0f;

}
