// Stand-in for UnityEngine and TextMeshPro, which can't be had here: the clock, the base of the
// game's presets, and a text field.
using System.Diagnostics;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;
    }

    public class ScriptableObject : Il2CppObjectBase
    {
        public string name;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Il2CppObjectBase
    {
        public string text;
        public bool enableAutoSizing, enableWordWrapping;
        public float fontSizeMin;
    }
}
