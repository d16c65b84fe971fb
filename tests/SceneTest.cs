// Each test loads a fresh scene through the example's own scene code, with a fresh saved-data
// folder, and drives it with the host's commands.
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "looper-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Lines = new List<string>();

    protected SceneTest()
    {
        Engine.Log += Lines.Add;
    }

    /// <summary>
    /// The main scene, run past the loading screen and the intro to the main menu.
    /// </summary>
    protected void ToMenu()
    {
        MainScene.Load(Data);
        Do("wait 8");
    }

    /// <summary>
    /// From the menu into a run.
    /// </summary>
    protected void StartRun()
    {
        ToMenu();
        Do("click MenuUIManager.Start_OnClick");
    }

    protected void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Host.Execute(command);
        }
    }

    /// <summary>
    /// Frames until the condition holds (at most 30 s).
    /// </summary>
    protected void Until(Func<bool> condition)
    {
        for (int i = 0; i < 1500 && !condition(); i++)
        {
            Do("wait 0.02");
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The lines the host's screen command prints.
    /// </summary>
    protected List<string> Screen()
    {
        int from = Lines.Count;
        Do("screen");
        return Lines.GetRange(from, Lines.Count - from);
    }

    public virtual void Dispose()
    {
        Engine.Log -= Lines.Add;
        Assert.Empty(Engine.Errors);
        Directory.Delete(Data, true);
    }
}
