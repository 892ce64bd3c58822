// The host's part, and no more: BepInEx loading the plugin, the game's city, its saves and a print
// found at a scene, and a menu plugin finding the plugin's Quick Menu entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using LoopsAndWhorls;
using SOD.Common;

public static class Host
{
    // BepInEx's part: its root under the current folder, then the plugin made and loaded.
    public static void Start()
    {
        Paths.BepInExRootPath = Path.Combine(Environment.CurrentDirectory, "BepInEx");
        new Plugin().Load();
    }

    // The game's part: a new game, a save and a load, each raising SOD.Common's events around it.
    public static void NewGame(string seed, int citizens) => Lib.SaveGame.NewGame(() => Build(seed, citizens));

    public static void Save(string path)
        => Lib.SaveGame.Save(path, () => File.WriteAllText(path, $"{CityData.Instance.seed}\n{CityData.Instance.citizenDirectory.Count - 1}"));

    public static void Load(string path)
    {
        var save = File.ReadAllLines(path);
        Lib.SaveGame.Load(path, () => Build(save[0], int.Parse(save[1])));
    }

    // A city of citizens 1 to n, and the player as 0: by humanID, enforcers, work for an illegal
    // employer, criminals with no employer, the jobless (half of them homeless), and legal work; some dead.
    private static void Build(string seed, int citizens)
    {
        var legal = new[] { "Diner", "Office", "Clinic", "Enforcer station" }.Select(n => new Company { preset = new CompanyPreset { name = n } }).ToArray();
        var fence = new Company { preset = new CompanyPreset { name = "Fence", isIllegal = true } };
        var staff = new OccupationPreset { name = "Staff" };
        var burglar = new OccupationPreset { name = "Burglar", isCriminal = true };
        Toolbox.Instance = new Toolbox();
        Toolbox.Instance.evidencePresetDictionary["EmployeeRecord"] = new EvidencePreset { name = "EmployeeRecord", dataKeys = { Evidence.DataKey.name, Evidence.DataKey.photo, Evidence.DataKey.fingerprints } };
        Toolbox.Instance.evidencePresetDictionary["GovDatabaseEntry"] = new EvidencePreset { name = "GovDatabaseEntry", dataKeys = { Evidence.DataKey.name, Evidence.DataKey.photo } };
        var city = new CityData { cityName = seed, seed = seed };
        for (int id = 0; id <= citizens; id++)
        {
            var h = new Human { humanID = id, citizenName = id == 0 ? "Player" : $"Citizen {id}", isPlayer = id == 0, isDead = id % 13 == 12 };
            switch (id % 10)
            {
                case 0: h.isEnforcer = true; h.job = new Occupation { employer = legal[3], preset = staff }; break;
                case 1: h.job = new Occupation { employer = fence, preset = staff }; break;
                case 2: h.job = new Occupation { preset = burglar }; break;
                case 3: h.isHomeless = id % 20 == 3; break;
                default: h.job = new Occupation { employer = legal[id % 3], preset = staff }; break;
            }
            h.evidenceEntry = new EvidenceCitizen { evID = $"Citizen{id}", writer = h, witnessController = h };
            city.citizenDirectory.Add(h);
            city.citizenDictionary[id] = h;
        }
        CityData.Instance = city;
    }

    // One of the owner's prints, found at a scene.
    public static EvidenceFingerprint FoundPrint(Human owner)
    {
        var print = new EvidenceFingerprint { evID = $"Fingerprint{Toolbox.Instance.evidenceDictionary.Count}", writer = owner };
        Toolbox.Instance.evidenceDictionary[print.evID] = print;
        return print;
    }

    // The menu's part: the entries found by reflection, as a menu plugin finds them; those whose
    // label is null are left out.
    public static List<(string label, Action run)> MenuEntries()
    {
        var entries = (IEnumerable)typeof(Plugin).Assembly.GetType("LoopsAndWhorls.QuickMenuHook").GetMethod("Entries").Invoke(null, null);
        return entries.Cast<ITuple>().Select(e => (((Func<string>)e[1])(), (Action)e[2])).Where(e => e.Item1 != null).ToList();
    }
}
