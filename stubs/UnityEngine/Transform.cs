// Stand-in for Unity's Transform and RectTransform: the hierarchy and local/world position, rotation and scale (TRS through the parents).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Transform by recomputing world position, rotation and lossy scale from the
    /// parent chain on every read. Hierarchy changes are reported to Engine when the active state
    /// flips. When SetParent keeps the world pose, scale is divided per axis by the new parent's
    /// lossy scale, without regard to rotation.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 scale = Vector3.one;

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector3 position
        {
            get { return parentTr is null ? localPos : parentTr.TransformPoint(localPos); }
            set { localPos = parentTr is null ? value : parentTr.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTr is null ? localRot : parentTr.rotation * localRot; }
            set { localRot = parentTr is null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
        }

        public Vector3 lossyScale => parentTr is null ? scale : Vector3.Scale(parentTr.lossyScale, scale);

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get { return parentTr; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr))
            {
                return;
            }
            Vector3 pos = position;
            Vector3 s = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = go.activeInHierarchy;
            bool wasKept = Root.go.ddol;
            parentTr?.children.Remove(this);
            parentTr = p;
            if (p == null)
            {
                go.ddol = wasKept;
            }
            else
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                scale = p == null ? s : Vector3.Divide(s, p.lossyScale);
            }
            if (wasActive != go.activeInHierarchy)
            {
                Engine.Refresh(go);
            }
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t?.Child(part, true);
            }
            return t;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRot = (localRot * Quaternion.Euler(xAngle, yAngle, zAngle)).Normalized();

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(dir);
            }
        }

        internal Transform Root => parentTr is null ? this : parentTr.Root;

        internal Transform Child(string name, bool inactiveToo) => children.Find(c => !c.destroyed && c.go.name == name && (inactiveToo || c.go.activeInHierarchy));

        internal void Collect(List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in children)
            {
                c.Collect(list);
            }
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPos + localRot * Vector3.Scale(scale, p);
            return parentTr is null ? q : parentTr.TransformPoint(q);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentTr is null ? p : parentTr.InverseTransformPoint(p);
            return Vector3.Divide(Quaternion.Inverse(localRot) * (q - localPos), scale);
        }

        internal void ReplaceWith(Transform t)
        {
            t.localPos = localPos;
            t.localRot = localRot;
            t.scale = scale;
            t.parentTr = parentTr;
            t.children.AddRange(children);
            children.ForEach(c => c.parentTr = t);
            if (!(parentTr is null))
            {
                parentTr.children[parentTr.children.IndexOf(this)] = t;
            }
            destroyed = true;
        }
    }

    /// <summary>
    /// Adds nothing to Transform here, unlike Unity's, which carries anchors, pivot and size.
    /// </summary>
    public class RectTransform : Transform
    {
    }
}
