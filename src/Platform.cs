/*
 * On the server, slides the object along moveDirection at moveSpeed units per second and reverses
 * once the squared distance from the start exceeds maxDistance. For example, a maxDistance of 25
 * turns it at about 5 units. It heads outward again once the squared distance falls below 0.5.
 */
using Mirror;
using UnityEngine;

public class Platform : NetworkBehaviour
{
    public Vector3 moveDirection;
    public float moveSpeed;
    public float maxDistance;

    Vector3 _initialPosition;

    bool _switch = false;

    // Start is called before the first frame update
    void Start()
    {
        _initialPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (isServer == false)
            return;

        if (_switch == true)
        {
            transform.position -= (moveDirection * (moveSpeed * Time.deltaTime));

        }
        else { transform.position += (moveDirection * (moveSpeed * Time.deltaTime)); }
           

        if ((transform.position - _initialPosition).sqrMagnitude > maxDistance)
        {
            _switch = true;
        }
        else if (_switch == true)
        {
            if ((transform.position - _initialPosition).sqrMagnitude < 0.5f)
            {
                _switch = false;
            }
        }

    }
}
