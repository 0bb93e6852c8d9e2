using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>One test for each thing the game does, through the example's scene and host start, played as a player would.</summary>
public class GameplayTests
{
    /// <summary>
    /// Each test builds its own scene, so nothing a test changes on the host carries into the next.
    /// </summary>
    readonly Scene scene = Scene.Start();
    GameObject host => scene.host;
    ThirdPersonCharacterController character => host.GetComponent<ThirdPersonCharacterController>();
    ThridPersonAimController aim => host.GetComponent<ThridPersonAimController>();
    RaycastWeapon weapon => host.GetComponent<ActiveWeapon>().GetActiveWeapon();
    string state => character.GetStateMachine().GetCurrentState().GetType().Name;
    Vector3 position => host.transform.position;

    /// <summary>
    /// Every key listed is held for each of the frames. The assertions assume 60 frames a second,
    /// so 30 frames cover half a second.
    /// </summary>
    static void Play(int frames, params KeyCode[] keys)
    {
        for (int i = 0; i < frames; i++)
            Engine.Frame(keys);
    }

    static void Look(int frames, float mouseX, float mouseY)
    {
        for (int i = 0; i < frames; i++)
            Engine.Frame(null, mouseX, mouseY);
    }

    /// <summary>
    /// Console.Out is process-wide and is restored in finally, so a throwing play cannot leave
    /// later output captured.
    /// </summary>
    static string Output(Action play)
    {
        var (writer, console) = (new StringWriter(), Console.Out);
        Console.SetOut(writer);
        try { play(); }
        finally { Console.SetOut(console); }
        return writer.ToString();
    }

    /// <summary>
    /// Zero spray makes the shot go exactly along the aim, so hit points and damage are
    /// predictable. A bounce chance of 1 makes every bounce happen.
    /// </summary>
    void Fire(float bounceChance)
    {
        (weapon.bulletSpray, weapon.bounceChance) = (0, bounceChance);
        Play(1, KeyCode.Mouse0);
    }

    [Fact]
    public void WalkMovesAlongTheBodysFacingAtMoveSpeedOrAimSpeed()
    {
        // The first frames let the host settle before anything is measured.
        Play(10);
        // Body and camera yaw both set to 180 point the walk along -z, so the distance covered is
        // start.z minus position.z.
        host.transform.rotation = Quaternion.Euler(0, 180, 0);
        aim.xState.Value = 180;
        // Two frames let the state change to WalkState before the measured half second starts.
        Play(2, KeyCode.W);
        Assert.Equal("WalkState", state);
        var start = position;
        Play(30, KeyCode.W);
        Assert.Equal(character.moveSpeed / 2, start.z - position.z, 3);
        Assert.Equal(start.x, position.x, 3);

        start = position;
        Play(30, KeyCode.W, KeyCode.Mouse1);
        Assert.Equal(character.aimSpeed / 2, start.z - position.z, 3);
        var animator = host.GetComponent<Animator>();
        Assert.True(animator.GetBool(Animator.StringToHash("IsAiming")));
        // Aiming halves the walk animation speed.
        Assert.Equal(0.5f, animator.GetFloat(Animator.StringToHash("AnimSpeed")));

        Play(2);
        Assert.Equal("IdleState", state);
    }

    [Fact]
    public void JumpRisesAboutJumpHeightLandsThenWalksAndIdles()
    {
        Play(10);
        Play(1, KeyCode.Space);
        Assert.Equal("JumpState", state);
        var states = new List<string>();
        float top = 0;
        for (int i = 0; i < 90; i++)
        {
            Play(1);
            // Ninety frames is a second and a half, long enough to rise, land, walk and idle. The
            // highest point must come within 0.3 below jumpHeight.
            top = Math.Max(top, position.y);
            states.Add(state);
        }
        Assert.InRange(top, character.jumpHeight - 0.3f, character.jumpHeight);
        // Distinct keeps the order of first appearance, so this also checks the order of the
        // states.
        Assert.Equal(new[] { "JumpState", "WalkState", "IdleState" }, states.Distinct());
        Assert.Equal(0, position.y, 3);
    }

    [Fact]
    public void CrouchResizesTheControllerMovesAtCrouchSpeedAndRestores()
    {
        var controller = host.GetComponent<CharacterController>();
        Play(10);
        var (height, center) = (controller.height, controller.center);
        Play(1, KeyCode.C);
        Assert.Equal("CrouchState", state);
        Assert.Equal(character.chc_crouch_height, controller.height);
        Assert.Equal(character.chc_crouch_center, controller.center.y);
        var start = position;
        Play(30, KeyCode.W);
        Assert.Equal(character.crouchSpeed / 2, position.z - start.z, 3);

        Play(1);
        Play(1, KeyCode.LeftControl);
        Assert.Equal("IdleState", state);
        // Equality is exact, so leaving the crouch must restore the controller's original height
        // and center.
        Assert.Equal((height, center), (controller.height, controller.center));
    }

    [Fact]
    public void ProneShiftsTheOffsetsAndCrouchPutsThemBackExactly()
    {
        var controller = host.GetComponent<CharacterController>();
        var shoulder = GameObject.FindGameObjectWithTag("VirtualCamera").GetComponent<Cinemachine3rdPersonFollow>();
        var constraint = character.weaponPositionConstraint;
        Play(10);
        var (offset, shoulderOffset) = (constraint.data.offset, shoulder.ShoulderOffset);
        Play(1, KeyCode.Z);
        Assert.Equal("ProneState", state);
        Assert.Equal((character.chc_prone_height, character.chc_prone_center), (controller.height, controller.center.y));
        // These are the fixed shifts prone adds. Crouching afterwards must undo them exactly, with
        // no drift left.
        Assert.Equal(offset + new Vector3(-0.1f, 0f, 0.09f), constraint.data.offset);
        Assert.Equal(shoulderOffset + new Vector3(-0.1f, 0.5f, 0f), shoulder.ShoulderOffset);

        var start = position;
        Play(30, KeyCode.W);
        Assert.Equal(character.proneSpeed / 2, position.z - start.z, 3);
        start = position;
        Play(30, KeyCode.W, KeyCode.Mouse1);
        Assert.Equal(character.proneAimSpeed / 2, position.z - start.z, 3);

        Play(1);
        Play(1, KeyCode.Z);
        Assert.Equal("CrouchState", state);
        Assert.Equal((offset, shoulderOffset), (constraint.data.offset, shoulder.ShoulderOffset));
    }

    [Fact]
    public void MouseTurnsTheCameraAndTheBodyFollowsAtRotationSpeed()
    {
        Play(10);
        var pitch = aim.yState.Value;
        Look(30, 1, 0.1f);
        // The camera target is the body's child, so the body's turn after it in the frame carries it along.
        Assert.InRange(aim.cameraLookAt.eulerAngles.y - aim.xState.m_MaxSpeed / 2, 0, aim.rotationSpeed / 60 + 0.01f);
        // Pitch moves by m_MaxSpeed per second per unit of input: 0.1 input for half a second
        // gives m_MaxSpeed * 0.05.
        Assert.Equal(pitch + aim.yState.m_MaxSpeed * 0.1f / 2, aim.cameraLookAt.eulerAngles.x, 2);
        Assert.Equal(aim.cameraLookAt.rotation, Camera.main.transform.rotation);
        // The body turns at rotationSpeed degrees a second, so after half a second it lags the
        // camera by the limit.
        Assert.InRange(host.transform.eulerAngles.y, aim.rotationSpeed / 2 - 1, aim.rotationSpeed / 2 + 0.01f);

        // Five idle seconds let the body catch up with the camera's yaw to within one frame's
        // turn.
        Play(300);
        Assert.InRange(host.transform.eulerAngles.y - aim.xState.m_MaxSpeed / 2, -aim.rotationSpeed / 60, aim.rotationSpeed / 60);
    }

    [Fact]
    public void TheAimPointSitsWhereTheCameraLooksAndTheGunPivotFacesIt()
    {
        var aimPoint = host.GetComponentInChildren<AimPointMovement>().transform;
        var pivot = host.GetComponent<GunPivotAim>().gunPivot;
        Play(10);
        // The aim point starts 7.5 ahead, where the shot's hit effect also lands.
        Assert.Equal(7.5f, aimPoint.position.z, 3);
        Assert.True((pivot.forward - (aimPoint.position - pivot.position).normalized).magnitude < 1e-3f);

        Look(8, 0, -0.2f);
        Play(2);
        var camera = Camera.main.transform;
        // After looking down, the aim point is expected exactly 100 units along the camera's
        // forward.
        Assert.True((aimPoint.position - (camera.position + camera.forward * 100)).magnitude < 1e-3f);
    }

    [Fact]
    public void EachPlayerHoldsAWeaponInSlot0AndHReplacesTheHostPlayers()
    {
        Play(1);
        foreach (var player in new[] { scene.host, scene.target })
        {
            var activeWeapon = player.GetComponent<ActiveWeapon>();
            var held = activeWeapon.GetActiveWeapon();
            Assert.Equal(scene.weaponPrefab.name + "(Clone)", held.name);
            Assert.Same(activeWeapon.weaponSlots[0], held.transform.parent);
            // The weapon must belong to the same connection as its player.
            Assert.Same(player.GetComponent<NetworkIdentity>().connectionToClient, held.GetComponent<NetworkIdentity>().connectionToClient);
            Assert.Same(activeWeapon.playerCamera, held.recoil.playerCamera);
            Assert.Same(activeWeapon.anim, held.recoil.rigController);
        }

        var old = weapon;
        Play(1, KeyCode.H);
        // The replaced weapon is destroyed, so it tests false as a Unity object.
        Assert.False(old);
        Assert.True(weapon);
        Assert.Same(host.GetComponent<ActiveWeapon>().weaponSlots[0], weapon.transform.parent);

        // A weapon of the secondary slot goes to that slot.
        scene.weaponPrefab.GetComponent<RaycastWeapon>().weaponSlot = ActiveWeapon.WeaponSlots.Secondary;
        Play(1);
        Play(1, KeyCode.H);
        Assert.Same(host.GetComponent<ActiveWeapon>().weaponSlots[1], weapon.transform.parent);
    }

    [Fact]
    public void Alpha2ShowsTheSecondarySlotAndAlpha1ThePrimary()
    {
        var slots = host.GetComponent<ActiveWeapon>().weaponSlots;
        Play(1);
        Play(1, KeyCode.Alpha2);
        Assert.Equal((false, true), (slots[0].gameObject.activeSelf, slots[1].gameObject.activeSelf));
        Play(1, KeyCode.Alpha1);
        Assert.Equal((true, false), (slots[0].gameObject.activeSelf, slots[1].gameObject.activeSelf));
    }

    [Fact]
    public void FiringShootsAtFireRateWithRecoilAndLettingGoRestartsThePattern()
    {
        Play(10);
        var recoil = weapon.recoil;
        var pitch = aim.yState.Value;
        (weapon.bulletSpray, weapon.bounceChance) = (0, 0);
        // With the fire rate, nine held frames give exactly two shots. Releasing adds none.
        Play(9, KeyCode.Mouse0);
        Assert.Equal(2, weapon.muzzleFlash.particleCount);
        Assert.Equal(2, weapon.hitEffect.particleCount);
        Assert.Equal(7.5f, weapon.hitEffect.transform.position.z, 3);
        Assert.Equal("weapon_recoil_" + weapon.weaponName, host.GetComponent<ActiveWeapon>().anim.playedState);

        Play(10);
        Assert.Equal(2, weapon.muzzleFlash.particleCount);
        // Each shot kicks pitch up by the next entry of the recoil pattern.
        Assert.Equal(pitch - recoil.recoilPattern[0].y - recoil.recoilPattern[1].y, aim.yState.Value, 3);

        pitch = aim.yState.Value;
        Fire(0);
        Play(10);
        // A shot after letting go uses entry 0 again, so the pattern has restarted.
        Assert.Equal(pitch - recoil.recoilPattern[0].y, aim.yState.Value, 3);
    }

    [Fact]
    public void EachHitTakes25OffTheTargetAndTheWallTakesNothing()
    {
        var target = scene.target.GetComponent<Health>();
        Play(10);
        Fire(0);
        // One more frame lets the damage arrive before health is read.
        Play(1);
        Assert.Equal(75, target.sync_health);

        Look(18, 1, 0);
        Play(10);
        Fire(0);
        // Turned right, the shot hits the wall at x 3.5, and no one's health changes.
        Assert.Equal(3.5f, weapon.hitEffect.transform.position.x, 3);
        Assert.Equal((75f, 100f), (target.sync_health, host.GetComponent<Health>().sync_health));
    }

    [Fact]
    public void ABouncedBulletKillsTheShooterWhoRespawnsFiveSecondsLater()
    {
        var health = host.GetComponent<Health>();
        var bone = host.GetComponentInChildren<Rigidbody>();
        Play(10);
        Play(20, KeyCode.W);
        Look(18, 1, 0);
        Look(4, 0, 1);
        Play(60);
        // Each hit takes 25, so four bounced hits kill. Eight tries stop the loop if bounces miss.
        for (int i = 0; i < 8 && health.sync_health > 0; i++)
        {
            Fire(1);
            Play(10);
        }
        Assert.Equal("DeadState", state);
        // Dead, the body goes ragdoll: bones leave kinematic and the animator is off.
        Assert.False(bone.isKinematic);
        Assert.False(host.GetComponent<Animator>().enabled);

        var (shots, yaw) = (weapon.muzzleFlash.particleCount, host.transform.eulerAngles.y);
        Play(10, KeyCode.Mouse0);
        Look(10, 1, 0);
        // While dead, firing and looking do nothing.
        Assert.Equal((shots, yaw), (weapon.muzzleFlash.particleCount, host.transform.eulerAngles.y));

        Play(5 * 60);
        Assert.Equal("IdleState", state);
        Assert.Equal(100, health.sync_health);
        Assert.True(bone.isKinematic);
        Assert.True(host.GetComponent<Animator>().enabled);
        // Respawn puts the host at the first start position with full health.
        Assert.Equal(NetworkManager.startPositions[0].position, position);
        Fire(0);
        Assert.Equal(shots + 1, weapon.muzzleFlash.particleCount);
    }

    [Fact]
    public void EDrawsTheLastTenCaptures()
    {
        var positions = new List<Vector3>();
        Play(10);
        for (int i = 0; i < 30; i++)
        {
            Play(1, KeyCode.W);
            positions.Add(position);
        }
        // Drawn lines are read from the console as "DrawLine from to color".
        var lines = Output(() => Play(1, KeyCode.E)).Split('\n').Where(l => l.StartsWith("DrawLine"));
        // Only the ten latest positions are drawn, each as a green line one unit up.
        Assert.Equal(positions.TakeLast(10).Select(p => $"DrawLine {p} {p + new Vector3(0, 1, 0)} {Color.green}"), lines);
    }

    [Fact]
    public void WalkingIntoThePickupSpawnsAWeaponButABodyWithoutActiveWeaponDoesNot()
    {
        Play(10);
        // The clone keeps the prefab's tag, so the spawned weapon can be found by it.
        scene.weaponPrefab.tag = "Picked up";
        Assert.Contains("Weapon spawned", Output(() => Play(40, KeyCode.S)));
        Assert.Same(NetworkServer.localConnection, GameObject.FindGameObjectWithTag("Picked up").GetComponent<NetworkIdentity>().connectionToClient);

        var body = new GameObject("Body");
        body.transform.position = new Vector3(0, 0, -1);
        body.AddComponent<NetworkIdentity>();
        var controller = body.AddComponent<CharacterController>();
        controller.center = new Vector3(0, 1, 0);
        // This body has no ActiveWeapon, so touching the pickup spawns nothing.
        Assert.DoesNotContain("Weapon spawned", Output(() => controller.Move(new Vector3(0, 0, -2))));
    }

    [Fact]
    public void ThePlatformGoesOutAndBackOnTheServer()
    {
        var platform = scene.platform.GetComponent<Platform>();
        var xs = new List<float>();
        for (int i = 0; i < 300; i++)
        {
            Play(1);
            xs.Add(scene.platform.transform.position.x);
        }
        // back is the lowest x after the turn, so the outward leg is not counted.
        int turn = xs.IndexOf(xs.Max()), back = xs.IndexOf(xs.Skip(turn).Min());
        float step = platform.moveSpeed / 60;
        // maxDistance and 0.5 are compared with the squared x, allowing a few frames' overshoot.
        Assert.InRange(xs[turn] * xs[turn], platform.maxDistance, platform.maxDistance + 5 * step);
        Assert.InRange(xs[back] * xs[back], 0.5f - 2 * step, 0.5f);
        // After turning back, the platform moves one moveSpeed/60 step each frame.
        Assert.Equal(xs[back] + 10 * step, xs[back + 10], 3);
    }

    [Fact]
    public void WalkingIntoTheCratePushesItUnlessItIsKinematic()
    {
        var crate = scene.crate.GetComponent<Rigidbody>();
        Play(10);
        Play(40, KeyCode.A);
        // The push sets velocity straight along the walk at pushPower.
        Assert.Equal(new Vector3(-character.pushPower, 0, 0), crate.velocity);

        (crate.velocity, crate.isKinematic) = (Vector3.zero, true);
        Play(10, KeyCode.A);
        // A kinematic crate gains no velocity from the push.
        Assert.Equal(Vector3.zero, crate.velocity);
    }
}
