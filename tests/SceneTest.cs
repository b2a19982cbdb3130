using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the start's scene and catches what it prints; the frame loop and the console are shared,
/// so tests run one at a time.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly TextWriter m_console = Console.Out;
    private readonly StringWriter m_output = new StringWriter();
    protected readonly Scene Scene;

    protected SceneTest()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.SetOut(m_output);
        Scene = new Scene();
        Printed();
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
    }

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Scene.Run(line);
        }
    }

    /// <summary>
    /// What was printed since the last call.
    /// </summary>
    protected string Printed()
    {
        string text = m_output.ToString();
        m_output.GetStringBuilder().Clear();
        return text;
    }

    protected T Get<T>(string path)
    {
        return Scene.Find(path).GetComponent<T>();
    }

    protected float AngleX(string path)
    {
        float x = Scene.Find(path).transform.localEulerAngles.x;
        return x > 180f ? x - 360f : x;
    }
}
