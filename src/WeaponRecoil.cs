using UnityEngine;

/// <summary>
/// Kicks the owner's aim for each shot: the pattern is walked shot by shot and wraps round, and each step
/// (x sideways, y upward, in degrees) is spread over duration seconds.
/// </summary>
public class WeaponRecoil : MonoBehaviour
{
    [HideInInspector] public ThridPersonAimController playerCamera;
    [HideInInspector] public Animator rigController;

    public Vector2[] recoilPattern;
    public float duration;

    private int _index;
    private Vector2 _step;
    private float _time;

    public void GenerateRecoil(string weaponName)
    {
        _step = recoilPattern[_index];
        _index = (_index + 1) % recoilPattern.Length;
        _time = duration;
        rigController.Play("weapon_recoil_" + weaponName);
    }

    public void ResetRecoil()
    {
        _index = 0;
    }

    void Update()
    {
        if (_time <= 0)
            return;

        float deltaTime = Mathf.Min(Time.deltaTime, _time);
        playerCamera.yState.Value -= _step.y * deltaTime / duration;
        playerCamera.xState.Value += _step.x * deltaTime / duration;
        _time -= deltaTime;
    }
}
