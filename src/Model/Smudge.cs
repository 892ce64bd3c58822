using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LoopsAndWhorls.Model
{
    /// <summary>
    /// A print as found at a scene: part of its owner's code, the rest smudged. How many fingers are
    /// readable follows the Smudge settings, or is picked per city so that a found print fits about
    /// TargetMedian people on file.
    /// </summary>
    public static class Smudge
    {
        // How many prints Calibrate smudges to measure a median.
        private const int Sample = 99;

        private static (int min, int max) _whole, _pattern;
        private static int _median;

        /// <summary>
        /// The print as found, or null unless ev is a fingerprint whose owner has a code.
        /// </summary>
        public static string For(Evidence ev)
        {
            var print = ev?.TryCast<EvidenceFingerprint>();
            var code = print == null ? null : City.CodeOf(print.writer);
            if (code == null) return null;
            // The evID picks what is readable, so one print always reads the same.
            return Smear(code, Codes.Hash(City.Seed, Codes.Of(print.evID ?? "")), _whole, _pattern);
        }

        // Draws from r how many fingers are whole and how many pattern only, and which they are.
        private static string Smear(string code, ulong r, (int min, int max) whole, (int min, int max) pattern)
        {
            int span = Span;
            int w = Math.Min(Draw(whole, Codes.Hash(r, 1)), span);
            int p = Math.Min(Draw(pattern, Codes.Hash(r, 2)), span - w);
            // One hand: fingers 0-4 or 5-9, picked per print.
            int first = span == Codes.Fingers ? 0 : (int)(Codes.Hash(r, 3) % 2) * Codes.PerHand;
            var order = Enumerable.Range(first, span).OrderBy(f => Codes.Hash(r, 4, (ulong)f)).ToList();
            var print = Enumerable.Repeat(Codes.Unknown, Codes.Length).ToArray();
            for (int i = 0; i < w + p; i++)
            {
                int f = order[i];
                print[f * 2] = code[f * 2];
                if (i < w) print[f * 2 + 1] = code[f * 2 + 1];
            }
            return new string(print);
        }

        // The fingers a print can show: one hand's, or all ten.
        private static int Span => Plugin.Cfg.OneHand.Value ? Codes.PerHand : Codes.Fingers;

        private static int Draw((int min, int max) range, ulong h) => range.min + (int)(h % (ulong)(range.max - range.min + 1));

        /// <summary>
        /// Picks the counts left at "0" so that a found print fits a median number of people on file
        /// closest to TargetMedian, smudging a sample of the codes drawn from seed.
        /// </summary>
        public static void Calibrate(List<string> codes, uint seed)
        {
            var cfg = Plugin.Cfg;
            var whole = Read("WholeFingers", cfg.WholeFingers.Value);
            var pattern = Read("PatternOnlyFingers", cfg.PatternOnlyFingers.Value);
            int span = Span;
            // The candidates, least readable first. PatternOnlyFingers "0" means none unless
            // WholeFingers is "0" too.
            var ladder = whole != (0, 0) ? new[] { (whole, pattern) }
                : pattern != (0, 0) ? Enumerable.Range(1, Math.Max(1, span - pattern.max)).Select(w => ((w, w), pattern))
                : Enumerable.Range(2, 2 * span - 1).Select(k => ((k / 2, k / 2), (k % 2, k % 2)));
            var file = PrintFile.Members().Select(City.CodeOf).ToList();
            int best = int.MaxValue;
            foreach (var (w, p) in ladder)
            {
                int median = Median(codes, file, seed, w, p);
                if (Math.Abs(median - cfg.TargetMedian.Value) < Math.Abs(best - cfg.TargetMedian.Value))
                    (best, _whole, _pattern) = (median, w, p);
                // More readable fingers never fit more people.
                if (median <= cfg.TargetMedian.Value) break;
            }
            _median = best;
        }

        // How many codes on file the middle one of the sampled prints matches.
        private static int Median(List<string> codes, List<string> file, uint seed, (int, int) whole, (int, int) pattern)
        {
            if (codes.Count == 0) return 0;
            var fits = Enumerable.Range(0, Sample).Select(i =>
            {
                var r = Codes.Hash(seed, (ulong)i);
                var print = Smear(codes[(int)(r % (ulong)codes.Count)], r, whole, pattern);
                return file.Count(c => Codes.Matches(print, c));
            }).OrderBy(n => n).ToList();
            return fits[Sample / 2];
        }

        // "N" or a range "A-B"; "0" leaves the count to Calibrate, and so does a value that doesn't read.
        private static (int min, int max) Read(string setting, string value)
        {
            var m = Regex.Match(value ?? "", @"^\s*(\d{1,2})\s*(?:-\s*(\d{1,2})\s*)?$");
            int a = m.Success ? int.Parse(m.Groups[1].Value) : -1;
            int b = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : a;
            if (a >= 0 && a <= b) return (a, b);
            Plugin.Log.LogWarning($"[prints] {setting} '{value}' is not a count or a range like 2-3; picking for the city");
            return (0, 0);
        }

        public static void Reset()
        {
            _whole = _pattern = (0, 0);
            _median = 0;
        }

        /// <summary>
        /// What found prints show, for the survey.
        /// </summary>
        public static string Describe()
            => $"{Count(_whole)} whole and {Count(_pattern)} pattern-only fingers, of {(Plugin.Cfg.OneHand.Value ? "one hand" : "either hand")}; "
            + $"a print fits a median of {_median} on file (target {Plugin.Cfg.TargetMedian.Value:0.#})";

        private static string Count((int min, int max) range) => range.min == range.max ? $"{range.min}" : $"{range.min}-{range.max}";
    }
}
