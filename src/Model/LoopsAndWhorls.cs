/*
 * Gives each non-player citizen a fixed 20-character fingerprint code, and provides the text
 * helpers that read, format and check such codes. City builds the whole map lazily on first use,
 * once the city data and seed are present. Each code comes from Codes.Generate, using the save's
 * seed, the citizen's ID and the configured weights, with retries when two codes collide. The map,
 * seed and weights are shared static state that Reset clears before every load or new game, so the
 * next query rebuilds them for the new city. Codes holds no state of its own, only hashing,
 * weighted picks and string handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOD.Common;

namespace LoopsAndWhorls.Model
{
    public static class City
    {
        private static uint _seed;

        public static int Rehashed { get; private set; }

        /// <summary>
        /// Resets before a save loads or a new game starts, so no codes from the previous city
        /// survive; the summary runs only after the new city exists.
        /// </summary>
        public static void Install()
        {
            Lib.SaveGame.OnBeforeLoad += delegate { Reset(); };
            Lib.SaveGame.OnBeforeNewGame += delegate { Reset(); };
            Lib.SaveGame.OnAfterLoad += delegate { Survey.Summary(); };
            Lib.SaveGame.OnAfterNewGame += delegate { Survey.Summary(); };
        }

        /// <summary>
        /// Setting _codes to null is what makes Ensure rebuild on the next query; Smudge and
        /// PrintFile state is cleared in the same step.
        /// </summary>
        public static void Reset()
        {
            _codes = null;
            Rehashed = 0;
            Smudge.Reset();
            PrintFile.ResetPresets();
        }

        /// <summary>
        /// Codes can only be built once the city has at least one citizen and a non-empty seed;
        /// until then Ensure fails and queries give null, 0 or an empty map.
        /// </summary>
        public static bool Ready
        {
            get
            {
                var data = CityData.Instance;
                return data != null && data.citizenDirectory != null && data.citizenDirectory.Count > 0
                    && !string.IsNullOrEmpty(data.seed);
            }
        }

        /// <summary>
        /// The player is skipped and so never gets a code; with no directory the result is an empty
        /// list, not null.
        /// </summary>
        public static List<Human> Citizens()
        {
            var list = new List<Human>();
            var dir = CityData.Instance?.citizenDirectory;
            if (dir == null) return list;
            for (var e = dir.GetEnumerator(); e.MoveNext();)
            {
                var c = e.Current; if (c == null || c.isPlayer) continue;
                list.Add(c);
            }
            return list;
        }

        public static Human Find(int humanID)
        {
            var dict = CityData.Instance?.citizenDictionary;
            return dict != null && dict.TryGetValue(humanID, out var h) ? h : null;
        }

        private static Dictionary<int, string> _codes;

        /// <summary>
        /// Builds the map once per city. Citizens are taken in humanID order, so the same seed
        /// hands out the same codes every time. On a collision the later ID retries with attempt 1,
        /// 2 and so on up to 100, and n totals every retry across all citizens. If all 100 retries
        /// collide, the duplicate code is kept as it is.
        /// </summary>
        private static bool Ensure()
        {
            if (_codes != null) return true;
            if (!Ready) return false;
            _seed = Lib.SaveGame.GetUniqueNumber(CityData.Instance.seed);
            // Weights are read from config only here, so config changes take effect after the next
            // Reset.
            _weights = Codes.Weights.FromConfig();
            var map = new Dictionary<int, string>();
            var seen = new HashSet<string>();
            int n = 0;
            foreach (var h in Citizens().OrderBy(h => h.humanID))
            {
                int attempt = 0;
                var code = Codes.Generate(_seed, h.humanID, attempt, _weights);
                while (seen.Contains(code) && attempt < 100) { attempt++; n++; code = Codes.Generate(_seed, h.humanID, attempt, _weights); }
                seen.Add(code);
                map[h.humanID] = code;
            }
            _codes = map;
            Rehashed = n;
            Smudge.Calibrate(map.Values.ToList(), _seed);
            return true;
        }

        /// <summary>
        /// Reads 0 while the city isn't ready.
        /// </summary>
        public static uint Seed { get { return Ensure() ? _seed : 0; } }

        /// <summary>
        /// Gives null for a null citizen or an unready city. The fallback skips the collision
        /// check, so it can repeat another citizen's code.
        /// </summary>
        public static string CodeOf(Human h)
        {
            if (h == null || !Ensure()) return null;
            return _codes.TryGetValue(h.humanID, out var code)
                ? code
                // A citizen missing from the map still gets a print, off the
                // same seed.
                : Codes.Generate(_seed, h.humanID, 0, _weights);
        }

        /// <summary>
        /// When the city isn't ready, this returns a fresh empty dictionary, never null.
        /// </summary>
        public static IReadOnlyDictionary<int, string> All
        {
            get { return Ensure() ? _codes : new Dictionary<int, string>(); }
        }

        /// <summary>
        /// Defaults until Ensure loads the configured weights; CodeOf's fallback uses whatever is
        /// stored here.
        /// </summary>
        private static Codes.Weights _weights = new Codes.Weights();
    }

    public static class Codes
    {
        public const int Fingers = 10;
        public const int PerHand = 5;
        public const int Length = 20;

        // What we print for a finger nobody got.
        public const char Unknown = '-';

        /// <summary>
        /// Plain and tented arches carry ridge count 0; loops and whorls get 1 to 5.
        /// </summary>
        public static bool IsArch(char p) => p == 'A' || p == 'T';

        /// <summary>
        /// A 64-bit mixer: it adds a fixed odd constant, then runs two xor-shift-multiply rounds
        /// and a final xor-shift, so every input bit affects the whole result.
        /// </summary>
        public static ulong Mix(ulong x)
        {
            x += 0x9E3779B97F4A7C15UL;
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }

        /// <summary>
        /// Folds each part into the running value and remixes, so order matters: Hash(a, b) and
        /// Hash(b, a) generally differ. With no parts it returns the fixed start value.
        /// </summary>
        public static ulong Hash(params ulong[] parts)
        {
            ulong h = 0x4C6F6F7073UL;
            foreach (var p in parts) h = Mix(h ^ p);
            return h;
        }

        // FNV-1a.
        public static ulong Of(string s)
        {
            ulong h = 14695981039346656037UL;
            // Each UTF-16 char is xored in whole, not byte by byte; a null string throws.
            foreach (var c in s) { h ^= c; h *= 1099511628211UL; }
            return h;
        }

        /// <summary>
        /// Keeps the top 53 bits and scales them by 2^-53, giving a double in [0, 1).
        /// </summary>
        public static double Unit(ulong h) => (h >> 11) * (1.0 / 9007199254740992.0);

        /// <summary>
        /// Walks the running share of each weight and returns the first index whose total exceeds
        /// u. With 60, 30, 5, 5 and u = 0.7, the first total 0.6 fails and 0.9 passes, so index 1
        /// is chosen. The last index catches any u left over by rounding.
        /// </summary>
        private static int Pick(double[] weights, double u)
        {
            double total = weights.Sum(), acc = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                acc += weights[i] / total;
                if (u < acc) return i;
            }
            return weights.Length - 1;
        }

        /// <summary>
        /// Each finger hashes the seed, ID, finger index and attempt together, so a new attempt
        /// reshuffles all ten fingers. The pattern index points into Patterns, so Weights.Pattern
        /// must list four weights in that order. A band index 0-4 becomes '1' to '5'. The result is
        /// always 20 characters, two per finger.
        /// </summary>
        public static string Generate(uint seed, int humanID, int attempt, Weights w)
        {
            var sb = new StringBuilder(Length);
            for (int f = 0; f < Fingers; f++)
            {
                // One draw for the pattern, one for the band.
                var r = Hash(seed, (uint)humanID, (ulong)f, (ulong)attempt);
                // Salts 1 and 2 keep the pattern and band draws apart even though both come from
                // r.
                char pattern = Patterns[Pick(w.Pattern, Unit(Hash(r, 1)))];
                char band = IsArch(pattern) ? '0' : (char)('1' + Pick(w.Bands, Unit(Hash(r, 2))));
                sb.Append(pattern).Append(band);
            }
            return sb.ToString();
        }

        // Upper-cases the print and drops spaces, slashes, bars and newlines.
        public static string Normalize(string s)
        {
            // Null becomes an empty string, so callers can test the length without a null check.
            return new string((s ?? "").ToUpperInvariant().Where(c => c != ' ' && c != '/' && c != '|' && c != '\n').ToArray());
        }

        /// <summary>
        /// Finger f sits at characters 2f and 2f+1; a code shorter than that throws.
        /// </summary>
        public static string Finger(string code, int f) => code.Substring(f * 2, 2);

        /// <summary>
        /// Input that isn't 20 characters after normalising comes back unchanged. The compact form
        /// lists only fingers that aren't fully '--', numbered from 1, as in '1:L3 7:W2', and gives
        /// 'smudged' if there are none. Otherwise both hands are shown, split by ' / ' or a
        /// newline.
        /// </summary>
        public static string Format(string code, bool compact, bool twoLines = false)
        {
            code = Normalize(code);
            if (code.Length != Length) return code;
            if (compact)
            {
                var known = Enumerable.Range(0, Fingers).Where(f => Finger(code, f) != "--")
                                      .Select(f => $"{f + 1}:{Finger(code, f)}").ToList();
                return known.Count > 0 ? string.Join(" ", known) : "smudged";
            }
            return Half(code, 0) + (twoLines ? "\n" : " / ") + Half(code, PerHand);
        }

        // Hand-print grid: right hand on top, left underneath. A hand that's
        // entirely unknown is left off.
        public static string Grid(string code)
        {
            // Expects 20 characters after normalising, since a shorter string throws in Finger. A
            // finger that is only partly dashed still counts as known here.
            code = Normalize(code);
            var hands = new List<string>();
            for (int h = 0; h < 2; h++)
            {
                var fs = Enumerable.Range(h * PerHand, PerHand).Select(f => Finger(code, f)).ToList();
                if (!fs.All(x => x == "--"))
                    hands.Add((h == 0 ? "R: " : "L: ") + string.Join(" ", fs));
            }
            return hands.Count > 0 ? string.Join("\n", hands) : "smudged";
        }

        // How many fingers of the print are known (0-10).
        public static int Visible(string code) => Enumerable.Range(0, Fingers).Count(f => Finger(code, f) != "--");

        // The print's name: which hand it comes from, if only one, and how
        // many fingers are known.
        public static string Label(string code)
        {
            code = Normalize(code);
            // A hand counts as present if any of its fingers isn't '--'. Right hand only, with 3
            // fingers known, gives 'Right hand print, 3 fingers'; both hands or neither give
            // 'Fingerprint'.
            bool right = Enumerable.Range(0, PerHand).Select(f => Finger(code, f)).Any(x => x != "--");
            bool left = Enumerable.Range(PerHand, PerHand).Select(f => Finger(code, f)).Any(x => x != "--");
            int n = Visible(code);
            string count = n == 1 ? "1 finger" : $"{n} fingers";
            return ((right && left) ? "Fingerprint" : right ? "Right hand print" : left ? "Left hand print" : "Fingerprint") + ", " + count;
        }

        /// <summary>
        /// f from 0 to 4 is the right hand and 5 to 9 the left, so 6 gives 'left index'.
        /// </summary>
        public static string FingerName(int f) => (f < PerHand ? "right " : "left ") + FingerNames[f % PerHand];

        // Does a print match a code? A dash in the pattern matches any
        // character. Assumes both sides are Normalize()d already.
        public static bool Matches(string pattern, string code)
            => pattern.Length == Length && code.Length == Length
            && Enumerable.Range(0, Length).All(i => pattern[i] == '-' || pattern[i] == code[i]);

        // How many fingers in 'pattern' aren't pinned down. Anything that isn't
        // a print gives the worst case, ten.
        public static int UnknownFingers(string pattern)
        {
            pattern = Normalize(pattern);
            if (pattern.Length != Length) return Fingers;
            // Unlike Visible, a finger counts as unknown here when either of its characters is a
            // dash, so 'L-' is unknown.
            return Enumerable.Range(0, Fingers).Count(f => pattern[f * 2] == '-' || pattern[f * 2 + 1] == '-');
        }

        /// <summary>
        /// The index order must match the Loop, Whorl, Arch, TentedArch order of the weights.
        /// </summary>
        public static readonly char[] Patterns = { 'L', 'W', 'A', 'T' };

        static readonly string[] FingerNames = { "thumb", "index", "middle", "ring", "little" };

        /// <summary>
        /// Returns the first problem found, or null for a valid print. Length is checked first,
        /// then each finger in turn. For example, 'L0' on finger 1 fails the loops-and-whorls rule.
        /// A dash pattern accepts any band from 0 to 5, or a dash.
        /// </summary>
        public static string Problem(string pattern)
        {
            pattern = Normalize(pattern);
            if (pattern.Length != Length)
                return $"A print is {Fingers} fingers, two characters each ({Length} in all); you have {pattern.Length}.";
            for (int f = 0; f < Fingers; f++)
            {
                char p = pattern[f * 2], b = pattern[f * 2 + 1];
                string name = $"Finger {f + 1} ({FingerName(f)})";
                if (p != '-' && Array.IndexOf(Patterns, p) < 0)
                    return name + ": the pattern is L, W, A, T or '-'.";
                if (b != '-' && (b < '0' || b > '5'))
                    return name + ": the ridge count is 0 to 5 or '-'.";
                if (IsArch(p) && b != '-' && b != '0')
                    return name + ": arches have no ridge count, so it is 0.";
                if ((p == 'L' || p == 'W') && b == '0')
                    return name + ": loops and whorls have a ridge count of 1 to 5.";
            }
            // Reached only after every finger has passed, so an all-dash input has the right
            // length here.
            if (pattern.All(c => c == '-'))
                return "That's all smudge: put in at least one character you can read.";
            return null;
        }

        private static string Half(string code, int from) => string.Join(" ", Enumerable.Range(from, PerHand).Select(f => Finger(code, f)));

        public sealed class Weights
        {
            /// <summary>
            /// Bad values keep the defaults and log a warning rather than failing. Pattern and band
            /// weights are checked separately, so one can fall back to its defaults while the other
            /// is used.
            /// </summary>
            public static Weights FromConfig()
            {
                var w = new Weights();
                var cfg = Plugin.Cfg;
                var pattern = new double[] { cfg.Loop.Value, cfg.Whorl.Value, cfg.Arch.Value, cfg.TentedArch.Value };
                if (pattern.All(x => x >= 0) && pattern.Sum() > 0) w.Pattern = pattern;
                else Plugin.Log.LogWarning("[prints] pattern weights must be zero or more and not all zero; using 60/30/5/5");

                try
                {
                    // Parsed with the invariant culture, so '0.5' reads the same under any locale;
                    // a parse error or a count other than five lands in the catch.
                    var bands = cfg.RidgeBands.Value.Split(',').Select(s => double.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    if (bands.Length == 5 && bands.All(x => x >= 0) && bands.Sum() > 0) w.Bands = bands;
                    else throw new FormatException();
                }
                catch { Plugin.Log.LogWarning($"[prints] RidgeBands '{cfg.RidgeBands.Value}' is not five non-negative numbers; using 15,25,30,20,10"); }

                return w;
            }

            /// <summary>
            /// Used before config is read and whenever a configured list is rejected.
            /// </summary>
            public double[] Pattern = { 60, 30, 5, 5 };
            public double[] Bands = { 15, 25, 30, 20, 10 };
        }
    }
}
