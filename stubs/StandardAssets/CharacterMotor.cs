// Stand-in for Unity Standard Assets CharacterMotor (FPS controller): turns inputMoveDirection into acceleration-limited
// ground/air velocity with gravity and moves the CharacterController. Jumping, sliding and moving platforms are left out
// (nothing sets them); the ground is taken from the controller's Below collision flag.
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class CharacterMotor : MonoBehaviour
{
    // Does this script currently respond to input?
    public bool canControl = true;
    public bool useFixedUpdate = true;

    // The current global direction we want the character to move in.
    [System.NonSerialized] public Vector3 inputMoveDirection = Vector3.zero;
    [System.NonSerialized] public bool inputJump = false;

    [System.Serializable]
    public class CharacterMotorMovement
    {
        // The maximum horizontal speed when moving
        public float maxForwardSpeed = 10.0f;
        public float maxSidewaysSpeed = 10.0f;
        public float maxBackwardsSpeed = 10.0f;
        // Curve for multiplying speed based on slope (negative = downwards)
        public AnimationCurve slopeSpeedMultiplier = new AnimationCurve(new Keyframe(-90, 1), new Keyframe(0, 1), new Keyframe(90, 0));
        // How fast does the character change speeds?  Higher is faster.
        public float maxGroundAcceleration = 30.0f;
        public float maxAirAcceleration = 20.0f;
        // The gravity for the character
        public float gravity = 10.0f;
        public float maxFallSpeed = 20.0f;

        [System.NonSerialized] public CollisionFlags collisionFlags;
        [System.NonSerialized] public Vector3 velocity;
        [System.NonSerialized] public Vector3 frameVelocity = Vector3.zero;
    }

    public CharacterMotorMovement movement = new CharacterMotorMovement();

    [System.NonSerialized] public bool grounded = true;
    [System.NonSerialized] public Vector3 groundNormal = Vector3.zero;

    Transform tr;
    CharacterController controller;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        tr = transform;
    }

    void UpdateFunction()
    {
        if (controller == null) { controller = GetComponent<CharacterController>(); tr = transform; if (controller == null) return; }
        float dt = Time.deltaTime;
        if (dt <= 0f) return;

        Vector3 velocity = movement.velocity;
        velocity = ApplyInputVelocityChange(velocity);
        velocity = ApplyGravity(velocity);

        Vector3 lastPosition = tr.position;
        Vector3 currentMovementOffset = velocity * dt;

        // Push down a little so the character stays on the ground over steps and down slopes.
        float pushDownOffset = Mathf.Max(controller.stepOffset, new Vector3(currentMovementOffset.x, 0, currentMovementOffset.z).magnitude);
        if (grounded)
            currentMovementOffset -= pushDownOffset * Vector3.up;

        movement.collisionFlags = controller.Move(currentMovementOffset);
        groundNormal = (movement.collisionFlags & CollisionFlags.Below) != 0 ? Vector3.up : Vector3.zero;

        // Velocity is what actually happened, but never more than we asked for horizontally.
        Vector3 oldHVelocity = new Vector3(velocity.x, 0, velocity.z);
        movement.velocity = (tr.position - lastPosition) / dt;
        Vector3 newHVelocity = new Vector3(movement.velocity.x, 0, movement.velocity.z);
        if (oldHVelocity == Vector3.zero)
            movement.velocity = new Vector3(0, movement.velocity.y, 0);
        else
        {
            float projectedNewVelocity = Vector3.Dot(newHVelocity, oldHVelocity) / oldHVelocity.sqrMagnitude;
            movement.velocity = oldHVelocity * Mathf.Clamp01(projectedNewVelocity) + movement.velocity.y * Vector3.up;
        }
        if (movement.velocity.y < velocity.y - 0.001f && movement.velocity.y < 0)
            movement.velocity.y = velocity.y;

        if (grounded && !IsGroundedTest())
        {
            grounded = false;
            // We pushed the character down to keep it grounded; there was no ground, so undo that.
            tr.position += pushDownOffset * Vector3.up;
        }
        else if (!grounded && IsGroundedTest())
        {
            grounded = true;
            SendMessage("OnLand", SendMessageOptions.DontRequireReceiver);
        }
    }

    void FixedUpdate() { if (useFixedUpdate) UpdateFunction(); }
    void Update() { if (!useFixedUpdate) UpdateFunction(); }

    Vector3 ApplyInputVelocityChange(Vector3 velocity)
    {
        if (!canControl)
            inputMoveDirection = Vector3.zero;

        Vector3 desiredVelocity = GetDesiredHorizontalVelocity();
        if (grounded)
            desiredVelocity = AdjustGroundVelocityToNormal(desiredVelocity, groundNormal);
        else
            velocity.y = 0;

        // Enforce max velocity change
        float maxVelocityChange = (grounded ? movement.maxGroundAcceleration : movement.maxAirAcceleration) * Time.deltaTime;
        Vector3 velocityChangeVector = desiredVelocity - velocity;
        if (velocityChangeVector.sqrMagnitude > maxVelocityChange * maxVelocityChange)
            velocityChangeVector = velocityChangeVector.normalized * maxVelocityChange;
        if (grounded || canControl)
            velocity += velocityChangeVector;

        if (grounded)
            velocity.y = Mathf.Min(velocity.y, 0);
        return velocity;
    }

    Vector3 ApplyGravity(Vector3 velocity)
    {
        if (grounded)
            velocity.y = Mathf.Min(0, velocity.y) - movement.gravity * Time.deltaTime;
        else
        {
            velocity.y = movement.velocity.y - movement.gravity * Time.deltaTime;
            velocity.y = Mathf.Max(velocity.y, -movement.maxFallSpeed);
        }
        return velocity;
    }

    Vector3 GetDesiredHorizontalVelocity()
    {
        Vector3 desiredLocalDirection = tr.InverseTransformDirection(inputMoveDirection);
        float maxSpeed = MaxSpeedInDirection(desiredLocalDirection);
        if (grounded)
        {
            // Modify max speed on slopes based on slope speed multiplier curve
            float movementSlopeAngle = Mathf.Asin(movement.velocity.normalized.y) * Mathf.Rad2Deg;
            maxSpeed *= movement.slopeSpeedMultiplier.Evaluate(movementSlopeAngle);
        }
        return tr.TransformDirection(desiredLocalDirection * maxSpeed);
    }

    Vector3 AdjustGroundVelocityToNormal(Vector3 hVelocity, Vector3 normal)
    {
        if (normal == Vector3.zero) return hVelocity;
        Vector3 sideways = Vector3.Cross(Vector3.up, hVelocity);
        return Vector3.Cross(sideways, normal).normalized * hVelocity.magnitude;
    }

    bool IsGroundedTest() { return groundNormal.y > 0.01f; }

    public bool IsGrounded() { return grounded; }

    // Speed along a local direction: an ellipse between the forward/backward and sideways maxima.
    public float MaxSpeedInDirection(Vector3 desiredMovementDirection)
    {
        if (desiredMovementDirection == Vector3.zero)
            return 0;
        float zAxisEllipseMultiplier = (desiredMovementDirection.z > 0 ? movement.maxForwardSpeed : movement.maxBackwardsSpeed) / movement.maxSidewaysSpeed;
        Vector3 temp = new Vector3(desiredMovementDirection.x, 0, desiredMovementDirection.z / zAxisEllipseMultiplier).normalized;
        return new Vector3(temp.x, 0, temp.z * zAxisEllipseMultiplier).magnitude * movement.maxSidewaysSpeed;
    }

    public void SetVelocity(Vector3 velocity)
    {
        grounded = false;
        movement.velocity = velocity;
        movement.frameVelocity = Vector3.zero;
        SendMessage("OnExternalVelocity", SendMessageOptions.DontRequireReceiver);
    }
}
