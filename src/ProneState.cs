/*
 * Drives the character while lying prone. On entry it shrinks the CharacterController capsule and
 * shifts the weapon rig offset and the camera shoulder offset. Each frame it reads movement and
 * aim input, feeds the animator and moves the controller. Exit applies the exact opposite offsets
 * and restores the capsule shape recorded in Init, so Enter and Exit must stay paired. Init must
 * run before Enter because it caches the camera body component, and StateMachine.AddState calls it
 * at registration.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class ProneState : IState
{
    private static readonly int Speed = Animator.StringToHash("Speed");
    private static readonly int Strafe = Animator.StringToHash("Strafe");
    private static readonly int IsAiming = Animator.StringToHash("IsAiming");
    private static readonly int IsProning = Animator.StringToHash("IsProning");
    private static readonly int AnimSpeed = Animator.StringToHash("AnimSpeed");
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;
    protected readonly float _speed;
    protected Animator _animator;
    protected float _aimSpeed;
    protected MultiPositionConstraint _weaponPosition;
    protected CinemachineVirtualCamera _virtualCamera;
    protected float _chc_prone_center;
    protected float _chc_prone_height;
    protected float _chc_center_origin;
    protected float _chc_height_origin;
    private Cinemachine3rdPersonFollow _cmBody;

    public ProneState(StateMachine stateMachine, CharacterController characterController, Animator animator, float speed, float chc_prone_center, float chc_prone_height, float aimSpeed, MultiPositionConstraint weaponPosition,CinemachineVirtualCamera cinemachineVirtualCamera)
    {
        _stateMachine = stateMachine;
        _characterController = characterController;
        _speed = speed;
        _animator = animator;
        _chc_prone_center = chc_prone_center;
        _chc_prone_height = chc_prone_height;
        _aimSpeed = aimSpeed;
        _weaponPosition = weaponPosition;
        _virtualCamera = cinemachineVirtualCamera;
    }

    public void Init()
    {
        _cmBody = _virtualCamera.GetCinemachineComponent<Cinemachine3rdPersonFollow>();
        // The origin values are read from the controller as it is when the state is registered.
        // Only the y of the center is kept, because Enter and Exit both rebuild the center with x
        // and z set to zero.
        _chc_center_origin = _characterController.center.y;
        _chc_height_origin = _characterController.height;
    }
    public void Enter()
    {
        Debug.Log("Entering state: PRONE");
        _animator.SetBool(IsProning,true);
        
        _characterController.center = new Vector3(0, _chc_prone_center, 0);
        _characterController.height = _chc_prone_height;

        // These offsets are added rather than set, and Exit subtracts the same vectors, so the rig
        // and camera end where they started after each Enter/Exit pair.
        _weaponPosition.data.offset += new Vector3(-0.1f,0f,0.09f);
        
        _cmBody.ShoulderOffset += new Vector3(-0.1f, 0.5f,0f);
    }

    public void Update()
    {
        var horizontal = Input.GetAxis("Horizontal");
        var vertical = Input.GetAxis("Vertical");
        var direction = ReadInput(horizontal, vertical);
        _animator.SetFloat(Speed, vertical);
        _animator.SetFloat(Strafe, horizontal);

        var speed = _speed;
        // Any of the four keys, on the frame it goes down, requests CrouchState; SetState runs
        // this state's Exit before CrouchState.Enter.
        bool requestCrouch = Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C) ||
                             Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Z);
        if (requestCrouch)
        {
            _stateMachine.SetState<CrouchState>();
        }
        
        // Holding the right mouse button slows movement to the aim speed and halves animation
        // playback speed.
        if (Input.GetMouseButton(1))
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
        
        // move
        Move(direction,speed);
    }

    public void Exit()
    {
        _cmBody.ShoulderOffset += new Vector3(0.1f, -0.5f,0f);
        _weaponPosition.data.offset += new Vector3(0.1f,0f,-0.09f);
        _characterController.center = new Vector3(0, _chc_center_origin, 0);
        _characterController.height = _chc_height_origin;
        _animator.SetBool(IsProning,false);
        _animator.SetBool(IsAiming,false);
        _animator.SetFloat(AnimSpeed, 1);
        Debug.Log("Exiting state: PRONE");
    }

    private Vector3 ReadInput(float horizontal, float vertical)
    {
        var transform = _characterController.transform;
        // Direction is built from the character's facing and normalized, so diagonal input is no
        // faster than straight input; zero input stays zero.
        var direction = transform.forward * vertical + transform.right * horizontal;
        direction.Normalize();
        direction.y = 0;
        return direction;
    }
    
    private void Move(Vector3 direction, float speed)
    {
        // A fixed downward component keeps the controller pressed to the ground and scales with
        // speed and deltaTime like the horizontal part. For example, speed 1, deltaTime 0.02 and
        // direction (1,0,0) move the controller by (0.02, -0.1, 0).
        direction.y = -5;
        _characterController.Move(direction * (speed *Time.deltaTime));
    }
    
}
