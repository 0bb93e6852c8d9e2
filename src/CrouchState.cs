/*
 * Drives a crouched character controller state: it shrinks the controller's capsule on Enter,
 * moves the character from axis input each Update, and restores the capsule on Exit. Init must run
 * before any Enter so the standing center and height it records are the real originals and not
 * crouch values. Each Update reads input, feeds the animator, checks keys that hand control to
 * IdleState or ProneState through the shared StateMachine, then moves at normal or aim speed.
 */
using UnityEngine;

public class CrouchState : IState
{
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;
    protected readonly float _speed;
    protected Animator _animator;
    protected float _aimSpeed;

    /// <summary>
    /// Standing capsule values recorded by Init and written back by Exit.
    /// </summary>
    protected float _chc_crouch_center_origin;
    protected float _chc_crouch_height_origin;

    /// <summary>
    /// These defaults are always replaced by the constructor arguments.
    /// </summary>
    protected float _chc_crouch_center = 0.7f;
    protected float _chc_crouch_height = 2.7f;

    /// <summary>
    /// Parameter names are hashed once and shared by every instance, so animator calls avoid string
    /// lookups each frame.
    /// </summary>
    static readonly int Speed = Animator.StringToHash("Speed");
    static readonly int Strafe = Animator.StringToHash("Strafe");
    static readonly int IsCrouch = Animator.StringToHash("IsCrouching");
    static readonly int IsAiming = Animator.StringToHash("IsAiming");
    static readonly int AnimSpeed = Animator.StringToHash("AnimSpeed");

    public CrouchState(StateMachine stateMachine, CharacterController characterController, Animator animator, float speed, float chc_crouch_center, float chc_crouch_height, float aimSpeed)
    {
        _stateMachine = stateMachine;

        _characterController = characterController;
        _speed = speed;
        _animator = animator;
        _chc_crouch_center = chc_crouch_center;
        _chc_crouch_height = chc_crouch_height;
        _aimSpeed = aimSpeed;
    }

    public void Init()
    {
        // Only the y of the center is kept, because Enter and Exit always rebuild the center with
        // x and z set to 0.
        _chc_crouch_center_origin = _characterController.center.y;
        _chc_crouch_height_origin = _characterController.height; 
    }
    
    public void Enter()
    {
        Debug.Log("Entering state: " + "CROUCH");
        _animator.SetBool(IsCrouch, true);
        
        // The capsule change happens together with the IsCrouching flag, so collision and pose
        // agree from the first crouched frame.
        _characterController.center = new Vector3(0, _chc_crouch_center, 0);
        _characterController.height = _chc_crouch_height;
    }

    public void Update()
    {
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

        Vector3 direction = ReadInput(horizontal, vertical);
        _animator.SetFloat(Speed, vertical);
        _animator.SetFloat(Strafe, horizontal); 

        float speed = _speed;
        // Space leaves crouch for IdleState here, so a jump press stands the character up rather
        // than jumping.
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.Space))
        {
            _stateMachine.SetState<IdleState>();
        }
        
        if(Input.GetKeyDown(KeyCode.Z))
        {
            _stateMachine.SetState<ProneState>();
        }
        
        // While the right mouse button is held, speed becomes _aimSpeed and the animation plays at
        // half rate; releasing it sets both back every frame.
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

        // Move still runs on a frame that requested a state change, using this frame's input.
        Move(direction, speed);
    }

    public void Exit()
    {
        // Restores the capsule recorded by Init before the crouch flag is cleared.
        _characterController.center = new Vector3(0, _chc_crouch_center_origin, 0);
        _characterController.height = _chc_crouch_height_origin; 
        _animator.SetBool(IsCrouch, false);
        // Aim flags are cleared so the next state does not inherit the aiming pose or half
        // animation rate.
        _animator.SetBool(IsAiming, false);
        _animator.SetFloat(AnimSpeed, 1);
        Debug.Log("Exiting state: " + "CROUCH");
    }

    private Vector3 ReadInput(float horizontal, float vertical)
    {
        Transform transform = _characterController.transform;
        // The vector is normalized before y is zeroed, so a tilted transform gives a flat vector
        // slightly shorter than 1.
        Vector3 direction = transform.forward * vertical + transform.right * horizontal;
        direction.Normalize();
        direction.y = 0;

        return direction;
    }

    private void Move(Vector3 direction, float speed)
    {
        // The downward component is scaled along with x and z, so with speed 2 and deltaTime 0.02
        // the character is pushed down 0.2 per frame, which keeps it grounded.
        direction.y = -5f;
        _characterController.Move(direction * (speed * Time.deltaTime));
    }
}
