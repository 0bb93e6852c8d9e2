/*
 * Holds the character still while polling input each frame and sending it to WalkState,
 * CrouchState, JumpState or ProneState through the shared StateMachine. It also mirrors right
 * mouse button aiming to the animator and pushes the controller down so ground contact stays
 * current.
 */
using UnityEngine;

public class IdleState : IState
{
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;    
    protected Animator _animator;

    static readonly int IsAiming = Animator.StringToHash("IsAiming");
    public IdleState(StateMachine stateMachine, CharacterController characterController, Animator animator)
    {
        _stateMachine = stateMachine;

        this._characterController = characterController;
        
        this._animator = animator;
    }

    public void Init()
    {
        
    }
    
    public void Enter()
    {

        Debug.Log("Entering state: " + "IDLE");
    }

    public void Update()
    {
        // Any nonzero axis value, including a small residue while a smoothed axis settles, moves
        // the character into WalkState.
        if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
        {
            _stateMachine.SetState<WalkState>();
        }

        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C))
        {
            _stateMachine.SetState<CrouchState>();
        }

        // Losing ground contact, such as after stepping off a ledge, also enters JumpState, so
        // falling is handled there.
        if (Input.GetButtonDown("Jump") || !_characterController.isGrounded)
        {
            _stateMachine.SetState<JumpState>();
        }
        
        if(Input.GetKeyDown(KeyCode.Z))
        {
            // Goes through CrouchState first and then ProneState, so prone is always entered via
            // crouch.
            _stateMachine.SetState<CrouchState>().SetState<ProneState>();
        }
        
        bool isAiming = Input.GetMouseButton(1);
        _animator.SetBool(IsAiming, isAiming);

        Move();
    }

    public void Exit()
    {
        _animator.SetBool(IsAiming, false);
        Debug.Log("Exiting state: " + "IDLE");
    }

    private void Move()
    {
        // A fixed 5-unit downward move that is not scaled by deltaTime, so the controller collides
        // with the ground every frame and isGrounded stays true.
        _characterController.Move(Vector3.down * 5);
    }
}
