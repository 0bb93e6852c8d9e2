/*
 * Handles the airborne phase for both jumps and falls, keeping its own vertical velocity while
 * reusing the controller's horizontal velocity. Enter gives an upward launch only when grounded,
 * Update applies gravity and watches for landing, and on landing control passes to WalkState
 * through the shared StateMachine.
 */
using UnityEngine;

public class JumpState : IState
{
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;
    protected float _gravity;
    protected float _jumpHeight;
    protected Animator _animator;

    static readonly int IsJumping = Animator.StringToHash("IsJumping");
    /// <summary>
    /// Only y is used; x and z stay zero.
    /// </summary>
    private Vector3 velocity;

    public JumpState(StateMachine stateMachine, CharacterController characterController, Animator animator, float gravity, float jumpHeight)
    {
        this._stateMachine = stateMachine;
        this._characterController = characterController;
        this._gravity = gravity;
        this._jumpHeight = jumpHeight;
        this._animator = animator;
    }

    public void Init()
    {
        // Starting at -5 means a state entered while already falling begins moving downward.
        velocity.y = -5f;
    }

    public void Enter()
    {
        Debug.Log("Entering state: " + "JUMP");
        Jump();
    }

    public void Update()
    {
        // With gravity 9.81 and deltaTime 0.02, velocity.y drops by about 0.196 each frame; the
        // clamp then keeps it within plus or minus 127.
        velocity.y -= _gravity * Time.deltaTime;
        velocity.y = Mathf.Clamp(velocity.y, -127, 127);
        // Horizontal momentum comes from the controller's last measured velocity, so the character
        // keeps the speed it had when it left the ground.
        Vector3 currentVelocity = _characterController.velocity;
        _characterController.Move(new Vector3(currentVelocity.x, velocity.y, currentVelocity.z) * Time.deltaTime);

        if (_characterController.isGrounded)
        {
            // Resets velocity.y for the next time this state is entered.
            velocity.y = -5f;
            _stateMachine.SetState<WalkState>();
        }

        _animator.SetBool(IsJumping, !_characterController.isGrounded);
    }

    public void Exit()
    {
        // Pushes the controller down once on exit so the next state starts with ground contact.
        _characterController.Move(new Vector3(0, -5f, 0));
        _animator.SetBool(IsJumping, false);
        Debug.Log("Exiting state: " + "JUMP");
    }

    private void Jump()
    {
        if (_characterController.isGrounded)
        {
            // Launch speed from v squared equals 2gh: gravity 9.81 and jumpHeight 2 give
            // sqrt(39.24), about 6.26 upward.
            velocity.y = Mathf.Sqrt(2f * _gravity * _jumpHeight);
        }
    }
}
