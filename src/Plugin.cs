/*
 * Sets up the mod as a BepInEx IL2CPP plugin and holds its settings. When BepInEx calls Load, it
 * first publishes the logger and the bound settings as static properties. Only then does it apply
 * every Harmony patch in the assembly and install the print file and the city. The patches and the
 * API classes log through Plugin.Log and read options through Plugin.Cfg, so both must be set
 * before anything that uses them runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;
using HarmonyLib;
using LoopsAndWhorls.Model;

namespace LoopsAndWhorls;

/// <summary>
/// The plugin needs one hard dependency and has a soft one that may be absent. BepInEx refuses to
/// load it alongside the plugin named as incompatible.
/// </summary>
[BepInPlugin("melvaro.loopsandwhorls", "Loops & Whorls", "1.0.0")]
[BepInDependency("Venomaus.SOD.Common")]
[BepInDependency("EvidenceObfuscation", BepInDependency.DependencyFlags.SoftDependency)]
[BepInIncompatibility("m75partialprints")]
public class Plugin : BasePlugin
{
    /// <summary>
    /// The static Log hides the inherited instance logger, so static classes such as the patches
    /// and the API can reach it. It stays null until Load assigns it.
    /// </summary>
    public static new ManualLogSource Log { get; private set; } = null!;
    public static Settings Cfg { get; private set; } = null!;

    public override void Load()
    {
        Log = base.Log;
        Cfg = new Settings(Config);
        // PatchAll scans this assembly for classes marked with HarmonyPatch, such as NoFreeLinks.
        // Their prefixes take effect from this call on, which is why Log and Cfg are assigned
        // before it.
        new Harmony("melvaro.loopsandwhorls").PatchAll();
        PrintFile.Install();
        City.Install();
        Log.LogInfo("Loops & Whorls 1.0.0 loaded.");
    }
}

/// <summary>
/// Binds every option to the plugin's BepInEx config file. Callers read the current value through
/// each entry's Value each time, rather than a copy taken at load.
/// </summary>
public class Settings
{
    public readonly ConfigEntry<float> Loop, Whorl, Arch, TentedArch;
    public readonly ConfigEntry<string> RidgeBands;
    public readonly ConfigEntry<bool> OneHand;
    public readonly ConfigEntry<float> TargetMedian;
    public readonly ConfigEntry<string> WholeFingers, PatternOnlyFingers;
    public readonly ConfigEntry<FileScope> Scope;
    public readonly ConfigEntry<bool> IncludeEnforcers, IncludeDead;
    public readonly ConfigEntry<bool> CodeTable, QuickMenu;

    public Settings(ConfigFile config)
    {
        // Per the description, the four pattern weights are relative to their sum. With the
        // defaults 60, 30, 5 and 5, loops get 60 of 100.
        Loop = config.Bind("Patterns", "Loop", 60f, "How common loops (L) are. Weights are relative. Changing them changes every citizen's prints in the city.");
        Whorl = config.Bind("Patterns", "Whorl", 30f, "How common whorls (W) are. Weights are relative. Changing them changes every citizen's prints in the city.");
        Arch = config.Bind("Patterns", "Arch", 5f, "How common plain arches (A) are. Weights are relative. Changing them changes every citizen's prints in the city.");
        TentedArch = config.Bind("Patterns", "TentedArch", 5f, "How common tented arches (T) are. Weights are relative. Changing them changes every citizen's prints in the city.");
        // Kept as raw text, so the five band weights are parsed wherever they are used.
        RidgeBands = config.Bind("Patterns", "RidgeBands",
            "15,25,30,20,10", "How common each ridge count band 1 to 5 is for loops and whorls, comma-separated. Arches have no ridge count (0). Weights are relative. Changing them changes every citizen's prints in the city.");
        OneHand = config.Bind("Smudge", "OneHand", true, "A print found at a scene shows fingers of one hand only. Off: any of the ten fingers can show.");
        TargetMedian = config.Bind("Smudge", "TargetMedian", 3f, "How many people on file a typical found print should fit. The mod picks how much of a print is readable to match this for your city.");
        // A string rather than a number, so that a range such as 2-3 can be given. Here "0" means
        // the mod picks the value for the city.
        WholeFingers = config.Bind("Smudge", "WholeFingers", "0", "How many fingers of a found print are fully readable, as a number or a range like 2-3. 0 = pick for the city.");
        PatternOnlyFingers = config.Bind("Smudge", "PatternOnlyFingers", "0", "How many fingers show only their pattern (ridge count unreadable), as a number or a range like 1-2. 0 = pick for the city when WholeFingers is 0, otherwise none.");
        Scope = config.Bind("File", "Scope", FileScope.Employed, "Whose prints the enforcer lab has on file. Employed: people with a legal job (if their employee records carry prints), enforcers, and anyone booked at a station. Documents: everyone whose prints the game's own documents show; while the government database carries prints, that is the whole city.");
        IncludeEnforcers = config.Bind("File", "IncludeEnforcers", true, "Enforcers are always on file.");
        IncludeDead = config.Bind("File", "IncludeDead", true, "The dead stay on file.");
        CodeTable = config.Bind("Debug", "CodeTable", false, "When a city loads, write every citizen's print code to BepInEx/LoopsAndWhorls-codes.tsv.");
        QuickMenu = config.Bind("Debug", "QuickMenu", false, "Show debug entries in Quick Menu (if installed): print survey.");
    }
}

public enum FileScope { Employed, Documents }
