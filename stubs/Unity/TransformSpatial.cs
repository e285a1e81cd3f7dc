// Stand-in for UnityEngine.Transform's spatial members: stored local values; world position = parent's world position + local position (no rotation or scale maths).
namespace UnityEngine
{
    public partial class Transform
    {
        private Vector3 localPositionValue;
        private Vector3 localScaleValue = Vector3.one;
        private Vector3 localEulerAnglesValue;

        /// <summary>Set whenever a spatial value changes; the caller clears it.</summary>
        public bool hasChanged { get; set; }

        public Vector3 localPosition
        {
            get => localPositionValue;
            set { localPositionValue = value; hasChanged = true; }
        }

        public Vector3 position => parent == null ? localPositionValue : parent.position + localPositionValue;

        public Vector3 localScale
        {
            get => localScaleValue;
            set { localScaleValue = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            set { localEulerAnglesValue = value; hasChanged = true; }
        }

        /// <summary>Setting identity clears the angles.</summary>
        public Quaternion localRotation
        {
            set
            {
                if (value == Quaternion.identity) localEulerAnglesValue = Vector3.zero;
                hasChanged = true;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
            => localEulerAngles = new Vector3((localEulerAnglesValue.x + xAngle) % 360f, (localEulerAnglesValue.y + yAngle) % 360f, (localEulerAnglesValue.z + zAngle) % 360f);

        public Vector3 TransformPoint(Vector3 position) => this.position + position;

        public Vector3 InverseTransformPoint(Vector3 position) => position - this.position;
    }
}
