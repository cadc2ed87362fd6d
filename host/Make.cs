using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short ways to build the scene and prefab objects that Unity would load from its files. Art is a
/// blank placeholder: a box is a collider with an empty renderer, a clip is silence of a length.
/// </summary>
public static class Make
{
    public static GameObject Object(string name, Transform parent = null, Vector3? position = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        if (position.HasValue)
        {
            go.transform.localPosition = position.Value;
        }
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        T c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    /// <summary>A solid box with a renderer, as a mesh with its collider.</summary>
    public static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, int layer = 0)
    {
        GameObject go = Object(name, parent, position);
        go.layer = layer;
        Add<BoxCollider>(go, c => c.size = size);
        Add<MeshRenderer>(go);
        return go;
    }

    public static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        return Add<TextMeshProUGUI>(Ui(name, parent), t => t.text = text);
    }

    public static Image Image(string name, Transform parent)
    {
        return Add<Image>(Ui(name, parent));
    }

    /// <summary>A button whose click calls target's method with the given arguments, as wired in the
    /// inspector.</summary>
    public static Button Button(string name, Transform parent, UnityEngine.Object target, string method, params object[] args)
    {
        Button b = Add<Button>(Ui(name, parent));
        if (target != null)
        {
            b.onClick.AddPersistentListener(target, method, args);
        }
        return b;
    }

    public static AudioClip Clip(string name, float length = 1f)
    {
        return new AudioClip { name = name, length = length };
    }

    /// <summary>Sets a serialized field, private or an auto-property's backing field, as the
    /// serializer does from the inspector.</summary>
    public static void Serialized(object target, string name, object value)
    {
        System.Reflection.FieldInfo field = null;
        for (Type t = target.GetType(); t != null && field == null; t = t.BaseType)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            field = t.GetField("<" + name + ">k__BackingField", flags) ?? t.GetField(name, flags);
        }
        field.SetValue(target, value);
    }
}
