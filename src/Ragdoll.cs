/*
 * Switches a networked character between animated control and physics ragdoll by toggling every
 * child Rigidbody, both animators and the controller's collision detection. Awake collects the
 * bodies and starts in animated mode.
 */
using Mirror;
using UnityEngine;

public class Ragdoll : NetworkBehaviour
{
    public Animator _animatorRigs;
    private Rigidbody[] _rigidbodies;

    private Animator _animator;
    private CharacterController _characterController;       

    private void Awake()
    {
        // Collected once, so Rigidbodies added later are not toggled.
        _rigidbodies = GetComponentsInChildren<Rigidbody>();
        _animator = GetComponent<Animator>();
        _characterController = GetComponent<CharacterController>();


        DeactivateRagdoll();
    }

    public void DeactivateRagdoll()
    {
        foreach (var rigidbody in _rigidbodies)
        {
            // Kinematic bodies follow the animated bones instead of being simulated.
            rigidbody.isKinematic = true;
        }

        _characterController.detectCollisions = true;
        _animator.enabled = true;
        _animatorRigs.enabled = true;
    }

    public void ActivateRagdoll()
    {
        _animator.enabled = false;
        _animatorRigs.enabled = false;
        // Turned off so the controller's capsule does not collide with the limbs once physics
        // drives them.
        _characterController.detectCollisions = false;

        foreach (var rigidbody in _rigidbodies)
        {
            rigidbody.isKinematic = false;
        }       
    }  

}
