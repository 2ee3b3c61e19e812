// Scene example: `dotnet run --project examples/Scene`. It builds and starts the game's scene, then
// reads lines `<object> <method> [argument]` and delivers each as a click or a game message would.
// An argument is a number, true/false, text, or `key=value;key=value` (a Hashtable, where a value
// naming a scene object is that object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static object ParseValue(string text, Dictionary<string, GameObject> scene)
    {
        if (int.TryParse(text, out int number)) return number;
        if (bool.TryParse(text, out bool flag)) return flag;
        if (scene != null && scene.TryGetValue(text, out GameObject go)) return go;
        return text;
    }

    public static object ParseArgument(string text, Dictionary<string, GameObject> scene)
    {
        if (text == null) return null;
        if (!text.Contains('=')) return ParseValue(text, null);
        var table = new Hashtable();
        foreach (var pair in text.Split(';').Select(p => p.Split('=', 2)))
            table[pair[0].Trim()] = ParseValue(pair[1].Trim(), scene);
        return table;
    }

    /// <summary>
    /// Delivers one typed line, then runs frames until tweens, coroutines and callbacks are done,
    /// and prints which objects were shown, hidden or moved.
    /// </summary>
    public static void Deliver(string line, Dictionary<string, GameObject> scene)
    {
        string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2) return;
        if (parts[1] == "purchaseSuccessfull")
        {
            Console.WriteLine("Refused: purchaseSuccessfull comes only from the store");
            return;
        }
        if (!scene.TryGetValue(parts[0], out GameObject target))
        {
            Console.WriteLine("No object named " + parts[0]);
            return;
        }
        var before = scene.Values.ToDictionary(go => go, go => (go.activeInHierarchy, go.transform.localPosition));
        try
        {
            target.SendMessage(parts[1], ParseArgument(parts.Length > 2 ? parts[2] : null, scene));
        }
        catch (TargetInvocationException e)
        {
            Console.WriteLine("ERROR: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
        }
        EngineHost.RunUntilIdle(10);
        foreach (var (go, (active, position)) in before)
        {
            bool parentChanged = go.transform.parent != null && before.TryGetValue(go.transform.parent.gameObject, out var p) && p.activeInHierarchy != go.transform.parent.gameObject.activeInHierarchy;
            if (go.activeInHierarchy != active && !parentChanged) Console.WriteLine("  " + go.name + (go.activeInHierarchy ? " shown" : " hidden"));
            if (go.activeInHierarchy && !position.Equals(go.transform.localPosition)) Console.WriteLine("  " + go.name + " moved to " + go.transform.localPosition);
        }
    }

    public static void Main()
    {
        var scene = GameScene.Build();
        EngineHost.RunUntilIdle(10);
        Console.WriteLine("Scene started. Type <object> <method> [argument], one a line.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Deliver(line, scene);
        }
        EngineHost.Quit();
    }
}
