/*
 * Builds a small test level and two networked players in code, in an order the later calls rely
 * on. Start resets the engine first, then lays out solid boxes, the cameras and a start position,
 * builds the weapon and player templates under an inactive holder, adds the moving platform and
 * the weapon pickup, and only then starts the host. The player template wires one shared rig
 * Animator, the aim controller, the gun pivot and the weapon slots into the components that read
 * them. Both players are clones of that one template, differing only in position, facing and
 * connection.
 */
using Cinemachine;
using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Builds in code what the engine's scene and prefabs hold, then starts the host and spawns a player for
/// each connection, as the NetworkManager does: the host player at start position 0 and, for a remote
/// connection, the target 8 units ahead.
/// </summary>
public class Scene
{
    public GameObject host, target, wall, crate, platform, pickup, weaponPrefab;

    public static Scene Start()
    {
        Engine.Reset();
        var scene = new Scene();
        // Box centres the collider on the position, so the ground, 1 high at y -0.5, has its top
        // face at y 0, where the players stand; the wall spans x 3.5 to 4.5 and z -3 to 3, and the
        // crate spans x -3.5 to -2.5.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(50, 1, 50));
        scene.wall = Box("Wall", new Vector3(4, 1.5f, 0), new Vector3(1, 3, 6));
        scene.crate = Box("Crate", new Vector3(-3, 0.5f, 0), Vector3.one);
        scene.crate.AddComponent<Rigidbody>();
        // Camera.main finds this camera by its tag, and the virtual camera moves it in LateUpdate.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var virtualCamera = new GameObject("Virtual Camera") { tag = "VirtualCamera" };
        virtualCamera.AddComponent<CinemachineVirtualCamera>();
        // With this offset the main camera sits 1 unit above and 4 behind its Follow target,
        // turned by the target's rotation: for a target at the origin facing +z, that is (0, 1,
        // -4).
        virtualCamera.AddComponent<Cinemachine3rdPersonFollow>().ShoulderOffset = new Vector3(0, 1, -4);
        NetworkManager.startPositions.Add(new GameObject("Start Position").transform);

        // Prefab templates sit under an inactive holder, so they never play.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        scene.weaponPrefab = WeaponPrefab(prefabs.transform);
        var playerPrefab = PlayerPrefab(prefabs.transform, scene.weaponPrefab);

        scene.platform = Box("Platform", new Vector3(0, 0.5f, -6), new Vector3(2, 0.2f, 2));
        scene.platform.AddComponent<NetworkIdentity>();
        var platform = scene.platform.AddComponent<Platform>();
        (platform.moveDirection, platform.moveSpeed, platform.maxDistance) = (new Vector3(1, 0, 0), 1, 4);
        scene.pickup = Box("Pickup", new Vector3(0, 1, -3), new Vector3(2, 2, 1));
        // As a trigger, the pickup never stops a controller, and a Move that brings a player into
        // its box sends it OnTriggerEnter; the box spans z -3.5 to -2.5, across the path just
        // behind the start.
        scene.pickup.GetComponent<BoxCollider>().isTrigger = true;
        scene.pickup.AddComponent<NetworkIdentity>();
        scene.pickup.AddComponent<PickupWeapon>().weaponPrefab = scene.weaponPrefab.GetComponent<RaycastWeapon>();

        // StartHost must come first: it creates localConnection, and AddPlayerForConnection reads
        // conn.identity, so passing the still-null connection would throw.
        NetworkServer.StartHost();
        scene.host = Object.Instantiate(playerPrefab, NetworkManager.startPositions[0].position, Quaternion.identity);
        NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, scene.host);
        scene.target = Object.Instantiate(playerPrefab, new Vector3(0, 0, 8), Quaternion.Euler(0, 180, 0));
        // A fresh connection that is not the local one, so the target belongs to a remote client,
        // and isOwned and isLocalPlayer are false on its behaviours.
        NetworkServer.AddPlayerForConnection(new NetworkConnectionToClient(), scene.target);
        return scene;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        child.transform.localPosition = localPosition;
        return child;
    }

    static GameObject WeaponPrefab(Transform prefabs)
    {
        var weapon = Child("Rifle", prefabs, Vector3.zero);
        weapon.AddComponent<NetworkIdentity>();
        var raycastWeapon = weapon.AddComponent<RaycastWeapon>();
        raycastWeapon.weaponName = "rifle";
        raycastWeapon.muzzleFlash = Child("Muzzle Flash", weapon.transform, Vector3.zero).AddComponent<ParticleSystem>();
        raycastWeapon.hitEffect = Child("Hit Effect", weapon.transform, Vector3.zero).AddComponent<ParticleSystem>();
        // The weapon sits turned `rotation` degrees in its slot; the origin turns back, so shots leave along the gun pivot.
        raycastWeapon.raycastOrigin = Child("Raycast Origin", weapon.transform, Vector3.zero);
        raycastWeapon.raycastOrigin.transform.localRotation = Quaternion.Euler(0, -raycastWeapon.rotation, 0);
        raycastWeapon.tracerEffect = Child("Tracer", prefabs, Vector3.zero);
        raycastWeapon.bulletDrop = 1;
        raycastWeapon.bulletSpray = 2;
        raycastWeapon.bulletMaxBounces = 1;
        var recoil = weapon.AddComponent<WeaponRecoil>();
        // The pattern wraps, so shots 1 to 4 take (0,1), (0.5,2), (-0.5,3), then (0,1) again; the
        // second shot lowers the pitch by 2 over 0.05 s, 40 degrees a second.
        recoil.recoilPattern = new[] { new Vector2(0, 1), new Vector2(0.5f, 2), new Vector2(-0.5f, 3) };
        recoil.duration = 0.05f;
        return weapon;
    }

    static GameObject PlayerPrefab(Transform prefabs, GameObject weaponPrefab)
    {
        var player = Child("Player", prefabs, Vector3.zero);
        player.AddComponent<NetworkIdentity>();
        var controller = player.AddComponent<CharacterController>();
        // With the default height of 2, the box runs from y 0 to 2 above the player's origin, so
        // the feet sit at the origin.
        controller.center = new Vector3(0, 1, 0);
        player.AddComponent<Animator>();
        var rig = Child("Rig", player.transform, Vector3.zero);
        var ragdoll = player.AddComponent<Ragdoll>();
        // The rig's Animator is shared: ActiveWeapon.anim gets the same one below.
        ragdoll._animatorRigs = rig.AddComponent<Animator>();
        Child("Spine", rig.transform, new Vector3(0, 1.2f, 0)).AddComponent<Rigidbody>();

        // Each pair of values below gives a height of twice the center (1.4 with 0.7, 1 with 0.5),
        // as the default pairs 2 with 1, so if they are used as center y and height, the box
        // bottom stays at the feet.
        var character = player.AddComponent<ThirdPersonCharacterController>();
        character.weaponPositionConstraint = Child("Weapon Position", rig.transform, Vector3.zero).AddComponent<MultiPositionConstraint>();
        (character.chc_crouch_center, character.chc_crouch_height) = (0.7f, 1.4f);
        (character.chc_prone_center, character.chc_prone_height) = (0.5f, 1f);
        player.AddComponent<Health>();

        var aim = player.AddComponent<ThridPersonAimController>();
        aim.cameraLookAt = Child("Camera Look At", player.transform, new Vector3(0, 1.6f, 0)).transform;
        aim.characterController = controller;
        // Yaw wraps within 0 to 360: at 350, a gain of 20 gives 370, and ((370 - 0) % 360 + 360) %
        // 360 = 10.
        aim.xState = new AxisState { m_InputAxisName = "Mouse X", m_MaxSpeed = 300, m_MinValue = 0, m_MaxValue = 360, m_Wrap = true };
        // Pitch starts at 8 and is clamped to -60..60 rather than wrapped.
        aim.yState = new AxisState { Value = 8, m_InputAxisName = "Mouse Y", m_MaxSpeed = 300, m_MinValue = -60, m_MaxValue = 60 };

        var gunPivot = Child("Gun Pivot", player.transform, new Vector3(0.3f, 1.4f, 0));
        var activeWeapon = player.AddComponent<ActiveWeapon>();
        // Index 0 is the primary slot and index 1 the secondary; the status line reads the active
        // slot from whether index 1 is active.
        activeWeapon.weaponSlots = new[] { Child("Primary", gunPivot.transform, Vector3.zero).transform, Child("Secondary", gunPivot.transform, Vector3.zero).transform };
        activeWeapon.anim = ragdoll._animatorRigs;
        activeWeapon.playerCamera = aim;
        activeWeapon.weaponPrefab = weaponPrefab;

        // For a host at the origin facing +z, this point starts at (0, 1.6, 8), inside the
        // target's box, which spans y 0 to 2 at z 8.
        var aimTarget = Child("Aim Target", player.transform, new Vector3(0, 1.6f, 8));
        aimTarget.AddComponent<AimPointMovement>();
        var pivotAim = player.AddComponent<GunPivotAim>();
        (pivotAim.gunPivot, pivotAim.aimTarget) = (gunPivot.transform, aimTarget.transform);
        return player;
    }
}
