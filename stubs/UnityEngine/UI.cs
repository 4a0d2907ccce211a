// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): buttons and their events, images, texts, mesh effects, pointer events.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void RemoveListener(UnityAction call) => calls.Remove(call);

        /// <summary>
        /// Only listeners added by AddListener are called here, whereas Unity's UnityEvent also
        /// calls the persistent listeners set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>
    /// Unity's PointerEventData is built with an EventSystem argument, but this stub has a
    /// parameterless constructor and only these two fields.
    /// </summary>
    public class PointerEventData
    {
        public Vector2 pressPosition;
        public RaycastResult pointerPressRaycast;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        private float fill = 1f;
        public Sprite sprite;

        public float fillAmount
        {
            get { return fill; }
            set { fill = System.Math.Clamp(value, 0f, 1f); }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
        public bool interactable = true;
    }

    public abstract class BaseMeshEffect : MonoBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public struct UIVertex
    {
        public Vector3 position;
    }

    // The vertices are stored four a quad; the stream gives each quad's two triangles (0, 1, 2) and (2, 3, 0).
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new();
        private readonly List<int> indices = new();

        public int currentVertCount => vertices.Count;

        public int currentIndexCount => indices.Count;

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = vertices.Count;
            vertices.AddRange(verts);
            foreach (int i in new[] { 0, 1, 2, 2, 3, 0 })
            {
                indices.Add(start + i);
            }
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];

        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            indices.ForEach(i => stream.Add(vertices[i]));
        }
    }
}
