/*
 * Each frame, on the owning client only, moves this object to the point where the main camera's
 * forward ray hits a collider, or 100 units ahead if it hits nothing.
 */
using UnityEngine;
using Mirror;

public class AimPointMovement : NetworkBehaviour
{
    public Camera mainCamera;

    private Ray ray;
    private RaycastHit hitInfo;

    [Client]
    void Start()
    {
        if (!isOwned)
            return;

        // Only the owner resolves Camera.main. Other copies return before Update uses mainCamera.
        mainCamera = Camera.main;
    }

    // Update is called once per frame
    [Client]
    void Update()
    {
        if (!isOwned)
            return;

        ray.origin = mainCamera.transform.position;
        ray.direction = mainCamera.transform.forward;

        if (Physics.Raycast(ray, out hitInfo))
        {
            transform.position = hitInfo.point;
        }
        else { transform.position = mainCamera.transform.position + mainCamera.transform.forward * 100; }
    }
}
