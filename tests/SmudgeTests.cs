/*
 * Tests how found prints are smudged from their owner's full code. Prints decide per print which
 * fingers stay whole, show only their pattern, or are lost. Finger counts come from fixed values
 * or ranges in the settings, and when a value is unreadable the mod picks counts for the city.
 * Calibration picks the counts that bring the median number of filed matches per print near a
 * target.
 */
using System.Collections.Generic;
using System.Linq;
using LoopsAndWhorls.Model;
using Xunit;

namespace LoopsAndWhorls.Tests;

public class SmudgeTests
{
    // Each test begins in a new game.
    public SmudgeTests() => Game.New();

    // Prints found of citizens 1 to 60, in a new game.
    private static List<string> Prints()
    {
        // Starting a new game here makes the prints follow whatever settings the calling test has
        // set.
        Game.New();
        return Enumerable.Range(1, 60).Select(id => PrintsApi.PrintCode(Host.FoundPrint(City.Find(id)).evID)).ToList();
    }

    /// <summary>
    /// A finger is whole when both its pattern and ridge count are readable. For example, "L3W-"
    /// followed by dashes gives 1 whole and 1 pattern-only finger.
    /// </summary>
    private static int Whole(string print) => Enumerable.Range(0, 10).Count(f => print[f * 2] != '-' && print[f * 2 + 1] != '-');

    private static int PatternOnly(string print) => Enumerable.Range(0, 10).Count(f => print[f * 2] != '-' && print[f * 2 + 1] == '-');

    [Fact]
    public void FoundPrint_ReadsTheSameTwice_ShowsPartOfItsOwnersCode_AndDiffersFromPrintToPrint()
    {
        var owner = City.Find(7);
        var prints = Enumerable.Range(0, 5).Select(_ => Host.FoundPrint(owner)).ToList();
        var code = Smudge.For(prints[0]);
        // Smudge.For gives the same code as PrintCode, so reading a print twice gives the same
        // result.
        Assert.Equal(code, PrintsApi.PrintCode(prints[0].evID));
        Assert.Null(Codes.Problem(code));
        Assert.True(Codes.Matches(code, City.CodeOf(owner)));
        // A print always shows between 1 and 9 characters, never a whole hand code and never
        // nothing.
        Assert.InRange(Codes.Visible(code), 1, 9);
        Assert.True(prints.Select(Smudge.For).Distinct().Count() > 1);
        // Only found prints are smudged; the citizen's entry and an unknown print id give null.
        Assert.Null(Smudge.For(owner.evidenceEntry));
        Assert.Null(Smudge.For(new EvidenceFingerprint { evID = "Fingerprint12345" }));
    }

    [Fact]
    public void OneHand_KeepsEachPrintToOneHand_OffLetsBothShow()
    {
        using (Game.Set(Plugin.Cfg.WholeFingers, "3"))
        {
            // With OneHand on, no label reads "Fingerprint", because each print is named for a
            // single hand.
            Assert.All(Prints(), p => Assert.DoesNotMatch("^Fingerprint", Codes.Label(p)));
            using (Game.Set(Plugin.Cfg.OneHand, false))
                Assert.Contains(Prints(), p => Codes.Label(p) == "Fingerprint, 3 fingers");
        }
    }

    [Fact]
    public void FingerCounts_FollowFixedCountsAndRanges_AndAValueThatDoesntReadIsPicked()
    {
        using (Game.Set(Plugin.Cfg.WholeFingers, "2"))
        {
            // A fixed count of 2 whole fingers, with no pattern-only setting, gives exactly 2
            // whole and 0 pattern-only fingers on every print.
            Assert.All(Prints(), p => Assert.Equal((2, 0), (Whole(p), PatternOnly(p))));
            using (Game.Set(Plugin.Cfg.PatternOnlyFingers, "1-2"))
            {
                var prints = Prints();
                Assert.All(prints, p => Assert.Equal(2, Whole(p)));
                // A range of 1-2 yields both counts across 60 prints.
                Assert.Equal(new[] { 1, 2 }, prints.Select(PatternOnly).Distinct().OrderBy(n => n));
            }
        }
        using (Game.Set(Plugin.Cfg.WholeFingers, "2-x"))
        {
            var log = Game.Logged(Game.New);
            Assert.Contains("[prints] WholeFingers '2-x' is not a count or a range like 2-3; picking for the city", log);
            // For this city the picked counts are 2 whole and 0 pattern-only fingers.
            Assert.Contains("found prints show 2 whole and 0 pattern-only fingers, of one hand; a print fits a median of 3", log);
        }
    }

    [Fact]
    public void Calibration_ReadsMoreFingersForASmallerTarget_AndReachesAMedianNearEach()
    {
        (int fingers, int median) Reached(float target)
        {
            using (Game.Set(Plugin.Cfg.TargetMedian, target))
            {
                var prints = Prints();
                var fits = prints.Select(p => PrintsApi.Search(p).Length).OrderBy(n => n).ToList();
                return (prints.Max(Codes.Visible), fits[fits.Count / 2]);
            }
        }
        var (few, wide) = Reached(20);
        var (many, narrow) = Reached(1);
        // A target of 1 needs more visible fingers than a target of 20, and each median lands in a
        // band around its target.
        Assert.True(many > few);
        Assert.InRange(wide, 10, 30);
        Assert.InRange(narrow, 0, 3);
    }
}
