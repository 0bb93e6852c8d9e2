/*
 * Networked player component that, on the owning client only, gathers its sibling components and
 * the tagged virtual camera and locks the cursor. It then builds a StateMachine holding six states
 * configured from the public fields and starts it in IdleState. Each frame it ticks that machine
 * for the owner, and other components reach it through GetStateMachine, for example to call
 * SetState. Separately, it pushes non-kinematic rigidbodies the controller bumps into sideways.
 */
using Cinemachine;
using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class ThirdPersonCharacterController : NetworkBehaviour
{
    private static readonly int Speed = Animator.StringToHash("Speed");
    private static readonly int Strafe = Animator.StringToHash("Strafe");
    private static readonly int IsJumping = Animator.StringToHash("IsJumping");

    public Camera mainCamera;
    private float _chc_default_center;
    private float _chc_default_height;
    public float moveSpeed = 4.5f;
    public float crouchSpeed = 2.5f;
    public float aimSpeed = 2f;
    public float proneSpeed = 1f;
    public float proneAimSpeed = 0.75f;
    public float jumpHeight = 3f;
    public float gravity = 20f;
    public float pushPower = 2f;

    /// <summary>
    /// ProneState sets the controller center to (0, chc_prone_center, 0) and its height to
    /// chc_prone_height.
    /// </summary>
    [Header("characterController configuration")]
    public float chc_crouch_center = 1.15f;
    public float chc_crouch_height = 2.5f;
    public float chc_prone_center = .35f;
    public float chc_prone_height = 1f;

    [Header("weapon configuration")] 
    public MultiPositionConstraint weaponPositionConstraint;

    private CharacterController characterController;
    private Animator animator;
    private CinemachineVirtualCamera cmVirtualCamera;
    private Health _health;
    private ActiveWeapon _activeWeapon;
    private ThridPersonAimController _thridPersonAimController;

    private StateMachine stateMachine;

    #region Code

    [Client]
    private void Start()
    {
        // Copies of this player not owned here never build a state machine, so stateMachine stays
        // null on them.
        if (!isOwned) return;
        
        mainCamera = Camera.main;
        cmVirtualCamera = GameObject.FindGameObjectWithTag("VirtualCamera").GetComponent<CinemachineVirtualCamera>();
        
        animator = GetComponent<Animator>();
        characterController = GetComponent<CharacterController>();
        _health = GetComponent<Health>();
        _activeWeapon = GetComponent<ActiveWeapon>();
        _thridPersonAimController = GetComponent<ThridPersonAimController>();


        // These values are recorded before any state is registered, so they hold the controller's
        // shape as it is at startup.
        _chc_default_height = characterController.height;
        _chc_default_center = characterController.center.y;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        // With detectCollisions off, other rigidbodies and controllers do not collide with this
        // capsule, while the controller's own Move still collides.
        characterController.detectCollisions = false;
        characterController.skinWidth = 0.05f;

        // The components and camera above must be found first, because the states keep these
        // references. AddState also runs each Init immediately, and for ProneState that reads the
        // virtual camera.
        stateMachine = new StateMachine();
        stateMachine.AddState(new IdleState(stateMachine, characterController, animator));
        stateMachine.AddState(new WalkState(stateMachine, characterController, 
            animator, moveSpeed, aimSpeed));
        stateMachine.AddState(new JumpState(stateMachine, characterController, animator,
            gravity, jumpHeight));
        stateMachine.AddState(new CrouchState(stateMachine, characterController,
            animator, crouchSpeed, chc_crouch_center, chc_crouch_height, aimSpeed));
        stateMachine.AddState(new ProneState(stateMachine, characterController,
            animator, proneSpeed, chc_prone_center, chc_prone_height, proneAimSpeed, weaponPositionConstraint, cmVirtualCamera));
        stateMachine.AddState(new DeadState(stateMachine, characterController, animator, _activeWeapon, _thridPersonAimController));
        stateMachine.SetState<IdleState>();
    }

    [Client]
    private void Update()
    {
        if (!isOwned) return;
        stateMachine.Update();
    }

    /// <summary>
    /// Returns null before Start has run, and on instances not owned by this client.
    /// </summary>
    public StateMachine GetStateMachine()
    {
        return stateMachine;
    }

    /// <summary>
    /// Unity calls this during CharacterController.Move for each hit. With pushPower 2 and a move
    /// direction of (0.6, -0.2, 0.8), the vertical part is dropped and the body's velocity is set
    /// to (1.2, 0, 1.6), replacing its velocity rather than adding to it.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // https://docs.unity3d.com/ScriptReference/CharacterController.OnControllerColliderHit.html
        var body = hit.collider.attachedRigidbody;

        // no rigidbody
        if (body == null || body.isKinematic) return;

        // We dont want to push objects below us
        if (hit.moveDirection.y < -0.3) return;

        // Calculate push direction from move direction,
        // we only push objects to the sides never up and down
        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);

        // Apply the push
        body.velocity = pushDir * pushPower;
    }

    #endregion
}
