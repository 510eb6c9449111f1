/*
 * Plain data holder: a relationship name, tolerance and direction vector.
 */
using UnityEngine;
using UnityEngine.AI;

public class CrawlingConstraints : MonoBehaviour
{
	public string Relationship = string.Empty;
	public float Tolerance = 0.01f;
	public Vector3 Vector = new Vector3(0, 0, 1);
}
