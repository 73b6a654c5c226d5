using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new play session: the engine stand-in is emptied and saves go to a fresh
/// folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        PlayerPrefs.Reload();
        Host.Reset();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    /// <summary>A TMX map: rows top first.</summary>
    public static string Map(params string[] rows) => Map(new[] { rows });

    /// <summary>A TMX map of several layers (e.g. tiles over a floor of goal cells), rows top first.</summary>
    public static string Map(params string[][] layers)
        => $"<map width=\"{layers[0][0].Split(',').Length}\" height=\"{layers[0].Length}\">\n"
           + string.Concat(layers.Select(rows => $" <layer>\n  <data encoding=\"csv\">\n{string.Join(",\n", rows)}\n</data>\n </layer>\n")) + "</map>";

    protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();
}
