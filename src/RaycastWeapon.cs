/*
 * Simulates a networked gun whose bullets are time-based points moving along a curved path, with a
 * raycast between positions each frame to find hits, bounces and damage. The owning client fires
 * at a fixed rate, runs its bullets locally and asks the server to replay each shot on the other
 * clients through a command and a client RPC. Every copy of the weapon simulates and expires its
 * own bullet list in Update. Damage is applied directly on the server or sent there as a command
 * from a client.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;




public class RaycastWeapon : NetworkBehaviour
{
    public ActiveWeapon.WeaponSlots weaponSlot;

    /// <summary>
    /// Shots per second; UpdateFiring divides by it.
    /// </summary>
    public int fireRate = 10;
    public bool isFiring = false;

    public float bulletSpeed = 1000f;
    public float bulletImpulseMultiplier = 1f;
    public float bulletDrop;
    public int bulletMaxBounces;

    public ParticleSystem muzzleFlash;
    public ParticleSystem hitEffect;
    public GameObject raycastOrigin;
    public GameObject tracerEffect;

    public float rotation = -180f;
    public Vector3 offset = new Vector3(0.021f, -0.061f, 1.019f);

    public string weaponName; 
    public float bulletSpray;
    /// <summary>
    /// Fraction of the initial velocity subtracted each second in GetPosition.
    /// </summary>
    public float drag = 0.5f;
    /// <summary>
    /// Chance from 0 to 1, rolled once per shot, that a bullet reflects on a hit while bounces
    /// remain.
    /// </summary>
    public float bounceChance = 0.35f;

    [HideInInspector] 
    public WeaponRecoil recoil;
    
    private List<Bullet> _bullets = new();
    /// <summary>
    /// Lifetime in seconds; a hit also sets a bullet's time to this value so it is removed in the
    /// same frame.
    /// </summary>
    private float _ttl = 2.5f;

    private Ray _ray;
    private RaycastHit _hitInfo;

    private float _accumulatedTime;

    public void Awake()
    {      
        recoil = GetComponent<WeaponRecoil>();
    }

    private Vector3 GetPosition(Bullet bullet)
    {
        // Pos + (velocity * time) + (0.5 * gravity * time * time) + (drag * time)
        Vector3 gravity = Vector3.down * bulletDrop;
        // Equals -drag times initialVelocity, so the linear term is (1 - drag) times velocity:
        // with drag 0.5 and velocity 1000 along z, after 0.1 s the straight-line offset is 50
        // instead of 100.
        Vector3 drag = -bullet.initialVelocity.normalized * (this.drag * bullet.initialVelocity.magnitude);
        return bullet.initialPosition +
               bullet.initialVelocity * bullet.time +
               gravity * (0.5f * (bullet.time * bullet.time)) +
               drag * bullet.time;
    }

    [Client]
    public void UpdateFiring(float deltaTime)
    {
        _accumulatedTime += deltaTime;
        // Example with fireRate 10: after StartFiring the counter is 0, so the first frame fires
        // at once and drops to about -0.1; the next shot comes once frames add 0.1 s back. A long
        // frame can fire several shots in one call.
        float fireInterval = 1.0f / fireRate;
        while (_accumulatedTime >= 0.0f)
        {
            PreFireBullet(raycastOrigin.gameObject);
            _accumulatedTime -= fireInterval;
        }
    }

    [Client]
    public void StartFiring()
    {
        isFiring = true;
        _accumulatedTime = 0.0f;
    }

    [Client]
    public void StopFiring()
    {
        isFiring = false;
        // recoil comes from GetComponent in Awake and is not null-checked.
        recoil.ResetRecoil();
    }

    private void Update()
    {
        // Only the owner produces shots; other copies receive them through
        // SpawnBulletOnClientsRpc.
        if (isOwned && isFiring)
        {
            UpdateFiring(Time.deltaTime);
        }

        UpdateBullets(Time.deltaTime);
    }

    public void UpdateBullets(float deltaTime)
    {
        SimulateBullets(deltaTime);
        // Expiry runs after simulation so bullets that hit this frame are removed right away.
        DestroyBullets();
    }

    private void SimulateBullets(float deltaTime)
    {
        foreach (var bullet in _bullets)
        {
            // Positions before and after advancing time are sampled and a ray is cast between
            // them, so a fast bullet cannot pass through a thin collider between frames.
            Vector3 lastPos = GetPosition(bullet);
            bullet.time += deltaTime;
            Vector3 newPos = GetPosition(bullet);

            RaycastSegment(lastPos, newPos, bullet);
        }
    }

    private void DestroyBullets()
    {
        // Walks backward so RemoveAt does not shift elements that have not been checked yet.
        for (int i = _bullets.Count - 1; i >= 0; i--)
        {
            var bullet = _bullets[i];
            if (bullet.time >= _ttl)
            {
                // Uses the tracer that the Bullet constructor created.
                Destroy(bullet.tracer.gameObject);
                _bullets.RemoveAt(i);
            }
        }
    }

    private void RaycastSegment(Vector3 start, Vector3 end, Bullet bullet)
    {
        Vector3 direction = end - start;
        float distance = direction.magnitude;
        _ray.origin = start;
        _ray.direction = direction;

        // The ray is only as long as this frame's movement, so it only tests what the bullet
        // crossed during the frame.
        if (Physics.Raycast(_ray, out _hitInfo, distance))
        {

            EmitHitEffect(_hitInfo.point, _hitInfo.normal);

            if (bullet.tracer)
            {
                bullet.tracer.transform.position = _hitInfo.point;
            }

            // Marks the bullet for removal; a bounce below resets this.
            bullet.time = _ttl;

            // Only the shooter's copy deals damage, so replayed copies on other clients cannot
            // count a hit twice.
            if (isOwned)
            {
                Debug.Log(_hitInfo.collider.gameObject.name);
                var health = _hitInfo.collider.gameObject.GetComponentInParent<Health>();

                if (health && !isServer)
                {
                    AddDamageCmd(health);
                }
                else if (health && isServer)
                {
                    // On a host the server is local, so damage is applied directly with no
                    // command.
                    health.AddDamage(25f);
                }
            }
            
            if (bullet.bounces > 0 && bullet.isMustBounce)
            {
                // A bounce restarts the path from the hit point with the velocity reflected about
                // the surface normal, so GetPosition measures time from the bounce.
                bullet.time = 0.0f;
                bullet.initialPosition = _hitInfo.point;
                bullet.initialVelocity = Vector3.Reflect(bullet.initialVelocity, _hitInfo.normal);
                bullet.bounces--;
            }
        }
        else
        {
            if (bullet.tracer)
            {
                bullet.tracer.transform.position = end;
                bullet.tracer.transform.rotation = Quaternion.LookRotation(direction.normalized);
            }
        }
    }

    [Command]
    void AddDamageCmd(Health health)
    {
        health.AddDamage(25f);
    }

    [ClientRpc]
    private void EmitHitEffectRpc(Vector3 point, Vector3 normal)
    {
        // Skips the owning client, which has already played the effect locally.
        if (isOwned)
        {
            return;
        }
        
        EmitHitEffect(point, normal);
    }

    private void EmitHitEffect(Vector3 point, Vector3 normal)
    {
        var hitTransform = hitEffect.transform;
        hitTransform.position = point;
        hitTransform.forward = normal;
        hitEffect.Emit(1);
    }

    [ClientRpc]
    private void EmitMuzzleFlashRpc()
    {
        if (isOwned)
        {
            return;
        }

        EmitMuzzleFlash();
    }

    public void EmitMuzzleFlash()
    {
        muzzleFlash.Emit(1);
    }

    [Client]
    public void PreFireBullet(GameObject origin)
    {
        // Spray is added to each axis of the scaled velocity, so with speed 1000 a spray of 10
        // changes the direction only slightly.
        Vector3 velocity = origin.transform.forward * bulletSpeed;
        velocity.x += Random.Range(-bulletSpray, bulletSpray);
        velocity.y += Random.Range(-bulletSpray, bulletSpray);
        velocity.z += Random.Range(-bulletSpray, bulletSpray);
        // The bounce roll is made here and sent with the shot, so every client agrees on whether
        // this bullet bounces.
        bool isMustBounce = Random.value <= bounceChance;

        // The origin argument sets the direction, while the start position always comes from
        // raycastOrigin.
        FireBullet(raycastOrigin.gameObject, velocity, isMustBounce);
        // Local simulation comes first so the shooter sees the shot at once; the server then
        // relays it to the other clients.
        CmdSpawnBullet(velocity, isMustBounce);
    }

    private void FireBullet(GameObject origin, Vector3 velocity, bool isMustBounce)
    {
        if (isOwned)
        {
            // Recoil applies only to the shooter; replayed shots still show the muzzle flash and
            // tracer.
            recoil.GenerateRecoil(weaponName);
        }

        EmitMuzzleFlash();
        Bullet bullet = new Bullet(origin.transform.position, velocity, tracerEffect);
        bullet.bounces = bulletMaxBounces;
        bullet.isMustBounce = isMustBounce;
        _bullets.Add(bullet);
    }

    [Command]
    void CmdSpawnBullet(Vector3 velocity, bool isMustBounce)
    {
        SpawnBulletOnClientsRpc(velocity, isMustBounce);
    }

    [ClientRpc]
    void SpawnBulletOnClientsRpc(Vector3 velocity, bool isMustBounce)
    {
        // The owner already added this bullet in PreFireBullet, so the owner's copy ignores the
        // relay.
        if (isOwned)
        {
            return;
        }

        FireBullet(raycastOrigin.gameObject, velocity, isMustBounce);
    }

    private class Bullet
    {
        public float time;
        public Vector3 initialPosition;
        public Vector3 initialVelocity;
        public GameObject tracer;
        public int bounces;
        public bool isMustBounce;

        /// <summary>
        /// Creates a tracer object for each bullet, starting at the muzzle and facing along the
        /// velocity; DestroyBullets destroys it when the bullet expires.
        /// </summary>
        public Bullet(Vector3 initialPosition, Vector3 initialVelocity, GameObject tracer)
        {
            time = 0.0f;
            this.initialPosition = initialPosition;
            this.initialVelocity = initialVelocity;
            this.tracer = Object.Instantiate(tracer, initialPosition, Quaternion.identity);
            this.tracer.transform.position = initialPosition;
            this.tracer.transform.rotation = Quaternion.LookRotation(initialVelocity.normalized);
        }

        public Bullet()
        {
        }
    }
}
