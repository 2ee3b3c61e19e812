// Helper of the plug-in stand-ins: raises a plug-in's event for the components still alive.
using System;
using UnityEngine;

static class Device
{
    /// <summary>
    /// Calls each handler, skipping those of destroyed components, as a device callback would.
    /// </summary>
    public static void Raise(Delegate handlers, params object[] args)
    {
        if (handlers == null) return;
        foreach (Delegate handler in handlers.GetInvocationList())
            if (!(handler.Target is UnityEngine.Object target) || target != null)
                handler.DynamicInvoke(args);
    }

    /// <summary>
    /// Answers on the next frame, as the device does after a call.
    /// </summary>
    public static void Later(Action answer)
    {
        EngineHost.NextFrame(answer);
    }

    /// <summary>
    /// A hash of the text that is the same on every run, unlike string.GetHashCode (FNV-1a).
    /// </summary>
    public static uint StableHash(string text)
    {
        uint hash = 2166136261;
        foreach (char c in text) hash = (hash ^ c) * 16777619;
        return hash;
    }
}
