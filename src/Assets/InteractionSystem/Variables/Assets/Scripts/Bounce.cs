/*
 * Moves the object back and forth along Axis around the position captured in Start. Update
 * advances Move linearly by Speed per second and reverses Dir when Move passes a bound. It eases
 * the applied offset with SmoothStep, and OnDestroy puts the object back at the start position.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{

	public float UpperAmount = 0.5f;
	public float LowerAmount = -0.5f;
	public float Speed = 1.0f;
	public Vector3 Axis = Vector3.up;
	public bool Local = true;
	private Vector3 StartPosition;
	
	public enum Direction
	{
		Up,
		Down
	}
	public Direction Dir;
	private float Move;
	private float Step = 0;
	// Use this for initialization
	void Start ()
	{

		Debug.Log ("Hover applied on asset: " + gameObject.name);
		if (Local) {
			StartPosition = transform.localPosition;
		} else {
			StartPosition = transform.position;
		}
		Step = Move;
		
	}
	
	void Update ()
	{
		Vector3 Pos = StartPosition;
		if (Local) {
			Pos = transform.localPosition;
		} else {
			Pos = transform.position;
		}
		if (Dir == Direction.Up) {
			Move = Move + Speed * Time.deltaTime;
			// The fraction maps Move onto 0..1 for SmoothStep; with the defaults -0.5 and 0.5,
			// Move 0 gives (0 + 0.5) / 1 = 0.5, so Step is the midpoint 0.
			Step = Mathf.SmoothStep (LowerAmount, UpperAmount, (Move + Mathf.Abs (LowerAmount)) / (Mathf.Abs (LowerAmount) + UpperAmount));
			// Move is clamped to the bound before the direction flips, so the next frame starts
			// exactly from the limit.
			if (Move > UpperAmount) {
				Move = UpperAmount;
				Dir = Direction.Down;
			}
		} else if (Dir == Direction.Down) {
			Move = Move - Speed * Time.deltaTime;
			Step = Mathf.SmoothStep (LowerAmount, UpperAmount, (Move + Mathf.Abs (LowerAmount)) / (Mathf.Abs (LowerAmount) + UpperAmount));
			if (Move < LowerAmount) {
				Move = LowerAmount;
				Dir = Direction.Up;
			}
		}
		// The offset is added to StartPosition rather than to the current position, so any move
		// made by other code between frames is overwritten.
		Pos = StartPosition + Step * Axis;

		if (Local) {
			transform.localPosition = Pos;
		} else {
			transform.position = Pos;
		}
	}
	void OnDestroy (){
		if (Local) {
			transform.localPosition = StartPosition;
		} else {
			transform.position = StartPosition;
		}
	}
}
