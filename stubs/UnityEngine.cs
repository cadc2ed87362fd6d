// Plain stand-in for the UnityEngine library (with UnityEngine.UI, .Events, .SceneManagement,
// .Serialization, .AI and .VFX), written for this project so that the game's scripts build and run
// outside Unity. It is not Unity: it holds the object model, a player loop, box-based physics and the
// members the scripts and the host call, in their plainest working form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;
        public Vector3 normalized => Normalize(this);

        public static Vector3 Normalize(Vector3 value)
        {
            float m = value.magnitude;
            return m > 1E-05f ? value * (1f / m) : zero;
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1E-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && v.x == x && v.y == y && v.z == z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad * 0.5f;
            Vector3 n = axis.normalized * (float)Math.Sin(half);
            return new Quaternion(n.x, n.y, n.z, (float)Math.Cos(half));
        }

        /// <summary>Unity's order: z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward;
                Vector3 u = this * Vector3.up;
                float pitch = -(float)Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
                float yaw = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                Vector3 upNoRoll = Euler(pitch, yaw, 0) * Vector3.up;
                Vector3 rightNoRoll = Euler(pitch, yaw, 0) * Vector3.right;
                float roll = (float)Math.Atan2(-Vector3.Dot(u, rightNoRoll), Vector3.Dot(u, upNoRoll)) * Mathf.Rad2Deg;
                return new Vector3(Mathf.Repeat(pitch, 360f), Mathf.Repeat(yaw, 360f), Mathf.Repeat(roll, 360f));
            }
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        /// <summary>
        /// The up argument is ignored here, and the result always has zero roll because it is built
        /// only from the yaw and pitch of forward. Unity uses up to set the roll.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            if (forward.sqrMagnitude < 1E-10f)
            {
                return identity;
            }
            Vector3 f = forward.normalized;
            float yaw = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            float pitch = -(float)Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            if (Dot(a, b) < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            Quaternion r = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            float m = (float)Math.Sqrt(Dot(r, r));
            return m > 1E-06f ? new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m) : identity;
        }

        public static bool operator ==(Quaternion a, Quaternion b) => Math.Abs(Dot(a, b)) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object other) => other is Quaternion q && this == q;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        /// <summary>
        /// Colors compare exactly here, one component at a time. Unity's Color equality is
        /// approximate and treats nearly equal colors as equal, so two colors that differ only by
        /// rounding can match in Unity but not here.
        /// </summary>
        public static bool operator ==(Color a, Color b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => "RGBA(" + r.ToString("F3") + ", " + g.ToString("F3") + ", " + b.ToString("F3") + ", " + a.ToString("F3") + ")";
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)Math.PI / 180f;
        public const float Rad2Deg = 180f / (float)Math.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

        public static float LinearToGammaSpace(float value)
        {
            if (value <= 0.0031308f)
            {
                return 12.92f * value;
            }
            return 1.055f * (float)Math.Pow(value, 1.0 / 2.4) - 0.055f;
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>
        /// NextDouble never returns 1, so maxInclusive is never actually produced here. Unity's
        /// float Range can return the maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
    }

    public struct Bounds
    {
        public Vector3 min;
        public Vector3 max;

        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }

        public Vector3 center => (min + max) * 0.5f;
        public Vector3 size => max - min;

        public bool Contains(Vector3 p) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;

        public float SqrDistance(Vector3 p)
        {
            Vector3 c = Vector3.Max(min, Vector3.Min(max, p));
            return (c - p).sqrMagnitude;
        }

        /// <summary>Distance along the ray to where it enters the box, or -1.</summary>
        public float IntersectRay(Vector3 origin, Vector3 dir)
        {
            float tMin = 0f;
            float tMax = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-08f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax)
                {
                    return -1f;
                }
            }
            return tMin;
        }
    }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }

        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }
    }

    public class Object
    {
        static int s_NextId;
        internal readonly int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_Id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (t <= 0f)
            {
                EngineLoop.QueueDestroy(obj);
            }
            else
            {
                EngineLoop.Schedule(t, null, () => EngineLoop.QueueDestroy(obj));
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // When called on a child, this marks the child's root, so the whole hierarchy
                // survives scene loads. Unity instead warns that only root objects can be kept and
                // does not keep a child.
                go.transform.root.gameObject.m_DontDestroy = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in EngineLoop.objects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    found.Add(g);
                }
                foreach (Component c in go.m_Components)
                {
                    if (c is T t && !c.m_Destroyed)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T Instantiate<T>(T original) where T : Object => EngineLoop.Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            EngineLoop.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            EngineLoop.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            EngineLoop.Clone(original, parent, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal bool m_DontDestroy;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsPrefab = EngineLoop.BuildingPrefabs;
            m_Transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!m_IsPrefab)
            {
                EngineLoop.objects.Add(this);
            }
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }

        /// <summary>Not a Unity member: the object Instantiate copied this one from.</summary>
        public GameObject original { get; internal set; }

        public string tag
        {
            get => m_Tag;
            // Any string is accepted as a tag here. Unity throws a UnityException when a tag is
            // not defined in the project's tag list.
            set => m_Tag = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy =>
            m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        internal bool IsLive => !m_IsPrefab && !m_Destroyed;

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            EngineLoop.InitSerialized(c);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(m_Transform, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.m_IsPrefab)
            {
                return;
            }
            if (!includeInactive && t.gameObject.m_IsPrefab && !t.gameObject.m_ActiveSelf)
            {
                return;
            }
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.m_Children)
            {
                Collect(child, list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>Finds an active object by name, or by a path such as "A/B".</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject go in EngineLoop.objects)
            {
                if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && (parts[i] == "" ? t == null : t.name == parts[i]);
                }
                if (match)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            EngineLoop.ActiveChanged(gameObject, wasActive);
        }

        /// <summary>
        /// A root always reports index 0 here, and SetSiblingIndex does nothing for a root. In
        /// Unity, root objects have an order within their scene that both methods read and change.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                return;
            }
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        /// <summary>Finds a direct child by name (inactive ones too), or a path such as "A/B".</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>Walks the children by index, as Unity does, so a child that leaves during the walk
        /// makes the next one be skipped.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy;
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;
        internal Action m_Update;
        internal Action m_FixedUpdate;
        internal Action m_LateUpdate;
        internal bool m_MessagesBound;

        public void Invoke(string methodName, float time)
        {
            EngineLoop.Schedule(time, this, methodName);
        }

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);

        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        /// <summary>
        /// The routine starts even when the object is inactive: its first step runs at once, and
        /// RunCoroutines drops it on the next frame. Unity refuses to start a coroutine on an
        /// inactive object and logs an error instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public Coroutine StartCoroutine(string methodName) =>
            EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.FindMethod(GetType(), methodName, 0).Invoke(this, null));

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor, field initializers and InitSerialized run here. Unity also sends
        /// Awake and OnEnable to a new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            EngineLoop.InitSerialized(instance);
            return instance;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Both values are fixed at the 0.02-second step here. In Unity, deltaTime follows the real
        /// length of each frame, and fixedDeltaTime is a separate setting.
        /// </summary>
        public static float deltaTime => EngineLoop.Step;
        public static float fixedDeltaTime => EngineLoop.Step;
        public static float time { get; internal set; }
    }

    /// <summary>
    /// Host-facing part of this stand-in (not a Unity type): the player loop that Unity would run.
    /// The host sets input, then calls Frame(); scenes and prefabs are built through Build() and
    /// BuildingPrefabs so that Awake runs after their fields are set, as it does for loaded scenes.
    /// </summary>
    public static class EngineLoop
    {
        public const float Step = 0.02f;

        /// <summary>While true, new GameObjects are prefabs: kept out of the running scene.</summary>
        public static bool BuildingPrefabs { get; set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        class Scheduled
        {
            public float time;
            public long order;
            public MonoBehaviour target;
            public string method;
            public Object owner;
            public Action action;
        }

        static readonly List<Scheduled> scheduled = new List<Scheduled>();
        static long s_Order;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static int s_Defer;
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Runs build with Awake and OnEnable held back until it returns, then sends them, as
        /// when a scene or prefab instance comes to life with all its fields set.</summary>
        public static void Build(Action build)
        {
            s_Defer++;
            try
            {
                build();
            }
            finally
            {
                s_Defer--;
            }
            if (s_Defer == 0)
            {
                List<MonoBehaviour> pending = deferred.OrderBy(ExecutionOrder).ToList();
                deferred.Clear();
                foreach (MonoBehaviour mb in pending)
                {
                    if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                    {
                        Activate(mb);
                    }
                }
            }
        }

        /// <summary>One frame: Start, FixedUpdate, physics, Update, invokes and coroutines, LateUpdate,
        /// then the destroys of the frame and a requested scene load.</summary>
        public static void Frame()
        {
            Time.time += Step;
            Input.NewFrame();
            StartPending();
            // FixedUpdate and the physics step run exactly once per frame here. Unity runs them as
            // many times as the fixed timestep fits into the real time that has passed, which can
            // be zero or several times.
            RunPhase(mb => mb.m_FixedUpdate);
            Physics.Simulate(Step);
            RunPhase(mb => mb.m_Update);
            RunScheduled();
            RunCoroutines();
            RunPhase(mb => mb.m_LateUpdate);
            ProcessDestroys();
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and forgets all pending work, as a
        /// fresh start of the player would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            scheduled.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            Physics.ResetState();
            Input.ResetState();
            Time.time = 0;
            SceneManagement.SceneManager.ResetState();
        }

        static int ExecutionOrder(MonoBehaviour mb) =>
            mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            if (methodCache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethod);
                if (found != null)
                {
                    break;
                }
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Calls a message by name if the behaviour has it; an exception is logged, as Unity
        /// logs it, and the loop goes on.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null)
            {
                return;
            }
            Call(() => m.Invoke(mb, args.Length == 0 ? null : args));
        }

        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Debug.LogException(e);
            }
        }

        /// <summary>Sends a message to every behaviour on a GameObject, enabled or not.</summary>
        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                Send(mb, message, args);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (go.m_IsPrefab)
            {
                return;
            }
            if (c is Collider col)
            {
                colliders.Add(col);
            }
            if (c is Rigidbody rb)
            {
                bodies.Add(rb);
            }
            if (c is MonoBehaviour mb)
            {
                int order = ExecutionOrder(mb);
                int index = behaviours.Count;
                while (index > 0 && ExecutionOrder(behaviours[index - 1]) > order)
                {
                    index--;
                }
                behaviours.Insert(index, mb);
                if (s_Defer > 0)
                {
                    deferred.Add(mb);
                }
                else if (go.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.gameObject.IsLive || s_Defer > 0 || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!go.IsLive || s_Defer > 0 || wasActive == go.activeInHierarchy)
            {
                return;
            }
            List<MonoBehaviour> affected = go.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(mb => mb.gameObject.activeInHierarchy == go.activeInHierarchy).ToList();
            foreach (MonoBehaviour mb in affected)
            {
                if (go.activeInHierarchy)
                {
                    Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    StopCoroutines(mb);
                }
            }
        }

        static void BindMessages(MonoBehaviour mb)
        {
            if (mb.m_MessagesBound)
            {
                return;
            }
            mb.m_MessagesBound = true;
            mb.m_Update = Bind(mb, "Update");
            mb.m_FixedUpdate = Bind(mb, "FixedUpdate");
            mb.m_LateUpdate = Bind(mb, "LateUpdate");
        }

        static Action Bind(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            return m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
        }

        static bool Runs(MonoBehaviour mb) => !mb.m_Destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static void EnsureStarted(MonoBehaviour mb)
        {
            if (!mb.m_Started && mb.m_Awoken && !mb.m_DestroyQueued && Runs(mb))
            {
                mb.m_Started = true;
                Send(mb, "Start");
            }
        }

        static void StartPending()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                EnsureStarted(mb);
            }
        }

        static void RunPhase(Func<MonoBehaviour, Action> pick)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!Runs(mb))
                {
                    continue;
                }
                EnsureStarted(mb);
                BindMessages(mb);
                Action a = pick(mb);
                if (a != null && Runs(mb))
                {
                    Call(a);
                }
            }
        }

        internal static void Schedule(float delay, MonoBehaviour target, string method)
        {
            scheduled.Add(new Scheduled { time = Time.time + delay, order = s_Order++, target = target, method = method, owner = target });
        }

        /// <summary>Runs action after delay seconds, unless owner is destroyed first.</summary>
        internal static void Schedule(float delay, Object owner, Action action)
        {
            scheduled.Add(new Scheduled { time = Time.time + delay, order = s_Order++, owner = owner, action = action });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            scheduled.RemoveAll(s => ReferenceEquals(s.target, target) && (method == null || s.method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            scheduled.Any(s => ReferenceEquals(s.target, target) && s.method == method);

        static void RunScheduled()
        {
            List<Scheduled> due = scheduled.Where(s => s.time <= Time.time + 0.0001f).OrderBy(s => s.time).ThenBy(s => s.order).ToList();
            foreach (Scheduled s in due)
            {
                if (!scheduled.Remove(s))
                {
                    continue;
                }
                if (!ReferenceEquals(s.owner, null) && s.owner.m_Destroyed)
                {
                    continue;
                }
                if (s.action != null)
                {
                    Call(s.action);
                    continue;
                }
                MethodInfo m = FindMethod(s.target.GetType(), s.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + s.target.GetType().Name + "." + s.method + " couldn't be called.");
                    continue;
                }
                Call(() => m.Invoke(s.target, null));
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            Advance(co);
            if (!co.done)
            {
                coroutines.Add(co);
            }
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)))
            {
                co.done = true;
            }
            coroutines.RemoveAll(c => ReferenceEquals(c.owner, owner));
        }

        /// <summary>Moves a coroutine on to its next yield; a nested routine runs inside it and a
        /// yielded Coroutine is waited for.</summary>
        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                if (top.Current is Coroutine waitFor && !waitFor.done)
                {
                    return;
                }
                bool more = false;
                Call(() => more = top.MoveNext());
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                return;
            }
            co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner.m_Destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
                else
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj.m_DestroyQueued)
            {
                obj.m_DestroyQueued = true;
                destroyQueue.Add(obj);
            }
        }

        internal static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<Transform> all = go.GetComponentsInChildren<Transform>(true).ToList();
                foreach (Transform t in all)
                {
                    foreach (Component c in t.gameObject.m_Components.ToList())
                    {
                        if (!(c is Transform))
                        {
                            DestroyNow(c);
                        }
                    }
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (Transform t in all)
                {
                    t.m_Destroyed = true;
                    t.gameObject.m_Destroyed = true;
                    objects.Remove(t.gameObject);
                }
                return;
            }
            if (obj is Component comp)
            {
                if (comp is Transform)
                {
                    return;
                }
                if (comp is MonoBehaviour mb)
                {
                    if (mb.gameObject.activeInHierarchy)
                    {
                        Deactivate(mb);
                    }
                    if (mb.m_Awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                    StopCoroutines(mb);
                    CancelInvoke(mb, null);
                    behaviours.Remove(mb);
                }
                comp.m_Destroyed = true;
                comp.gameObject.m_Components.Remove(comp);
                if (comp is Collider col)
                {
                    colliders.Remove(col);
                }
                if (comp is Rigidbody rb)
                {
                    bodies.Remove(rb);
                }
                return;
            }
            obj.m_Destroyed = true;
        }

        /// <summary>Sends a message with arguments to every live behaviour that has it.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, message, args);
                }
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is ScriptableObject)
            {
                // A cloned ScriptableObject receives only its serialized fields. Its name stays
                // empty because CopyFields stops below Object, whereas Unity names the copy after
                // the original with "(Clone)" added.
                return (T)CopyObject(original, new Dictionary<object, object>());
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = null;
            bool wasBuildingPrefabs = BuildingPrefabs;
            BuildingPrefabs = false;
            try
            {
                Build(() =>
                {
                    copy = CloneHierarchy(source.transform, map);
                    if (parent != null)
                    {
                        copy.transform.SetParent(parent, false);
                    }
                    if (position.HasValue)
                    {
                        copy.transform.position = position.Value;
                        copy.transform.rotation = rotation.Value;
                    }
                    foreach (KeyValuePair<object, object> pair in map.ToList())
                    {
                        if (pair.Key is Component from && !(from is Transform))
                        {
                            CopyFields(from, pair.Value, map);
                        }
                    }
                    copy.name = source.name + "(Clone)";
                    copy.original = source;
                });
            }
            finally
            {
                BuildingPrefabs = wasBuildingPrefabs;
            }
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CloneHierarchy(Transform source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, source is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            map[source.gameObject] = go;
            map[source] = go.transform;
            go.layer = source.gameObject.layer;
            go.tag = source.gameObject.tag;
            go.m_ActiveSelf = source.gameObject.m_ActiveSelf;
            go.transform.localPosition = source.localPosition;
            go.transform.localRotation = source.localRotation;
            go.transform.localScale = source.localScale;
            foreach (Component c in source.gameObject.m_Components)
            {
                if (!(c is Transform))
                {
                    map[c] = go.AddComponent(c.GetType());
                }
            }
            foreach (Transform child in source.m_Children)
            {
                GameObject childCopy = CloneHierarchy(child, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Copies what Unity serializes: public and [SerializeField] fields of serializable
        /// types, and all the settings of the engine's own components; references into the cloned
        /// hierarchy point at the clones.</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(MonoBehaviour))
                {
                    continue;
                }
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly;
                    if (serialized && Serializable(f.FieldType))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>As Unity's serializer does for a new component, gives the serialized fields that are
        /// null an empty value: "" for a string, an empty array or list, a new event or serializable
        /// class.</summary>
        internal static void InitSerialized(object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t.Assembly != typeof(object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly || f.GetValue(target) != null ||
                        typeof(Object).IsAssignableFrom(ft) || !Serializable(ft) || ft.IsValueType)
                    {
                        continue;
                    }
                    if (ft == typeof(string))
                    {
                        f.SetValue(target, "");
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    }
                }
            }
        }

        static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return Serializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsPointer)
            {
                return false;
            }
            // Any struct counts as serializable here. Unity serializes custom structs only when
            // they are marked [Serializable].
            return type.IsValueType || type.IsSerializable || typeof(Events.UnityEventBase).IsAssignableFrom(type);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (value.GetType().IsValueType && value.GetType().Namespace == "UnityEngine")
            {
                return value;
            }
            return CopyObject(value, map);
        }

        static object CopyObject(object value, Dictionary<object, object> map)
        {
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            object copy = value.GetType().IsValueType ? value : Activator.CreateInstance(value.GetType(), true);
            map[value] = copy;
            if (value is Events.UnityEventBase e)
            {
                ((Events.UnityEventBase)copy).CopyPersistentFrom(e, map);
                return copy;
            }
            CopyFields(value, copy, map);
            return copy;
        }

        internal static Object Remap(Object o, Dictionary<object, object> map) =>
            !ReferenceEquals(o, null) && map.TryGetValue(o, out object mapped) ? (Object)mapped : o;
    }
}

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world box around the collider's local box.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y,
                        (i & 4) == 0 ? local.min.z : local.max.z);
                    Vector3 world = transform.TransformPoint(corner);
                    min = Vector3.Min(min, world);
                    max = Vector3.Max(max, world);
                }
                return new Bounds { min = min, max = max };
            }
        }

        internal bool Live => enabled && !m_Destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Bounds LocalBox => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position => transform.position;

        /// <summary>
        /// The transform jumps to the new position at once here. Unity carries out MovePosition
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // There is no mass here, so Force and Impulse act as if the mass were 1, while Unity
            // divides both by the body's mass. Acceleration and VelocityChange ignore mass in
            // Unity too, so they match.
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = position - from;
            float distance = offset.magnitude;
            if (explosionRadius > 0 && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0 ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = distance > 1E-04f ? offset * (1f / distance) : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        /// <summary>The colliders that move with this body: its own and its children's, but not those
        /// under another body.</summary>
        internal List<Collider> OwnColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.Live && c.attachedRigidbody == this)
                {
                    list.Add(c);
                }
            }
            return list;
        }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider.attachedRigidbody;
        public GameObject gameObject => m_Collider.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider.transform;
        public Vector3 relativeVelocity => m_RelativeVelocity;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public float distance => m_Distance;

        public Transform transform =>
            m_Collider == null ? null : m_Collider.attachedRigidbody != null ? m_Collider.attachedRigidbody.transform : m_Collider.transform;
    }

    /// <summary>Physics on boxes: every collider is the box around its transform. Queries test those
    /// boxes; each fixed step moves the non-kinematic bodies axis by axis, a body stopping on the axis
    /// where it would run into a solid collider, and sends OnCollisionEnter / OnTriggerEnter once when
    /// two colliders start to touch.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(int, int)> contacts = new HashSet<(int, int)>();
        static HashSet<(int, int)> triggers = new HashSet<(int, int)>();

        static (int, int) Pair(Collider a, Collider b) => a.m_Id < b.m_Id ? (a.m_Id, b.m_Id) : (b.m_Id, a.m_Id);

        internal static void ResetState()
        {
            ignored.Clear();
            contacts.Clear();
            triggers.Clear();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
            {
                ignored.Add(Pair(collider1, collider2));
            }
            else
            {
                ignored.Remove(Pair(collider1, collider2));
            }
        }

        static bool Hits(Collider c, int layerMask, QueryTriggerInteraction q) =>
            c.Live && ((1 << c.gameObject.layer) & layerMask) != 0 &&
            (!c.isTrigger || q != QueryTriggerInteraction.Ignore);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            Vector3 dir = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in EngineLoop.colliders.ToList())
            {
                if (!Hits(c, layerMask, q))
                {
                    continue;
                }
                Bounds b = c.bounds;
                if (b.Contains(origin))
                {
                    continue;
                }
                float t = b.IntersectRay(origin, dir);
                if (t >= 0 && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { m_Collider = c, m_Point = origin + dir * t, m_Distance = t });
                }
            }
            // Hits are sorted nearest first here. Unity gives no guaranteed order for RaycastAll
            // results.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, -1);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            EngineLoop.colliders.Where(c => Hits(c, layerMask, queryTriggerInteraction) && c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        static bool Blocks(Collider mine, Collider other) =>
            other.Live && !other.isTrigger && !ignored.Contains(Pair(mine, other));

        internal static void Simulate(float dt)
        {
            HashSet<(int, int)> touching = new HashSet<(int, int)>();
            List<(Collider, Collider, Rigidbody)> entered = new List<(Collider, Collider, Rigidbody)>();
            // World boxes, kept until their body moves or a collision message may have moved anything.
            Dictionary<Collider, Bounds> boxes = new Dictionary<Collider, Bounds>();
            Bounds Box(Collider c) => boxes.TryGetValue(c, out Bounds b) ? b : boxes[c] = c.bounds;
            foreach (Rigidbody rb in EngineLoop.bodies.ToList())
            {
                if (rb.isKinematic || rb.m_Destroyed || !rb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (rb.useGravity)
                {
                    rb.velocity += gravity * dt;
                }
                List<Collider> own = rb.OwnColliders().Where(c => !c.isTrigger).ToList();
                List<Collider> others = EngineLoop.colliders.Where(c => c.Live && !c.isTrigger && c.attachedRigidbody != rb).ToList();
                // Pairs that already overlap before the move don't block it.
                HashSet<(int, int)> before = new HashSet<(int, int)>();
                foreach (Collider mine in own)
                {
                    Bounds b = Box(mine);
                    foreach (Collider other in others)
                    {
                        if (b.Intersects(Box(other)))
                        {
                            before.Add(Pair(mine, other));
                        }
                    }
                }
                Vector3 start = rb.transform.position;
                Vector3 delta = rb.velocity * dt;
                Vector3 offset = Vector3.zero;
                bool[] blocked = new bool[3];
                List<(Collider, Bounds)> ownBounds = own.Select(c => (c, Box(c))).ToList();
                List<(Collider, Bounds)> otherBounds = others.Select(c => (c, Box(c))).ToList();
                // Moved in short steps, so that a fast body can't pass through a thin collider.
                int steps = Math.Min(100, Math.Max(1, (int)Math.Ceiling(delta.magnitude / 0.05f)));
                for (int step = 0; step < steps; step++)
                {
                    for (int axis = 0; axis < 3; axis++)
                    {
                        int a = axis == 0 ? 1 : axis == 1 ? 0 : 2;
                        float d = (a == 0 ? delta.x : a == 1 ? delta.y : delta.z) / steps;
                        if (d == 0 || blocked[a])
                        {
                            continue;
                        }
                        Vector3 trial = offset + (a == 0 ? new Vector3(d, 0, 0) : a == 1 ? new Vector3(0, d, 0) : new Vector3(0, 0, d));
                        foreach ((Collider mine, Bounds mineBounds) in ownBounds)
                        {
                            Bounds b = mineBounds;
                            b.min += trial;
                            b.max += trial;
                            foreach ((Collider other, Bounds otherBox) in otherBounds)
                            {
                                if (b.Intersects(otherBox) && !before.Contains(Pair(mine, other)) && Blocks(mine, other))
                                {
                                    blocked[a] = true;
                                    touching.Add(Pair(mine, other));
                                    if (!contacts.Contains(Pair(mine, other)) && !entered.Any(e => Pair(e.Item1, e.Item2) == Pair(mine, other)))
                                    {
                                        entered.Add((mine, other, rb));
                                    }
                                }
                            }
                        }
                        if (!blocked[a])
                        {
                            offset = trial;
                        }
                    }
                }
                rb.transform.position = start + offset;
                foreach (Collider moved in rb.GetComponentsInChildren<Collider>())
                {
                    boxes.Remove(moved);
                }
                Vector3 v0 = rb.velocity;
                foreach ((Collider mine, Collider other, Rigidbody body) in entered.Where(e => e.Item3 == rb).ToList())
                {
                    boxes.Clear();
                    Vector3 otherVelocity = other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero;
                    SendCollision(other, mine, otherVelocity - v0);
                    SendCollision(mine, other, v0 - otherVelocity);
                }
                if (!rb.isKinematic && rb.velocity == v0)
                {
                    Vector3 v = rb.velocity;
                    bool grounded = blocked[1] && v.y < 0;
                    v = new Vector3(blocked[0] ? 0 : v.x, blocked[1] ? 0 : v.y, blocked[2] ? 0 : v.z);
                    if (grounded)
                    {
                        // A body resting on a floor loses a fixed share of its horizontal speed
                        // each step here, 8 per second of it: at the 0.02 step, keep = 0.84, so
                        // 16% is lost per step. Unity derives friction from the colliders' physic
                        // materials.
                        float keep = Math.Max(0f, 1f - 8f * dt);
                        v = new Vector3(v.x * keep, v.y, v.z * keep);
                    }
                    rb.velocity = v;
                }
            }
            contacts = touching;
            SimulateTriggers();
        }

        static void SendCollision(Collider receiver, Collider other, Vector3 relativeVelocity)
        {
            Collision collision = new Collision { m_Collider = other, m_RelativeVelocity = relativeVelocity };
            EngineLoop.SendToObject(receiver.gameObject, "OnCollisionEnter", collision);
            Rigidbody rb = receiver.attachedRigidbody;
            if (rb != null && rb.gameObject != receiver.gameObject)
            {
                EngineLoop.SendToObject(rb.gameObject, "OnCollisionEnter", collision);
            }
        }

        /// <summary>
        /// Only entering is reported here. No OnTriggerStay or OnTriggerExit is sent, nor
        /// OnCollisionStay or OnCollisionExit from Simulate, although Unity sends all of these.
        /// </summary>
        static void SimulateTriggers()
        {
            HashSet<(int, int)> now = new HashSet<(int, int)>();
            List<Collider> live = EngineLoop.colliders.Where(c => c.Live).ToList();
            Dictionary<Collider, Rigidbody> bodies = live.ToDictionary(c => c, c => c.attachedRigidbody);
            foreach (Collider trigger in live.Where(c => c.isTrigger).ToList())
            {
                Bounds tb = trigger.bounds;
                foreach (Collider other in live)
                {
                    Rigidbody tr = bodies[trigger], or = bodies[other];
                    if (other == trigger || (tr == null && or == null) || tr != null && tr == or || !tb.Intersects(other.bounds))
                    {
                        continue;
                    }
                    (int, int) pair = Pair(trigger, other);
                    if (!now.Add(pair) || triggers.Contains(pair))
                    {
                        continue;
                    }
                    EngineLoop.SendToObject(trigger.gameObject, "OnTriggerEnter", other);
                    EngineLoop.SendToObject(other.gameObject, "OnTriggerEnter", trigger);
                    Rigidbody rb = other.attachedRigidbody;
                    if (rb != null && rb.gameObject != other.gameObject)
                    {
                        EngineLoop.SendToObject(rb.gameObject, "OnTriggerEnter", trigger);
                    }
                }
            }
            triggers = now;
        }
    }
}

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    /// <summary>Holds the key and mouse state that the host sets for each frame; the movement axes
    /// follow the keys.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldThisFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host: presses or releases a key; it counts from the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                held.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }

        internal static void NewFrame()
        {
            down.Clear();
            up.Clear();
            down.UnionWith(held.Except(heldThisFrame));
            up.UnionWith(heldThisFrame.Except(held));
            heldThisFrame.Clear();
            heldThisFrame.UnionWith(held);
        }

        internal static void ResetState()
        {
            held.Clear();
            heldThisFrame.Clear();
            down.Clear();
            up.Clear();
        }

        public static bool GetKey(KeyCode key) => heldThisFrame.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>
        /// Only strings that match a KeyCode member name, ignoring case and spaces, are understood
        /// here, so Unity names such as "up" fail. A digit string such as "1" parses as the number
        /// 1, not as Alpha1 as in Unity. An unknown name gives false here, while Unity throws.
        /// </summary>
        public static bool GetKeyDown(string name) =>
            Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) && GetKeyDown(key);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// Only "Jump", read from the space key, is known here, and any other name gives false.
        /// Unity reads buttons from the Input Manager and throws for a button that is not set up
        /// there.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Jump" && GetKeyDown(KeyCode.Space);

        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal")
            {
                return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
            }
            if (axisName == "Vertical")
            {
                return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
            }
            // Axes come only from raw key states, and an unknown axis name gives 0 here. Unity
            // throws for an axis that is not in the Input Manager, and it also has mouse and
            // joystick axes.
            return 0;
        }
    }

    /// <summary>Kept in a JSON file; FilePath (not a Unity member) lets the host and tests pick it.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a JSON file, by default in the working directory, rather than in Unity's
        /// per-platform store.
        /// </summary>
        static string s_Path = "playerprefs.json";
        static Dictionary<string, object> s_Values;

        public static string FilePath
        {
            get => s_Path;
            set
            {
                s_Path = value;
                s_Values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(s_Path))
                    {
                        Dictionary<string, System.Text.Json.JsonElement> read =
                            System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(File.ReadAllText(s_Path));
                        foreach (KeyValuePair<string, System.Text.Json.JsonElement> pair in read)
                        {
                            string type = pair.Value.GetProperty("type").GetString();
                            System.Text.Json.JsonElement v = pair.Value.GetProperty("value");
                            s_Values[pair.Key] = type == "int" ? v.GetInt32() : type == "float" ? (object)v.GetSingle() : v.GetString();
                        }
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static float GetFloat(string key) => Values.TryGetValue(key, out object v) && v is float f ? f : 0f;
        public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Dictionary<string, object> write = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                write[pair.Key] = new Dictionary<string, object> { { "type", type }, { "value", pair.Value } };
            }
            File.WriteAllText(s_Path, System.Text.Json.JsonSerializer.Serialize(write));
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Raise(message, LogType.Log, "");
        public static void LogWarning(object message) => Application.Raise(message, LogType.Warning, "");
        public static void LogError(object message) => Application.Raise(message, LogType.Error, "");

        public static void LogException(Exception exception) =>
            Application.Raise(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Raised after OnApplicationQuit when the game asks to quit.</summary>
        public static event Action quitting;

        /// <summary>Not a Unity member: raised for each URL the game opens, so the host can print it.</summary>
        public static event Action<string> urlOpened;

        internal static void Raise(object message, LogType type, string stackTrace) =>
            logMessageReceived?.Invoke(message == null ? "Null" : message.ToString(), stackTrace, type);

        /// <summary>
        /// Nothing is opened here: the URL only reaches urlOpened listeners, whereas Unity hands it
        /// to the operating system.
        /// </summary>
        public static void OpenURL(string url) => urlOpened?.Invoke(url);

        public static void Quit()
        {
            EngineLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>Plays clips in time: isPlaying holds for the clip's length, or until Stop for a loop.</summary>
    public sealed class AudioSource : Behaviour
    {
        float playingUntil = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        /// <summary>Not a Unity member: the last clip started, for the host and tests to read.</summary>
        public AudioClip lastPlayed { get; private set; }

        /// <summary>Not a Unity member: raised for each clip an active, enabled source starts at a volume
        /// above zero, so the host can count the sounds that are heard.</summary>
        public static event Action<AudioClip> played;

        public bool isPlaying => playingUntil >= Time.time && enabled && gameObject.activeInHierarchy;

        /// <summary>
        /// Unity's Play on a disabled source or an inactive object logs a warning and plays
        /// nothing. Here the clip and end time are still recorded, and isPlaying becomes true if
        /// the source turns active and enabled before that time.
        /// </summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            lastPlayed = clip;
            playingUntil = loop ? float.MaxValue : Time.time + clip.length;
            if (isActiveAndEnabled && volume > 0)
            {
                played?.Invoke(clip);
            }
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                return;
            }
            lastPlayed = clip;
            playingUntil = Math.Max(playingUntil, Time.time + clip.length);
            if (isActiveAndEnabled && volume * volumeScale > 0)
            {
                played?.Invoke(clip);
            }
        }

        public void Stop() => playingUntil = -1f;
    }

    /// <summary>An animator controller asset: states that bool parameters lead to, and clip events
    /// (a method sent to the animator's object a delay after a parameter turns on or a state plays,
    /// again each delay for a looping clip, as long as the parameter or state holds).</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, string> states = new Dictionary<string, string>();
        internal readonly List<(string trigger, string method, float delay, bool loop)> events = new List<(string, string, float, bool)>();

        /// <summary>Not a Unity member: while the bool parameter is on, layer 0 is in this state.</summary>
        public void AddState(string boolParameter, string stateName) => states[boolParameter] = stateName;

        /// <summary>Not a Unity member: the clip behind a parameter (a bool turning on, a float rising
        /// above 0.1) or a played state calls method after delay.</summary>
        public void AddClipEvent(string parameterOrState, string method, float delay, bool loop = false) =>
            events.Add((parameterOrState, method, delay, loop));
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public bool IsName(string name) => m_Name == name;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, string> played = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Not a Unity member: the layer-0 state when no parameter leads elsewhere.</summary>
        public string defaultState { get; set; }

        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;

        /// <summary>
        /// Any parameter name is accepted and stored here. Unity warns that a parameter missing
        /// from the controller does not exist and ignores the call.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            parameters[name] = value;
            if (value && !was)
            {
                Fire(name);
            }
        }

        public void SetFloat(string name, float value)
        {
            bool was = GetFloat(name) > 0.1f;
            parameters[name] = value;
            if (value > 0.1f && !was)
            {
                Fire(name);
            }
        }

        public void Play(string stateName, int layer)
        {
            played[layer] = stateName;
            Fire(stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex == 0 && runtimeAnimatorController != null)
            {
                foreach (KeyValuePair<string, string> state in runtimeAnimatorController.states)
                {
                    if (GetBool(state.Key))
                    {
                        return new AnimatorStateInfo { m_Name = state.Value };
                    }
                }
            }
            return new AnimatorStateInfo { m_Name = played.TryGetValue(layerIndex, out string s) ? s : layerIndex == 0 ? defaultState : "" };
        }

        bool Holds(string trigger) => GetBool(trigger) || GetFloat(trigger) > 0.1f || played.ContainsValue(trigger);

        void Fire(string trigger)
        {
            if (runtimeAnimatorController == null)
            {
                return;
            }
            RuntimeAnimatorController controller = runtimeAnimatorController;
            foreach ((string t, string method, float delay, bool loop) in controller.events)
            {
                if (t == trigger)
                {
                    Schedule(controller, trigger, method, delay, loop);
                }
            }
        }

        void Schedule(RuntimeAnimatorController controller, string trigger, string method, float delay, bool loop)
        {
            EngineLoop.Schedule(delay, this, () =>
            {
                if (runtimeAnimatorController != controller || !Holds(trigger) || !enabled || !gameObject.activeInHierarchy)
                {
                    return;
                }
                EngineLoop.SendToObject(gameObject, method);
                if (loop)
                {
                    Schedule(controller, trigger, method, delay, loop);
                }
            });
        }
    }

    public sealed class Animation : Behaviour
    {
        /// <summary>Not a Unity member: the last clip played, for the host and tests to read.</summary>
        public string lastPlayed { get; private set; }

        /// <summary>
        /// This plays a clip named after the GameObject and always reports true. Unity's Play()
        /// plays the component's default clip and returns false when there is none.
        /// </summary>
        public bool Play() => Play(name);

        /// <summary>
        /// Nothing is played; the name is only recorded, and true is returned even for a clip the
        /// component lacks, where Unity returns false.
        /// </summary>
        public bool Play(string animation)
        {
            lastPlayed = animation;
            return true;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name)
        {
            this.name = name;
        }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The getter returns the shared material itself here. Unity's material getter creates a
        /// copy used by this renderer alone, so changes made through it don't reach other
        /// renderers.
        /// </summary>
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class Camera : Behaviour
    {
        const float FieldOfView = 60f;

        public static Camera main =>
            EngineLoop.objects.Where(go => go.tag == "MainCamera" && go.activeInHierarchy)
                .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>A ray from the near plane through a viewport point ((0,0) bottom left, (1,1) top
        /// right), for a 16:9 view.</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            // The 60-degree field of view, the 16:9 aspect and the 0.3 near distance are fixed
            // here. Unity takes these from the camera's settings and the screen.
            float tan = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((pos.x * 2f - 1f) * tan * 16f / 9f, (pos.y * 2f - 1f) * tan, 1f);
            Vector3 dir = (transform.rotation * local).normalized;
            return new Ray(transform.position + dir * 0.3f, dir);
        }

        /// <summary>
        /// Screen points are scaled as if the screen were always 1920 by 1080 pixels. Unity uses
        /// the real screen or target size.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / 1920f, pos.y / 1080f, 0));
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public struct ParticleCollisionEvent
    {
    }

    /// <summary>Particles fly along the system's forward; what they reach within six metres gets
    /// OnParticleCollision, with one collision event per particle.</summary>
    public sealed class ParticleSystem : Component
    {
        const float Range = 6f;
        internal readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();

        /// <summary>
        /// isEmitting follows only whether the object is active here. In Unity it is false once the
        /// system is stopped or before it starts playing.
        /// </summary>
        public bool isEmitting => gameObject.activeInHierarchy;

        public void Emit(int count)
        {
            collisions.Clear();
            if (count <= 0 || !Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, Range, -1, QueryTriggerInteraction.Collide))
            {
                return;
            }
            GameObject other = hit.collider.gameObject;
            collisions[other] = Enumerable.Repeat(new ParticleCollisionEvent(), count).ToList();
            EngineLoop.SendToObject(gameObject, "OnParticleCollision", other);
            EngineLoop.SendToObject(other, "OnParticleCollision", gameObject);
        }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps.collisions.TryGetValue(go, out List<ParticleCollisionEvent> events))
            {
                collisionEvents.AddRange(events);
            }
            return collisionEvents.Count;
        }
    }

    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int m_Index;
        internal string m_Name;

        public int buildIndex => m_Index;
        public string name => m_Name;
    }

    /// <summary>Scenes are built in code by the host, which registers a builder for each build index.
    /// A load happens at the end of the frame: what is not DontDestroyOnLoad is destroyed, the new
    /// scene is built and woken, then OnLevelWasLoaded and sceneLoaded follow.</summary>
    public static class SceneManager
    {
        static readonly List<(Scene scene, Action build)> scenes = new List<(Scene, Action)>();
        static Scene active = new Scene { m_Index = -1, m_Name = "" };
        static (Scene scene, Action build)? pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host: registers the builder of a scene.</summary>
        public static void AddScene(int buildIndex, string name, Action build)
        {
            scenes.RemoveAll(s => s.scene.m_Index == buildIndex);
            scenes.Add((new Scene { m_Index = buildIndex, m_Name = name }, build));
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            // An index with no registered builder makes First throw InvalidOperationException at
            // once here. Unity logs an error for a scene that is not in the build and loads
            // nothing.
            pending = scenes.First(s => s.scene.m_Index == sceneBuildIndex);
        }

        /// <summary>Takes a scene name or a path ending in that name (with or without ".unity").</summary>
        public static void LoadScene(string sceneName)
        {
            string name = Path.GetFileNameWithoutExtension(sceneName);
            pending = scenes.First(s => s.scene.m_Name == name);
        }

        internal static void ResetState()
        {
            pending = null;
            active = new Scene { m_Index = -1, m_Name = "" };
        }

        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            (Scene scene, Action build) = pending.Value;
            pending = null;
            bool first = active.m_Index < 0;
            foreach (GameObject go in EngineLoop.objects.ToList())
            {
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroy)
                {
                    EngineLoop.DestroyNow(go);
                }
            }
            active = scene;
            EngineLoop.Build(build);
            EngineLoop.ProcessDestroys();
            if (!first)
            {
                EngineLoop.Broadcast("OnLevelWasLoaded", scene.m_Index);
            }
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
            EngineLoop.ProcessDestroys();
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.AI
{
    // The scripts import this namespace and use nothing from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace UnityEngine.VFX
{
    // The scripts import this namespace and use nothing from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added in code, and persistent ones (a target object and a method name, as an
    /// inspector sets them) that are copied, pointing at the clones, when the object is instantiated.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<(Object target, string method, object[] args)> persistent = new List<(Object, string, object[])>();

        /// <summary>Host: wires the event to target's method, with fixed arguments, or with none so that
        /// a one-parameter method gets the event's value.</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] args) =>
            persistent.Add((target, methodName, args));

        internal void CopyPersistentFrom(UnityEventBase from, Dictionary<object, object> map)
        {
            foreach ((Object target, string method, object[] args) in from.persistent)
            {
                persistent.Add((EngineLoop.Remap(target, map), method, args.Select(a => a is Object o ? EngineLoop.Remap(o, map) : a).ToArray()));
            }
        }

        static MethodInfo Find(Type type, string name, int count)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == count);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach ((Object target, string method, object[] args) in persistent.ToList())
            {
                if (target == null)
                {
                    continue;
                }
                MethodInfo m = Find(target.GetType(), method, args.Length);
                object[] callArgs = args;
                if (m == null && args.Length == 0)
                {
                    m = Find(target.GetType(), method, dynamicArgs.Length);
                    callArgs = dynamicArgs;
                }
                if (m == null)
                {
                    throw new MissingMethodException(target.GetType().Name, method);
                }
                try
                {
                    m.Invoke(target, callArgs.Length == 0 ? null : callArgs);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in calls.ToList())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in calls.ToList())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>Not a Unity member: the alpha that CrossFadeAlpha last faded to.</summary>
        public float alpha { get; private set; } = 1f;

        /// <summary>
        /// The new alpha takes effect at once and the duration is ignored. Unity fades the rendered
        /// alpha gradually over the duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => this.alpha = alpha;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : Events.UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : Events.UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float maxValue = 1f;
        float m_Value;

        public virtual float value
        {
            get => m_Value;
            set
            {
                // The lower bound is always 0 here, and values are never rounded. Unity clamps
                // between minValue and maxValue, and it rounds when wholeNumbers is set.
                float v = Mathf.Clamp(value, 0f, maxValue);
                if (m_Value == v)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
