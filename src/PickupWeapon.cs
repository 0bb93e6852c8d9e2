/*
 * When a collider with ActiveWeapon enters this trigger on the server, spawns a new weaponPrefab
 * instance owned by that player's connection. It neither equips nor parents the weapon.
 */
using Mirror;
using UnityEngine;

public class PickupWeapon : NetworkBehaviour

{


    public RaycastWeapon weaponPrefab;

    void OnTriggerEnter(Collider other)
    {

        if(other.gameObject.GetComponent<ActiveWeapon>())
        {
            if (isServer)
            {
                NetworkIdentity player = other.gameObject.GetComponentInParent<NetworkIdentity>();
                if(player != null)
                {
                    GameObject weapon =  Instantiate(weaponPrefab.gameObject);

                    NetworkServer.Spawn(weapon, player.connectionToClient);

                    Debug.Log("Weapon spawned");
                }
                else { Debug.LogError("Player object is missing NetworkIdentity component."); }
            }
        }
    }
}
