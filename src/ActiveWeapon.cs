/*
 * Manages the player's equipped weapon over Mirror and records server-side position snapshots. The
 * server instantiates and spawns the weapon prefab, stores it in the synced eqWeapon, wires its
 * recoil to this player's camera and animator, and gives the owning client authority. An RPC then
 * parents the weapon under a slot transform on every client. On the local player, Update turns
 * input into firing, re-equip requests and slot switching, and `_enabled` can halt all of it. On
 * the server, FixedUpdate adds timed pose captures to captureHistory, which the debug drawing
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public partial class ActiveWeapon : NetworkBehaviour
{
    /// <summary>
    /// Each entry pairs a capture with the NetworkTime.localTime it was taken at. It is filled only
    /// on the server, and LagCompensation.Insert receives 10 as its size limit.
    /// </summary>
    private Queue<KeyValuePair<double, PlayerCapture>> captureHistory = new Queue<KeyValuePair<double, PlayerCapture>>();
    public LagCompensationSettings lagCompensationSettings = new LagCompensationSettings();
    /// <summary>
    /// Starts at 0, so the server's first capture happens once localTime reaches captureInterval.
    /// </summary>
    private double lastCaptureTime;
    /// <summary>
    /// When false, the local Update stops any firing every frame and ignores all other input until
    /// EnableWeapon is called.
    /// </summary>
    private bool _enabled = true;

    public struct PlayerCapture : Capture
    {
        public double timestamp { get; set; }
        // Last known position of the player at this capture
        public Vector3 position;
        // Last known rotation of the player at this capture
        public Quaternion rotation;

        public void DrawGizmo()
        {
        }
    }



    /// <summary>
    /// The values are used as indices into weaponSlots, so Primary needs element 0 and Secondary
    /// element 1.
    /// </summary>
    public enum WeaponSlots
    {
        Primary = 0,
        Secondary = 1
    }

    public Transform[] weaponSlots;

    public Animator anim;

    public ThridPersonAimController playerCamera;

    [SerializeField]
    public GameObject weaponPrefab;

    /// <summary>
    /// Only the server assigns this, in Equip. Mirror replicates the reference and calls OnEqWeapon
    /// on clients.
    /// </summary>
    [SyncVar(hook = nameof(OnEqWeapon))]
    public RaycastWeapon eqWeapon;

    public void EnableWeapon()
    {
        _enabled = true;
    }

    public void DisableWeapon()
    {
        _enabled = false;
    }

    /// <summary>
    /// Only the local player points the new weapon's recoil at its own camera and animator. Other
    /// clients' copies keep whatever the server set.
    /// </summary>
    void OnEqWeapon(RaycastWeapon oldEq, RaycastWeapon newEq)
    {
        if (isLocalPlayer)
        {
            newEq.recoil.playerCamera = playerCamera;
            newEq.recoil.rigController = anim;
        }
    }

    void CreateCapture()
    {
        var capture = new PlayerCapture { position = transform.position, rotation = transform.rotation };
        LagCompensation.Insert(captureHistory, 10, NetworkTime.localTime, capture);
    }

    private void FixedUpdate()
    {
        // Snapshots are taken only on the server, so captureHistory stays empty on pure clients.
        if (!isServer) return;

        // Create captures at every 'captureInterval'
        if (NetworkTime.localTime >= lastCaptureTime + lagCompensationSettings.captureInterval)
        {
            // This resets to the current time instead of adding the interval. With interval 0.1
            // and a last capture at 1.0, the next capture comes at the first FixedUpdate where
            // localTime is at least 1.1.
            lastCaptureTime = NetworkTime.localTime;
            CreateCapture();
        }
    }

    RaycastWeapon GetWeapon() => eqWeapon; 

    // Start is called before the first frame update
    void Start()
    {
        var existingWeapon = GetComponentInChildren<RaycastWeapon>();
    }

    public override void OnStartClient()
    {
        // A host equips directly, and an owning remote client asks the server with CmdEquip.
        // Non-owned copies on remote clients do nothing.
        if (!isServer) 
        {
            if (isOwned)
                CmdEquip();
        }
        else
            ServerEquip();

        // Captures are only taken when isServer, so this shorter 0.01 s interval only has an
        // effect on a host's own player.
        if (isLocalPlayer)
            lagCompensationSettings.captureInterval = 0.01f;
    }

    public RaycastWeapon GetActiveWeapon()
    {
        return GetWeapon();
    }


    [Client]
    void Update()
    {
        if (isLocalPlayer)
        {
            var weapon = GetWeapon();
            if (!_enabled)
            {
                if (weapon)
                    weapon.StopFiring();
                return;
            }
            if (weapon)
            {

                // Press starts firing and release stops it. Both calls only happen while a weapon
                // is equipped and `_enabled` is true.
                if (Input.GetButtonDown("Fire1"))
                {
                    weapon.StartFiring();
                }
                if (Input.GetButtonUp("Fire1"))
                {
                    weapon.StopFiring();
                }

                if (Input.GetKeyDown(KeyCode.E))
                {
                    DrawGizmo();
                }
            }

            // Asks the server for a fresh weapon, and Equip destroys the current one first.
            if (Input.GetKeyDown(KeyCode.H))
            {
                CmdEquip();
            }


            // Keys 1 and 2 only toggle slot visibility locally, and nothing is sent to the server.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                SetActiveWeapon(WeaponSlots.Primary);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                SetActiveWeapon(WeaponSlots.Secondary);
            }
        }
    }

    /// <summary>
    /// Draws a green 1-unit vertical line at each stored position for 10 seconds.
    /// </summary>
    private void DrawGizmo()
    {
        foreach (var capture in captureHistory)
        {
            Debug.DrawLine(capture.Value.position, capture.Value.position + new Vector3(0, 1, 0), Color.green, 10.0f);
        }
    }

    /// <summary>
    /// Shows three poses on every client: the capture before (cyan), the capture after (yellow),
    /// and the computed result (blue).
    /// </summary>
    [ClientRpc]
    void DrawGizmoRpc(PlayerCapture before, PlayerCapture after, PlayerCapture result)
    {
        DrawLineWithRotation(before.position, before.rotation, Color.cyan);
        DrawLineWithRotation(after.position, after.rotation, Color.yellow);
        DrawLineWithRotation(result.position, result.rotation, Color.blue);
    }

    void DrawLineWithRotation(Vector3 position, Quaternion rotation, Color color)
    {
        float lineLength = 2.0f;

        Vector3 forward = rotation * Vector3.forward;

        Debug.DrawLine(position, position + forward * lineLength, color, 10.0f);
    }

    [Command(requiresAuthority = true)]
    void CmdStartFiring(GameObject obj, double rtt)
    {
        var weapon = obj.GetComponent<RaycastWeapon>();
    }

    PlayerCapture Extrapolate(PlayerCapture currentCapture, PlayerCapture previousCapture, double rtt)
    {


        float angle = Quaternion.Angle(previousCapture.rotation, currentCapture.rotation);

        // LerpUnclamped with t above 1 carries the rotation past the current capture. With rtt 0.1
        // and interval 0.05, t is 3, so the rotation runs two previous-to-current steps beyond
        // current. The returned capture keeps the current position unchanged.
        Quaternion targetRotation = Quaternion.LerpUnclamped(previousCapture.rotation, currentCapture.rotation, 1 + (float)(rtt / lagCompensationSettings.captureInterval));

        double rate = (double)angle / Time.deltaTime;

        Vector3 eulerRotation = currentCapture.rotation.eulerAngles;

        float halfRttInCaptures = (float)(rtt / 2 / lagCompensationSettings.captureInterval);

        Vector3 positionDelta = currentCapture.position - previousCapture.position;
        double speed = (double)positionDelta.magnitude / Time.deltaTime;


        Debug.Log(string.Format("rtt : {0}, angle: {1}, position: {2}", rtt, angle, positionDelta.magnitude));

        Vector3 predictedPosition = currentCapture.position + positionDelta.normalized * (float)(positionDelta.magnitude * (rtt / 2));

        var capture = new PlayerCapture { position = currentCapture.position, rotation = targetRotation };

        return capture;
    }

    /// <summary>
    /// Runs on the server for the owning client only, then spawns and equips like ServerEquip.
    /// </summary>
    [Command(requiresAuthority = true)]
    void CmdEquip()
    {
        // This will be called on the server.
        GameObject weaponObject = Instantiate(weaponPrefab);
        NetworkServer.Spawn(weaponObject);
        Equip(weaponObject.GetComponent<RaycastWeapon>());
    }

    /// <summary>
    /// The host-side path, called directly from OnStartClient when this instance is the server.
    /// </summary>
    void ServerEquip()
    {
        Debug.Log("ON SERVER");

        // Spawn the weapon on the server.
        GameObject weaponObject = Instantiate(weaponPrefab);
        NetworkServer.Spawn(weaponObject);
        // Attach the weapon to the active weapon.
        Equip(weaponObject.GetComponent<RaycastWeapon>());
    }

    /// <summary>
    /// Replaces any existing weapon, sets the synced field, grants authority over the new weapon,
    /// and has every client attach it to its slot.
    /// </summary>
    [Server]
    public void Equip(RaycastWeapon newWeapon)
    {
        // Remove old weapon from scene / from the game
        if (eqWeapon)
        {
            Destroy(eqWeapon.gameObject);
            NetworkServer.Destroy(eqWeapon.gameObject);
        }

        // Set new active weapon
        eqWeapon = newWeapon;

        Debug.Log(string.Format("server spawn {0}", playerCamera));

        eqWeapon.recoil.playerCamera = playerCamera;
        eqWeapon.recoil.rigController = anim;

        // Transfer Authority over the weapon to the client.
        NetworkIdentity id = gameObject.GetComponentInParent<NetworkIdentity>();
        Debug.LogWarning(id);
        // The connection that owns this player object gains authority over the weapon, which lets
        // that client issue commands on it.
        eqWeapon.gameObject.
            GetComponent<NetworkIdentity>().
            AssignClientAuthority(id.connectionToClient);

        // Sent after the SyncVar change, so every client, host included, parents the spawned
        // object under its slot.
        RpcOnObjectSpawned(eqWeapon.gameObject);
        // On the server this only toggles slot visibility for the weapon's own slot.
        SetActiveWeapon(newWeapon.weaponSlot);
    }

    [ClientRpc]
    void RpcOnObjectSpawned(GameObject spawnedObject)
    {
        Debug.Log("Object spawned on clients!");

        Debug.Log(weaponSlots[0]);
        Debug.Log(spawnedObject);

        // The weapon's weaponSlot selects the parent, its offset sets the local position, and its
        // rotation value is the local Y angle. Scale is reset to 1.
        spawnedObject.transform.parent = weaponSlots[(int)spawnedObject.GetComponent<RaycastWeapon>().weaponSlot];
        spawnedObject.transform.localPosition = spawnedObject.GetComponent<RaycastWeapon>().offset;
        spawnedObject.transform.localRotation = Quaternion.Euler(0, spawnedObject.GetComponent<RaycastWeapon>().rotation, 0);
        spawnedObject.transform.localScale = new Vector3(1f, 1f, 1f);

        if (isOwned == true) { 
            Debug.Log(string.Format("rpc spawn {0}", playerCamera));
        }
    }

    /// <summary>
    /// An out-of-range index returns null, which makes SetActiveWeaponSlot leave all slots
    /// unchanged.
    /// </summary>
    Transform GetSlot(int index)
    {
        if (index < 0 || index >= weaponSlots.Length)
        {
            return null;
        }

        return weaponSlots[index];
    }

    void SetActiveWeapon(WeaponSlots weaponSlot)
    {
        var transformSlot = GetSlot((int)weaponSlot);
        SetActiveWeaponSlot(transformSlot, true);
    }

    /// <summary>
    /// Enables only the slot equal to slot, and only when active is true. Passing false disables
    /// every slot.
    /// </summary>
    void SetActiveWeaponSlot(Transform slot, bool active)
    {
        if (slot == null)
            return;

        foreach (var weaponSlot in weaponSlots)
        {
            weaponSlot.gameObject.SetActive(weaponSlot == slot && active);
        }
    }
}
