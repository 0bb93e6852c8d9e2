/*
 * State entered when the character dies; it has no per-frame logic. On entry it switches off the
 * weapon and the body-turning aim, and on exit it switches them back on in reverse order.
 */
using UnityEngine;

public class DeadState : IState
{
    protected StateMachine _stateMachine;
    protected CharacterController _characterController;
    protected Animator _animator;
    protected ActiveWeapon _activeWeapon;
    protected ThridPersonAimController _thridPersonAimController;
    public DeadState(StateMachine stateMachine, CharacterController characterController, Animator animator, ActiveWeapon activeWeapon, ThridPersonAimController thridPersonAimController)
    {
        _stateMachine = stateMachine;
        _characterController = characterController;
        _animator = animator;
        _activeWeapon = activeWeapon;
        _thridPersonAimController = thridPersonAimController;
    }

    public void Init()
    {
    }

    public void Enter()
    {
        Debug.Log("Entering state: DEAD");
        // Disabling aim stops the body from turning toward the camera while dead. Exit re-enables
        // both, so leaving for any other state restores control.
        _activeWeapon.DisableWeapon();
        _thridPersonAimController.DisableAim();
    }

    public void Update()
    {
    }

    public void Exit()
    {
        _thridPersonAimController.EnableAim();
        _activeWeapon.EnableWeapon();
        Debug.Log("Exiting state: DEAD");
    }
}
