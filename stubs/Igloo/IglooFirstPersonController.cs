// Stand-in for the Igloo Vision toolkit's first-person controller: walks the player with the Horizontal/Vertical axes
// at WalkSpeed (RunSpeed while Shift is held), through its CharacterController when there is one.
using UnityEngine;

public class IglooFirstPersonController : MonoBehaviour
{
    public float WalkSpeed = 2f;
    public float RunSpeed = 5f;

    CharacterController controller;

    void Start()
    {
        controller = GetComponent<CharacterController>();
    }

    void Update()
    {
        Vector3 input = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
        if (input.sqrMagnitude > 1f) input.Normalize();
        bool running = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        Vector3 move = transform.TransformDirection(input) * (running ? RunSpeed : WalkSpeed);
        move.y = 0f;
        if (controller != null && controller.enabled)
            controller.SimpleMove(move);
        else
            transform.position += move * Time.deltaTime;
    }
}
