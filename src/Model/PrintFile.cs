using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOD.Common;

namespace LoopsAndWhorls.Model
{
    /// <summary>
    /// Who the enforcer lab has prints of, under the File settings: enforcers, those booked at a
    /// station, and those whose prints the game's own documents show.
    /// </summary>
    public static class PrintFile
    {
        // The game's documents that can carry a citizen's prints.
        private const string EmployeeRecord = "EmployeeRecord";
        private const string GovDatabase = "GovDatabaseEntry";

        private static readonly HashSet<int> _booked = new HashSet<int>();
        private static bool? _employeeRecords, _govDatabase;

        public static void Install()
        {
            // Bookings belong to the save: none carries over into another save or a new game.
            Lib.SaveGame.OnBeforeLoad += delegate { _booked.Clear(); };
            Lib.SaveGame.OnBeforeNewGame += delegate { _booked.Clear(); };
            Lib.SaveGame.OnAfterSave += (_, e) => File.WriteAllLines(BookingsPath(e.FilePath), _booked.Select(id => id.ToString()));
            Lib.SaveGame.OnAfterLoad += (_, e) =>
            {
                var path = BookingsPath(e.FilePath);
                if (File.Exists(path)) _booked.UnionWith(File.ReadAllLines(path).Select(int.Parse));
            };
        }

        // The bookings are kept in a file beside the save.
        private static string BookingsPath(string save) => save + ".prints";

        /// <summary>
        /// The reason this citizen is on file, or null when they aren't.
        /// </summary>
        public static string Why(Human h)
        {
            var cfg = Plugin.Cfg;
            if (h == null || (h.isDead && !cfg.IncludeDead.Value)) return null;
            if (h.isEnforcer && cfg.IncludeEnforcers.Value) return "enforcer";
            if (_booked.Contains(h.humanID)) return "booked";
            // The government database covers the whole city.
            if (cfg.Scope.Value == FileScope.Documents && GovDatabaseHasPrints) return "documents";
            if (h.job?.employer != null && !IsIllegalWork(h) && EmployeeRecordsHavePrints) return "employed";
            return null;
        }

        public static bool OnFile(Human h) => Why(h) != null;

        public static List<Human> Members() => City.Citizens().Where(OnFile).ToList();

        /// <summary>
        /// Work for an illegal employer, or a criminal job with no employer.
        /// </summary>
        public static bool IsIllegalWork(Human h)
        {
            var employer = h.job?.employer;
            return employer != null ? employer.preset?.isIllegal == true : h.job?.preset?.isCriminal == true;
        }

        public static bool EmployeeRecordsHavePrints => _employeeRecords ??= ShowsPrints(EmployeeRecord);

        public static bool GovDatabaseHasPrints => _govDatabase ??= ShowsPrints(GovDatabase);

        // Read once a city: the presets don't change while it is loaded.
        private static bool ShowsPrints(string preset)
            => Toolbox.Instance != null && Toolbox.Instance.evidencePresetDictionary.TryGetValue(preset, out var p)
            && p.dataKeys.Contains(Evidence.DataKey.fingerprints);

        public static void ResetPresets()
        {
            _employeeRecords = null;
            _govDatabase = null;
        }

        /// <summary>
        /// Puts the citizen with this humanID on file; false when there is no such citizen.
        /// </summary>
        public static bool Book(int humanID)
        {
            if (City.Find(humanID) == null) return false;
            _booked.Add(humanID);
            return true;
        }
    }
}
