// Small working replacement for NGUI: labels print their text (the stand-in's rendering), and
// AddChild instantiates a prefab under a parent.
using System;
using System.Reflection;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    string labelText = string.Empty;

    public string text
    {
        get { return labelText; }
        set
        {
            labelText = value;
            string path = gameObject.name;
            for (Transform t = transform.parent; t != null; t = t.parent)
                path = t.gameObject.name + "/" + path;
            Console.WriteLine("[" + path + "] " + value);
        }
    }
}

public static class NGUITools
{
    /// <summary>
    /// A copy of the prefab, its components' fields copied, as a child of the parent on its layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = new GameObject(prefab.name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        go.layer = parent.layer;
        go.transform.localScale = prefab.transform.localScale;
        foreach (Component source in prefab.GetComponents(typeof(Component)))
        {
            if (source is Transform) continue;
            Component copy = go.AddComponent(source.GetType());
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, field.GetValue(source));
        }
        go.SetActive(true);
        return go;
    }

    public static void SetChildLayer(Transform t, int layer)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            t.GetChild(i).gameObject.layer = layer;
            SetChildLayer(t.GetChild(i), layer);
        }
    }
}
