// Stand-in for the Cinemachine package: a virtual camera that puts the main camera behind its Follow target,
// the third-person body's shoulder offset, and the input axes of a free-look camera.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings { }

    public struct AxisState
    {
        public float Value;
        public string m_InputAxisName;
        public float m_MaxSpeed;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;

        public void Update(float deltaTime)
        {
            Value += Input.GetAxis(m_InputAxisName) * m_MaxSpeed * deltaTime;
            float range = m_MaxValue - m_MinValue;
            if (m_Wrap)
                Value = ((Value - m_MinValue) % range + range) % range + m_MinValue;
            else
                Value = Mathf.Clamp(Value, m_MinValue, m_MaxValue);
        }
    }

    public class Cinemachine3rdPersonFollow : MonoBehaviour
    {
        public Vector3 ShoulderOffset;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        public LensSettings m_Lens;

        public T GetCinemachineComponent<T>() => GetComponent<T>();

        // The part of Cinemachine's brain that moves the main camera.
        private void LateUpdate()
        {
            if (!Follow)
                return;
            var camera = Camera.main.transform;
            camera.position = Follow.position + Follow.rotation * GetComponent<Cinemachine3rdPersonFollow>().ShoulderOffset;
            camera.rotation = Follow.rotation;
        }
    }
}
