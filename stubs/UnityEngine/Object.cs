// Stand-in for Unity's Object, GameObject, Component, Behaviour and MonoBehaviour: identity and fake null, components, life-cycle state, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. A destroyed Object compares equal to null, and each
    /// GameObject keeps a component list headed by its Transform. Life-cycle changes, destruction,
    /// messages and coroutines are handed to Engine. Instantiate only clones GameObjects: passing a
    /// component throws InvalidCastException, whereas Unity clones its whole GameObject and returns
    /// the copied component.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal void Check()
        {
            if (destroyed)
            {
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target) => ((target as GameObject) ?? ((Component)target).go).ddol = true;

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)(Object)Engine.Instantiate((GameObject)(Object)original, parent);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal Transform tr;
        internal bool active = true;
        internal bool inWorld;
        internal bool ddol;
        internal string prefabPath;
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when a tag not defined in the
        /// project is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
            Engine.Created(this);
        }

        public Transform transform
        {
            get
            {
                Check();
                return tr;
            }
        }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (tr.parentTr is null || tr.parentTr.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            Check();
            if (active != value)
            {
                active = value;
                Engine.Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            Check();
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.go = this;
            if (c is Transform t)
            {
                // Adding any Transform type swaps out the current one, which hands over its local
                // values, parent and children and is marked destroyed; Unity refuses a second
                // Transform and only lets a RectTransform replace it.
                tr.ReplaceWith(t);
                components[0] = t;
                tr = t;
                return c;
            }
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            Check();
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public Component GetComponent(string type)
        {
            Check();
            return components.Find(c => c.GetType().Name == type);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject Find(string name) => Engine.Find(name, false);

        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.Find(g => !g.destroyed && g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get
            {
                Check();
                return go;
            }
        }

        public Transform transform
        {
            get
            {
                Check();
                return go.tr;
            }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(string type) => gameObject.GetComponent(type);

        public bool CompareTag(string tag) => go.tag == tag;

        public void SendMessage(string methodName, object value) => Engine.SendMessage(gameObject, methodName, value);
    }

    public class Behaviour : Component
    {
        private bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    if (this is MonoBehaviour m)
                    {
                        Engine.Refresh(m);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool live;
        private Engine.Script script;

        internal Engine.Script Info => script ??= Engine.Info(GetType());

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            int args = value == null ? 0 : 1;
            IEnumerator routine = Engine.Method(GetType(), methodName, args, args)?.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, methodName);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new();
        internal double wake;
        internal Coroutine waitFor;
        internal int frame;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped here, while Unity's attribute keeps it in a tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}
