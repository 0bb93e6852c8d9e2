/*
 * Keeps health as a server-owned SyncVar that AddDamage lowers on the server. When the synced
 * value changes, the hook mirrors it locally. If the value drops to zero or below while not dead,
 * the owning client enters DeadState, asks the server to ragdoll the character on all clients, and
 * schedules a restore after 5 seconds. The restore resets health to 100, clears ragdolls
 * everywhere, teleports the player to the first start position, and returns to IdleState.
 */
using Mirror;
using UnityEngine;

public class Health : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnHealthChanged))] public float sync_health = 100;
    [SyncVar] private bool isDead = false;

    private float _health;

    private Ragdoll _ragdoll;
    private CharacterController _characterController;

    private ThirdPersonCharacterController _thirdPersonCharacterController;
    private StateMachine _stateMachine;

    // Start is called before the first frame update
    void Start()
    {
        _ragdoll = GetComponent<Ragdoll>();
        _characterController = GetComponent<CharacterController>();
        _thirdPersonCharacterController = GetComponent<ThirdPersonCharacterController>();
        // Start requires ThirdPersonCharacterController on the same object, because its state
        // machine drives the death and idle states.
        _stateMachine = _thirdPersonCharacterController.GetStateMachine();
        _health = sync_health;
    }
    
    void OnHealthChanged(float oldHealth, float newHealth)
    {
        _health = newHealth;
        if(isDead == false && _health <= 0)
        {
            // This branch applies when the hook runs on the server, for example on a host.
            if (isServer)
            {
                isDead = true;
            }

            if (isOwned)
            {
                Debug.LogWarning("This Died");
                _stateMachine.SetState<DeadState>();
                CmdKillCharacter();
                // Restoration runs 5 seconds later on the owning client only.
                Invoke(nameof(RestoreCharacter), 5f);
            }
        }
    }

    void RestoreCharacter()
    {
        CmdRestoreCharacter();
        TransferPlayer();
        _stateMachine.SetState<IdleState>();

    }

    [Server]
    public void AddDamage(float damage)
    {
        sync_health -= damage;
        if (sync_health <= 0)
        {
            isDead = true;
        }
    }
    
    [Command]
    void CmdRestoreCharacter()
    {
        sync_health = 100;
        isDead = false;
        RestoreCharacterRpc();
    }
    [Command]
    void CmdKillCharacter()
    {
        KillCharacterRpc();
    }

    [ClientRpc]
    void KillCharacterRpc()
    {
        _ragdoll.ActivateRagdoll();
    }

    [ClientRpc]
    void RestoreCharacterRpc()
    {
        _ragdoll.DeactivateRagdoll();
    }

    public void TransferPlayer()
    {
        // The CharacterController is disabled during the teleport because Unity lets an enabled
        // controller override direct position writes.
        _characterController.enabled = false;
        // Uses the first registered start position, so at least one must exist.
        transform.position = NetworkManager.startPositions[0].position;
        _characterController.enabled = true;

    }


}
