using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene with its own saved-data folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineHost.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>
    /// Runs the action and returns what it printed.
    /// </summary>
    protected static string Capture(Action action)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }
}
