// Stand-in for the Animation Rigging package: a constraint whose data holds its offset; it moves no bones.
namespace UnityEngine.Animations.Rigging
{
    public struct MultiPositionConstraintData
    {
        public Vector3 offset;
    }

    public class MultiPositionConstraint : MonoBehaviour
    {
        public MultiPositionConstraintData data;
    }
}
