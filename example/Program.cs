using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Starts the host and plays one frame of input per line of standard input (or `*N` frames), then prints the
// host player's status. Keys by KeyCode name (W A S D Space C LeftControl Z E H Alpha1 Alpha2 Mouse0 Mouse1),
// and MouseX=n / MouseY=n for the mouse's movement.
var scene = Scene.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    var keys = new List<KeyCode>();
    float mouseX = 0, mouseY = 0;
    int frames = 1;
    foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        if (word.StartsWith("MouseX=") && float.TryParse(word[7..], CultureInfo.InvariantCulture, out var x))
            mouseX = x;
        else if (word.StartsWith("MouseY=") && float.TryParse(word[7..], CultureInfo.InvariantCulture, out var y))
            mouseY = y;
        else if (word.StartsWith('*') && int.TryParse(word[1..], out var n))
            frames = n;
        else if (Enum.TryParse(word, out KeyCode key) && Enum.IsDefined(key))
            keys.Add(key);
        else
            Console.Error.WriteLine($"unknown input: {word}");
    }
    for (int i = 0; i < frames; i++)
        Engine.Frame(keys, mouseX, mouseY);

    var host = scene.host.transform;
    var slots = scene.host.GetComponent<ActiveWeapon>().weaponSlots;
    Console.WriteLine(string.Create(CultureInfo.InvariantCulture,
        $"t={Time.time:F2} state={scene.host.GetComponent<ThirdPersonCharacterController>().GetStateMachine().GetCurrentState().GetType().Name}" +
        $" pos={Format(host.position)} height={scene.host.GetComponent<CharacterController>().height:F2} yaw={host.eulerAngles.y:F1}" +
        $" health={scene.host.GetComponent<Health>().sync_health} target={scene.target.GetComponent<Health>().sync_health}" +
        $" slot={(slots[1].gameObject.activeSelf ? ActiveWeapon.WeaponSlots.Secondary : ActiveWeapon.WeaponSlots.Primary)}" +
        $" platform={Format(scene.platform.transform.position)} crate={Format(scene.crate.GetComponent<Rigidbody>().velocity)}" +
        $" aim={Format(scene.host.GetComponentInChildren<AimPointMovement>().transform.position)}"));
}

static string Format(Vector3 v) => FormattableString.Invariant($"({v.x:F2},{v.y:F2},{v.z:F2})");
