using System;
using System.IO;
using BepInEx.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LoopsAndWhorls.Tests;

// The plugin, loaded once a run by the start program's host part.
internal static class Game
{
    public static readonly string LoadLog;

    static Game() { LoadLog = Logged(Host.Start); }

    // A new game in a city of 300 citizens.
    public static void New() => Host.NewGame("Testburg", 300);

    public static string Logged(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    // Sets a setting until the result is disposed.
    public static IDisposable Set<T>(ConfigEntry<T> entry, T value)
    {
        var old = entry.Value;
        entry.Value = value;
        return new Undo(() => entry.Value = old);
    }

    private sealed class Undo : IDisposable
    {
        private readonly Action _undo;
        public Undo(Action undo) { _undo = undo; }
        public void Dispose() => _undo();
    }
}
