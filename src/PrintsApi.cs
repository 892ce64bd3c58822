using System;
using System.Linq;
using LoopsAndWhorls.Model;

namespace LoopsAndWhorls;

/// <summary>
/// Print codes and patterns: two characters per finger, in finger order, the first being the
/// finger's pattern (L, W, A, T). <see cref="Unknown"/> stands for what is unreadable, and in a
/// pattern given to <see cref="Matches"/> or <see cref="Search"/> it matches anything.
/// </summary>
public static class PrintsApi
{
    /// <summary>The API version.</summary>
    public static int Version => 1;

    /// <summary>True once the mod has a city (and its print codes) to answer from.</summary>
    public static bool Ready => City.Ready;

    /// <summary>Characters in a pattern and in a code: two per finger.</summary>
    public static int CodeLength => Codes.Length;

    /// <summary>Fingers in a print.</summary>
    public static int Fingers => Codes.Fingers;

    /// <summary>The character for what is unreadable at the scene.</summary>
    public static char Unknown => Codes.Unknown;

    /// <summary>The pattern characters.</summary>
    public static string Patterns => new string(Codes.Patterns);

    /// <summary>Normalize a pattern the way the rest of the API reads it.</summary>
    public static string Normalize(string pattern) => Codes.Normalize(pattern);

    /// <summary>What is wrong with a pattern, or null when it would be used as given.</summary>
    public static string Problem(string pattern) => Codes.Problem(pattern);

    /// <summary>True when the pattern would be used as given.</summary>
    public static bool IsValid(string pattern) => Codes.Problem(pattern) == null;

    /// <summary>
    /// The full print code of the citizen with this humanID, or null if there is none.
    /// </summary>
    public static string FullCode(int humanID)
        => Wrap(() => City.CodeOf(City.Find(humanID)));

    /// <summary>
    /// The print as found at this evidence, with unreadable characters as <see cref="Unknown"/>.
    /// Null when there is no such evidence.
    /// </summary>
    public static string PrintCode(string evID)
    {
        // Wrap turns an exception into null, so a failed lookup looks the same to the caller as
        // missing evidence.
        return Wrap(() =>
        {
            // Toolbox.Instance is null until the game has set it up, so no evidence can be looked
            // up before then.
            if (string.IsNullOrEmpty(evID) || Toolbox.Instance == null) return null;
            if (!Toolbox.Instance.TryGetEvidence(evID, out var ev)) return null;
            return Smudge.For(ev);
        });
    }

    /// <summary>Formats a code or pattern for display.</summary>
    public static string Format(string code, bool compact)
        => Codes.Format(code, compact);

    /// <summary>How many fingers of a pattern are unknown.</summary>
    public static int UnknownFingers(string pattern) => Codes.UnknownFingers(pattern);

    /// <summary>
    /// True when a full code is consistent with a pattern, a <see cref="Unknown"/> in the
    /// pattern matching anything.
    /// </summary>
    public static bool Matches(string pattern, string code)
        => Codes.Matches(Codes.Normalize(pattern), Codes.Normalize(code));

    /// <summary>
    /// True when the citizen with this humanID is on the enforcer lab's prints file under the
    /// current settings.
    /// </summary>
    public static bool OnFile(int humanID)
        => Wrap(() => PrintFile.OnFile(City.Find(humanID)));

    /// <summary>
    /// humanIDs of those on file whose code matches the pattern; empty for a pattern with a
    /// <see cref="Problem"/>.
    /// </summary>
    public static int[] Search(string pattern)
        => Wrap(() =>
        {
            // The pattern is normalized before it is checked, so it is judged in the form that is
            // used. On an exception Wrap yields null, and the trailing ?? keeps the result a
            // non-null empty array.
            pattern = Codes.Normalize(pattern);
            if (Codes.Problem(pattern) != null) return Array.Empty<int>();
            // Only people on file are searched, never the whole city, and citizens without a code
            // are skipped.
            return PrintFile.Members()
                .Where(h => { var c = City.CodeOf(h); return c != null && Codes.Matches(pattern, c); })
                .Select(h => h.humanID).ToArray();
        }) ?? Array.Empty<int>();

    /// <summary>
    /// How many people are on file.
    /// </summary>
    public static int FileSize()
        => Wrap(() => PrintFile.Members().Count);

    /// <summary>
    /// Books the citizen with this humanID onto the file.
    /// </summary>
    public static bool Book(int humanID)
        => Wrap(() => PrintFile.Book(humanID));

    // Errors are logged and the caller gets the default.
    private static T? Wrap<T>(Func<T?> f)
    {
        // Callers get default on any exception: null for strings, false for bools, 0 for ints. So
        // a FileSize of 0 or an OnFile of false can also mean a failure.
        try { return f(); }
        catch (Exception ex) { Plugin.Log.LogError($"[prints] API call failed: {ex}"); return default; }
    }
}
