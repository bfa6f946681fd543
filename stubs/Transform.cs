// Stand-in for Unity's Transform and RectTransform: a hierarchy of local position, rotation and scale.
// Not Unity: a plain version of the members the game's scripts call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTR;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTR;
            set
            {
                if (value == parentTR) return;
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (parentTR != null) parentTR.children.Remove(this);
                else PlayerLoop.roots.Remove(gameObject);
                parentTR = value;
                if (value != null) value.children.Add(this);
                else PlayerLoop.roots.Add(gameObject);
                // Only position and rotation are restored, so local scale keeps its value and the
                // world scale changes under a scaled parent. Unity's parent setter also adjusts
                // local scale to keep the world scale.
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void SetParent(Transform p) => parent = p;

        public Vector3 position
        {
            get => parentTR != null ? parentTR.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTR != null ? parentTR.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTR != null ? parentTR.rotation * localRotation : localRotation;
            set => localRotation = parentTR != null ? Quaternion.Inverse(parentTR.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTR != null ? parentTR.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((parentTR != null ? parentTR.InverseTransformPoint(p) : p) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void LookAt(Transform target, Vector3 worldUp) => rotation = Quaternion.LookRotation(target.position - position, worldUp);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }
}
