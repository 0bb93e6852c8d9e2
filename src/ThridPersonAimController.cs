/*
 * On the owning client, points the shared virtual camera at cameraLookAt and turns that target
 * each frame from two input-driven axes. It also rotates the character's body toward the camera's
 * yaw. DisableAim stops only the body rotation while the camera keeps orbiting, and DeadState
 * toggles it off and on.
 */
using Cinemachine;
using Mirror;
using UnityEngine;

public class ThridPersonAimController : NetworkBehaviour
{
    private static readonly int IsAiming = Animator.StringToHash("IsAiming");
    public CinemachineVirtualCamera cmVirtualCamera;
    public Camera mainCamera;
    public Transform cameraLookAt;

    public float rotationSpeed = 35f;

    public AxisState xState;
    public AxisState yState;
    public LensSettings lensSettings;

    public CharacterController characterController;
    private Animator animator;
    private ActiveWeapon activeWeapon;

    private bool _enabled = true;

    public void EnableAim()
    {
        _enabled = true;
    }

    public void DisableAim()
    {
        _enabled = false;
    }

    #region code

    [Client]
    public void Start()
    {
        if (!isOwned) return;
        mainCamera = Camera.main;
        cmVirtualCamera = GameObject.FindGameObjectWithTag("VirtualCamera").GetComponent<CinemachineVirtualCamera>();
        cmVirtualCamera.Follow = cameraLookAt;
        cmVirtualCamera.m_Lens = lensSettings;
        animator = GetComponent<Animator>();
        activeWeapon = GetComponent<ActiveWeapon>();
    }

    [Client]
    private void Update()
    {
        if (!isOwned) return;

        xState.Update(Time.deltaTime);
        yState.Update(Time.deltaTime);

        // The lens is reassigned every frame, so changes to lensSettings at runtime reach the
        // camera.
        cmVirtualCamera.m_Lens = lensSettings;

        // yState drives the pitch of the follow target and xState drives its yaw.
        cameraLookAt.eulerAngles = new Vector3(yState.Value, xState.Value, 0);
        
        float yawCamera = mainCamera.transform.rotation.eulerAngles.y;
        Quaternion targetRotation = Quaternion.Euler(0, yawCamera, 0);

        if (_enabled)
        {
            // RotateTowards caps the turn at rotationSpeed degrees per second. At 35 and a 0.02 s
            // frame, the body turns at most 0.7 degrees toward the camera yaw.
            characterController.transform.rotation = Quaternion.RotateTowards(characterController.transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }
    }

    #endregion
}
