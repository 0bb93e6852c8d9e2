/*
 * Moves the character relative to its own facing from axis input, at normal or aim speed, and
 * drives the animator's speed, strafe and aim parameters. Each Update checks for no input, crouch,
 * jump, falling and prone, handing control to the matching state through the shared StateMachine,
 * and still moves the character that frame.
 */
using UnityEngine;

public class WalkState : IState
{
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;
    protected readonly float _speed;
    protected Animator _animator;
    protected float _aimSpeed;

    static readonly int Speed = Animator.StringToHash("Speed");
    static readonly int Strafe = Animator.StringToHash("Strafe");
    static readonly int IsAiming = Animator.StringToHash("IsAiming");
    static readonly int AnimSpeed = Animator.StringToHash("AnimSpeed");

    public WalkState(StateMachine stateMachine, CharacterController characterController, Animator animator, float speed, float aimSpeed)
    {
        _stateMachine = stateMachine;
        _characterController = characterController;
        _speed = speed;
        _animator = animator;
        _aimSpeed = aimSpeed;
    }

    public void Init()
    {
    }

    public void Enter()
    {
        Debug.Log("Entering state: " + "WALK");
    }

    public void Update()
    {
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

        Vector3 direction = ReadInput(horizontal, vertical);
        _animator.SetFloat(Speed, vertical);
        _animator.SetFloat(Strafe, horizontal);

        float speed = _speed;
        // Zero only when both axes are exactly zero, since a normalized nonzero vector still has
        // length close to 1 after y is cleared.
        if (direction.sqrMagnitude == 0)
        {
            _stateMachine.SetState<IdleState>();
        }

        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C))
        {
            _stateMachine.SetState<CrouchState>();
        }

        // Being off the ground also enters JumpState, which handles falling from ledges.
        if (Input.GetButtonDown("Jump") || !_characterController.isGrounded)
        {
            _stateMachine.SetState<JumpState>();
        }

        if(Input.GetKeyDown(KeyCode.Z))
        {
            // Prone is reached through CrouchState first, the same way as from IdleState.
            _stateMachine.SetState<CrouchState>().SetState<ProneState>();
        }

        // Aiming swaps the speed for this frame only; the speed field itself is never changed.
        if(Input.GetMouseButton(1))
        {
            speed = _aimSpeed;
            _animator.SetBool(IsAiming, true);
            _animator.SetFloat(AnimSpeed, 0.5f);
        }
        else 
        {
            _animator.SetBool(IsAiming, false);
            _animator.SetFloat(AnimSpeed, 1);
        }
        
        Move(direction, speed);
    }

    public void Exit()
    {
        _animator.SetBool(IsAiming, false);
        // Resets the animation rate so a state without aim handling does not stay at half speed.
        _animator.SetFloat(AnimSpeed, 1);
        Debug.Log("Exiting state: " + "WALK");
    }

    private Vector3 ReadInput(float horizontal, float vertical)
    {
        Transform transform = _characterController.transform;
        Vector3 direction = transform.forward * vertical + transform.right * horizontal;
        // Normalizing keeps diagonal input from moving faster than straight input.
        direction.Normalize();
        direction.y = 0;

        return direction;
    }

    private void Move(Vector3 direction, float speed)
    {
        // The downward push is scaled by speed and deltaTime, so with speed 4 and deltaTime 0.02
        // the character moves down 0.4 per frame and keeps ground contact.
        direction.y = -5f;
        _characterController.Move(direction * (speed * Time.deltaTime));
    }
}
