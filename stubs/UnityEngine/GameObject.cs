// Stand-in for the Unity engine: objects, components and the scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            // Destroys at once, like DestroyImmediate. Unity's Destroy waits until the end of the
            // current frame.
            if (obj is GameObject go) EngineHost.DestroyObject(go);
            else if (obj is Component c && !c.destroyed) EngineHost.DestroyComponent(c);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks any object, but LoadScene here only keeps marked root objects. Unity warns
            // when the object is not a root.
            if (go != null) go.dontDestroyOnLoad = true;
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent(typeof(T)) as T;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it calls no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopCoroutines(this);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        internal bool dontDestroyOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            t.name = name;
            components.Add(t);
            EngineHost.objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public int layer { get; set; }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var subtree = transform.Subtree().Select(t => t.gameObject).ToList();
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            activeSelf = value;
            for (int i = 0; i < subtree.Count; i++)
            {
                if (before[i] == subtree[i].activeInHierarchy) continue;
                foreach (var c in subtree[i].components.OfType<MonoBehaviour>().ToList())
                {
                    if (value) EngineHost.Enable(c);
                    else EngineHost.Disable(c);
                }
            }
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineHost.Enable(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponent<T>() where T : class
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => type.IsInstanceOfType(c)).ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// Calls the method of that name, of any visibility, on every component of this object.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Inactive objects receive messages here too; Unity sends no message to an inactive
            // object.
            foreach (var c in components.ToList())
            {
                MethodInfo method = EngineHost.FindMethod(c.GetType(), methodName, value == null ? -1 : 1);
                if (method == null) continue;
                received = true;
                var parameters = method.GetParameters();
                object[] args = parameters.Length == 0 ? null : new[] { Convert(value, parameters[0].ParameterType) };
                method.Invoke(c, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name + "!");
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return System.Convert.ChangeType(value, type);
        }

        /// <summary>
        /// Finds an active object by name, or by a path "a/b/c" of names down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (var go in EngineHost.objects)
            {
                if (!go.activeInHierarchy) continue;
                Transform t = go.transform;
                int i = path.Length - 1;
                while (i >= 0 && t != null && t.gameObject.name == path[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            // Reparenting calls no OnEnable or OnDisable here, even when activeInHierarchy
            // changes, and keeps the local values. Unity makes those calls and by default keeps
            // the world position.
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        internal IEnumerable<Transform> Subtree()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var t in child.Subtree())
                    yield return t;
        }
    }
}
