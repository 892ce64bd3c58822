/*
 * Provides one debug entry for the QuickMenu and the survey it runs. QuickMenuHook yields the
 * entry, and its label depends on the QuickMenu setting. Survey.Summary logs the city's citizen
 * count, how many are on file and why, and how found prints are smudged. Survey.Run does all of
 * that, then logs the pattern mix and illegal work and writes the code table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using LoopsAndWhorls.Model;

namespace LoopsAndWhorls;

internal static class QuickMenuHook
{
    public static IEnumerable<(string id, Func<string?> label, Action run)> Entries()
    {
        // The label lambda reads the setting at every call and gives null while it is off.
        // Toggling the setting therefore needs no reload.
        yield return ("lw.survey", () => Plugin.Cfg.QuickMenu.Value ? "L&W: print survey" : null, Survey.Run);
    }
}

/// <summary>Debug entries behind the QuickMenu config, off by default: survey the mod's state,
/// and write every citizen's code table to BepInEx/.</summary>
public static class Survey
{
    /// <summary>Log lines on how the city's prints look.</summary>
    public static void Summary()
    {
        try
        {
            if (!City.Ready) return;
            var all = City.All;
            // Groups citizens by the reason PrintFile.Why gives, dropping nulls. A reason given
            // for 40 citizens and another for 5 are logged as both counts, with 45 on file.
            var file = City.Citizens()
                .Select(PrintFile.Why).Where(w => w != null)
                .GroupBy(w => w!).ToDictionary(g => g.Key, g => g.Count());
            Plugin.Log.LogInfo($"[prints] {CityData.Instance.cityName}: {all.Count} citizens, all codes unique" +
                $"{(City.Rehashed > 0 ? $" ({City.Rehashed} re-rolled)" : "")}" +
                $"; on file {file.Values.Sum()} ({string.Join(", ", file.Select(kv => $"{kv.Key} {kv.Value}"))}); " +
                $"employee records {(PrintFile.EmployeeRecordsHavePrints ? "carry" : "don't carry")} prints, " +
                $"government database {(PrintFile.GovDatabaseHasPrints ? "carries" : "doesn't carry")} them");
            Plugin.Log.LogInfo($"[prints] found prints show {Smudge.Describe()}");
            if (Plugin.Cfg.CodeTable.Value) WriteTable();
        }
        catch (Exception ex) { Plugin.Log.LogError($"[prints] summary failed: {ex}"); }
    }

    /// <summary>The debug survey behind the QuickMenu entry: the summary, the pattern mix, illegal
    /// work, and codes per citizen into BepInEx/LoopsAndWhorls-codes.tsv.</summary>
    public static void Run()
    {
        try
        {
            if (!City.Ready) { Plugin.Log.LogInfo("[prints] survey: no city loaded"); return; }
            Summary();
            // Pattern mix across every finger of the city.
            var codes = City.All.Values.ToList();
            // The pattern of finger f sits at index f*2, two characters per finger. This counts
            // each pattern character over every finger of every code.
            var mix = Codes.Patterns.ToDictionary(p => p,
                p => codes.Sum(c => Enumerable.Range(0, Codes.Fingers).Count(f => c[f * 2] == p)));
            // The floor of 1 keeps the percentage division from dividing by zero when there are no
            // codes.
            int total = Math.Max(1, mix.Values.Sum());
            Plugin.Log.LogInfo("[prints] patterns across all fingers: " +
                string.Join(", ", mix.Select(kv => $"{kv.Key} {100.0 * kv.Value / total:0.#}%")));
            // Illegal work, kept off file.
            var illegal = City.Citizens().Where(PrintFile.IsIllegalWork)
                .GroupBy(h => h.job?.employer?.preset?.name ?? ("criminal: " + h.job?.preset?.name))
                .Select(g => $"{g.Key} ({g.Count()})").ToList();
            // The grouping uses the employer preset name, or "criminal: " plus the job preset when
            // there is no employer.
            Plugin.Log.LogInfo("[prints] illegal work, kept off file: " +
                (illegal.Count == 0 ? "none" : string.Join(", ", illegal)));
            WriteTable();
        }
        catch (Exception ex) { Plugin.Log.LogError($"[prints] survey failed: {ex}"); }
    }

    /// <summary>
    /// Writes a header plus one tab-separated row per citizen, in humanID order. A missing code, an
    /// unfiled citizen or an absent job leaves its field empty. File.WriteAllText replaces any
    /// earlier table.
    /// </summary>
    private static void WriteTable()
    {
        var path = Path.Combine(Paths.BepInExRootPath, "LoopsAndWhorls-codes.tsv");
        var lines = new System.Text.StringBuilder("humanID\tname\tcode\ton_file\tdead\thomeless\tjob\temployer\n");
        foreach (var h in City.Citizens().OrderBy(h => h.humanID))
            lines.Append(h.humanID).Append('\t')
                 .Append(h.GetCitizenName()).Append('\t')
                 .Append(Codes.Format(City.CodeOf(h) ?? "", compact: false)).Append('\t')
                 .Append(PrintFile.Why(h) ?? "").Append('\t')
                 .Append(h.isDead ? "dead" : "").Append('\t')
                 .Append(h.isHomeless ? "homeless" : "").Append('\t')
                 .Append(h.job?.preset?.name ?? "").Append('\t')
                 .Append(h.job?.employer?.preset?.name ?? "").Append('\n');
        File.WriteAllText(path, lines.ToString());
        Plugin.Log.LogInfo($"[prints] codes written to {path}");
    }
}
