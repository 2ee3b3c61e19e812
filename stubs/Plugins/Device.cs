// Helper of the plug-in stand-ins: raises a plug-in's event and answers on the next frame.
using System;
using UnityEngine;

static class Device
{
    /// <summary>
    /// Calls every handler on the event, those of destroyed components too: a plug-in's static
    /// event keeps a handler until it is removed.
    /// </summary>
    public static void Raise(Delegate handlers, params object[] args)
    {
        handlers?.DynamicInvoke(args);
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
