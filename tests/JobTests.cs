/*
 * Tests the mod's game patches and its prints API against a fresh game, which the constructor
 * starts before every test. Each test checks one feature: the load log and config file, how
 * citizen codes come from the city seed, and the print name and note. It also covers the citizen
 * card, the owner button, fact links, match checks, lookups by id, the pattern tools and their
 * error messages, pattern weights and the quick-menu survey. Game.Logged captures the log written
 * while an action runs. Game.Set changes one setting only inside its using block, so no test leaks
 * settings into the next.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using LoopsAndWhorls.Model;
using SOD.Common;
using TMPro;
using Xunit;
using Keys = Il2CppSystem.Collections.Generic.List<Evidence.DataKey>;

namespace LoopsAndWhorls.Tests;

public class JobTests
{
    // Each test begins in a new game.
    public JobTests() => Game.New();

    [Fact]
    public void Load_WritesSettingsReadBackNextLoad_AndPatchesTheGame()
    {
        // The load log line is asserted before the config file is touched, because loading the
        // plugin is what writes that file.
        Assert.Contains("Loops & Whorls 1.0.0 loaded.", Game.LoadLog);
        var path = Path.Combine(Paths.BepInExRootPath, "config", "melvaro.loopsandwhorls.cfg");
        var text = File.ReadAllText(path);
        Assert.Contains("[File]", text);
        Assert.Contains("Scope = Employed", text);
        // Raising Loop in the file and building a new Settings from a new Plugin's Config shows
        // that settings are read back from disk and not kept only in memory.
        File.WriteAllText(path, text.Replace("Loop = 60", "Loop = 70"));
        Assert.Equal(70f, new Settings(new Plugin().Config).Loop.Value);
        // The original text is written back so that later tests read the default Loop.
        File.WriteAllText(path, text);
        // AddFactLink is listed twice because two overloads are patched: one taking a single data
        // key and one taking a key list, both used in the fact-link test. The names are sorted so
        // that patch order does not matter.
        Assert.Equal(new[] { "Evidence.AddFactLink", "Evidence.AddFactLink", "EvidenceFingerprint.GetNameForDataKey", "EvidenceFingerprint.GetNote",
            "EvidenceFingerprintController.CheckEnabled", "FactMatches.MatchCheck", "InfoWindow.SpawnFingerprintOwner" },
            Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType!.Name + "." + m.Name).OrderBy(n => n));
    }

    [Fact]
    public void NewGame_GivesEachCitizenAUniqueCodeFromTheSeed_AndDropsTheLastCity()
    {
        var log = Game.Logged(Game.New);
        Assert.Contains("[prints] Testburg: 300 citizens, all codes unique; on file", log);
        // A plain new game writes no code table; only the CodeTable setting makes it write one.
        Assert.DoesNotContain("codes written", log);
        var codes = City.Citizens().Select(City.CodeOf).ToList();
        Assert.Equal(300, codes.Distinct().Count());
        Assert.All(codes, c => Assert.Null(Codes.Problem(c)));
        // The city dictionary is checked to hold no entry under id 0.
        Assert.DoesNotContain(0, City.All.Keys);
        // Citizen 5's code is kept so the seed can be checked. Another city gives it a different
        // code. A new Testburg game gives the same code back, even while CodeTable is on, so
        // writing the table does not change codes.
        var code = PrintsApi.FullCode(5);
        Host.NewGame("Elsewhere", 300);
        Assert.NotEqual(code, PrintsApi.FullCode(5));
        using (Game.Set(Plugin.Cfg.CodeTable, true))
            Assert.Contains("codes written", Game.Logged(Game.New));
        Assert.Equal(code, PrintsApi.FullCode(5));
    }

    [Fact]
    public void PrintName_ReadsAsHandAndFingerCount()
    {
        // The name gives a hand and a count of fingers, and the pattern allows both "finger" and
        // "fingers".
        Assert.Matches(@"^(Right|Left) hand print, \d fingers?$", Host.FoundPrint(City.Find(7)).GetNameForDataKey(Evidence.DataKey.fingerprints));
        // A print of no one keeps the game's name.
        Assert.Equal("Fingerprint of ", new EvidenceFingerprint().GetNameForDataKey(Evidence.DataKey.fingerprints));
    }

    [Fact]
    public void PrintNote_IsTheHandGridWithTheLegend()
    {
        var print = Host.FoundPrint(City.Find(7));
        var note = print.GetNote();
        // The note begins with a bold heading, then the grid for this print's own code (not the
        // owner's full code), then a blank line before the legend.
        Assert.StartsWith("<b>Fingerprint</b>\n" + Codes.Grid(PrintsApi.PrintCode(print.evID)) + "\n\n", note);
        Assert.Contains("L loop, W whorl, A arch, T tented arch.", note);
    }

    [Fact]
    public void CitizenCard_ShowsTheFullCodeOnceThePrintsAreTiedToPhotoOrName()
    {
        var h = City.Find(8);
        // A card is built by hand whose window passes the citizen's own evidence entry, which is
        // the path CheckEnabled reads.
        var card = new EvidenceFingerprintController { parentWindow = new InfoWindow { passedEvidence = h.evidenceEntry }, identifierText = new TextMeshProUGUI() };
        card.CheckEnabled();
        // While the name and prints are not yet tied together, the identifier text stays empty.
        Assert.Equal("", card.identifierText.text);
        h.evidenceEntry.MergeDataKeys(Evidence.DataKey.name, Evidence.DataKey.fingerprints);
        card.CheckEnabled();
        // After name and fingerprints are merged, the card shows the owner's full code formatted
        // with the flags false and true.
        Assert.Equal(Codes.Format(City.CodeOf(h), false, true), card.identifierText.text);
    }

    [Fact]
    public void OwnerButton_NeverShowsTheOwner_AndNotifiesAtMostOnceInThreeSeconds()
    {
        var window = new InfoWindow { passedEvidence = Host.FoundPrint(City.Find(7)) };
        int shown = Lib.GameMessage.Shown.Count;
        // Two clicks in a row fall well within three seconds, so only the first one shows a
        // message.
        window.SpawnFingerprintOwner();
        window.SpawnFingerprintOwner();
        // ownerShown stays null after both clicks, so the owner is never revealed.
        Assert.Null(window.ownerShown);
        Assert.Equal(shown + 1, Lib.GameMessage.Shown.Count);
    }

    [Fact]
    public void FactLinks_DropBelongsTo_AndLinkEveryOtherFact()
    {
        var ev = City.Find(7).evidenceEntry;
        var belongs = new Fact { preset = new FactPreset { name = "FingerprintBelongsTo" } };
        var other = new Fact { preset = new FactPreset { name = "LivesAt" } };
        // Each fact is linked through both overloads, with a single key and with a key list.
        foreach (var fact in new[] { belongs, other })
        {
            ev.AddFactLink(fact, Evidence.DataKey.fingerprints, true);
            ev.AddFactLink(fact, new Keys { Evidence.DataKey.name }, true);
        }
        // The FingerprintBelongsTo fact is dropped by both overloads, and the other fact is linked
        // once per overload, so it appears twice.
        Assert.Equal(new[] { other, other }, ev.allFacts);
    }

    [Fact]
    public void MatchCheck_FailsForTwoPrintsUnderFailIfTwoPrintsNoMatch_AndIsTheGamesOtherwise()
    {
        var h = City.Find(7);
        Evidence a = Host.FoundPrint(h), b = Host.FoundPrint(h);
        // a and b are two prints of the same citizen, so the strict condition fails even for
        // prints that share an owner.
        var strict = new MatchPreset { matchConditions = { MatchPreset.MatchCondition.FailIfTwoPrintsNoMatch } };
        Assert.False(FactMatches.MatchCheck(strict, a, b));
        Assert.True(FactMatches.MatchCheck(new MatchPreset(), a, b));
        // A print against the citizen's own entry passes under the strict condition, because only
        // one side is a print.
        Assert.True(FactMatches.MatchCheck(strict, a, h.evidenceEntry));
    }

    [Fact]
    public void CodesById_AreNullForAnUnknownId()
    {
        // FullCode by human id and PrintCode by evidence id both return null for ids that match
        // nothing.
        Assert.Equal(City.CodeOf(City.Find(7)), PrintsApi.FullCode(7));
        Assert.NotNull(PrintsApi.PrintCode(Host.FoundPrint(City.Find(7)).evID));
        Assert.Null(PrintsApi.FullCode(12345));
        Assert.Null(PrintsApi.PrintCode("Fingerprint12345"));
    }

    [Fact]
    public void PatternTools_NormalizeCheckFormatAndMatch()
    {
        Assert.True(PrintsApi.Ready);
        // The pattern is lower case, with spaces and a '/' between the hands. "--" marks an
        // unreadable finger, and "l-" marks a known pattern with an unknown ridge count.
        const string code = "L3W2A0L1T0W4L2L3A0L5", pattern = "l3 -- a0 l- t0 / w4 l2 l3 a0 l5";
        // Normalize upper-cases the pattern and strips spaces and '/', leaving the 20 characters
        // used everywhere else.
        Assert.Equal("L3--A0L-T0W4L2L3A0L5", PrintsApi.Normalize(pattern));
        Assert.True(PrintsApi.IsValid(pattern));
        Assert.Null(PrintsApi.Problem(code));
        Assert.Equal("L3 W2 A0 L1 T0 / W4 L2 L3 A0 L5", PrintsApi.Format(code, false));
        // Numbered format leaves out finger 2, which is wholly unknown, but keeps finger 4 as
        // "L-". UnknownFingers counts both of them, giving 2.
        Assert.Equal("1:L3 3:A0 4:L- 5:T0 6:W4 7:L2 8:L3 9:A0 10:L5", PrintsApi.Format(pattern, true));
        Assert.Equal(2, PrintsApi.UnknownFingers(pattern));
        Assert.True(PrintsApi.Matches(pattern, code));
        // Changing finger 1 from L3 to W3 breaks the match, because every readable character must
        // agree.
        Assert.False(PrintsApi.Matches(pattern, "W3W2A0L1T0W4L2L3A0L5"));
    }

    [Fact]
    public void Problem_NamesTheFirstFault()
    {
        // The bad finger plus 18 dashes makes a full 20 characters, so each message comes from the
        // finger check and not the length check.
        var dashes = new string('-', 18);
        Assert.Equal("A print is 10 fingers, two characters each (20 in all); you have 2.", PrintsApi.Problem("L3"));
        Assert.Equal("Finger 1 (right thumb): the pattern is L, W, A, T or '-'.", PrintsApi.Problem("X3" + dashes));
        Assert.Equal("Finger 1 (right thumb): the ridge count is 0 to 5 or '-'.", PrintsApi.Problem("L6" + dashes));
        Assert.Equal("Finger 1 (right thumb): arches have no ridge count, so it is 0.", PrintsApi.Problem("T2" + dashes));
        // Twelve dashes fill fingers 1 to 6, so W0 sits at finger 7, named the left index.
        Assert.Equal("Finger 7 (left index): loops and whorls have a ridge count of 1 to 5.", PrintsApi.Problem("------------W0" + "------"));
        // Twenty dashes pass every finger check but leave nothing readable.
        Assert.Equal("That's all smudge: put in at least one character you can read.", PrintsApi.Problem(dashes + "--"));
    }

    [Fact]
    public void Weights_AreReadFromTheSettings_AndBadOnesFallBackWithAWarning()
    {
        // The default code of citizen 7 is kept to compare against the fallback further down.
        var code = PrintsApi.FullCode(7);
        using (Game.Set(Plugin.Cfg.Loop, 0f))
        using (Game.Set(Plugin.Cfg.Whorl, 0f))
        using (Game.Set(Plugin.Cfg.TentedArch, 0f))
        {
            Game.New();
            // With Loop, Whorl and TentedArch weights at zero, only arches can be drawn, and every
            // finger reads A0.
            Assert.Equal(string.Concat(Enumerable.Repeat("A0", 10)), PrintsApi.FullCode(7));
        }
        using (Game.Set(Plugin.Cfg.Arch, -1f))
        using (Game.Set(Plugin.Cfg.RidgeBands, "1,2,3"))
        {
            var log = Game.Logged(Game.New);
            Assert.Contains("pattern weights must be zero or more and not all zero; using 60/30/5/5", log);
            Assert.Contains("RidgeBands '1,2,3' is not five non-negative numbers", log);
            // Both bad values fall back with a warning, and the code equals the default one, so
            // the fallback weights and bands give the same draw as the defaults.
            Assert.Equal(code, PrintsApi.FullCode(7));
        }
    }

    [Fact]
    public void QuickMenuSurvey_IsHiddenWhileOff_AndRunLogsTheSurveyAndWritesTheTable()
    {
        // The menu entry is offered only while the QuickMenu setting is on.
        Assert.Empty(Host.MenuEntries());
        using (Game.Set(Plugin.Cfg.QuickMenu, true))
        {
            var (label, run) = Assert.Single(Host.MenuEntries());
            Assert.Equal("L&W: print survey", label);
            var log = Game.Logged(run);
            Assert.Contains("[prints] Testburg: 300 citizens", log);
            Assert.Contains("[prints] patterns across all fingers: L ", log);
            // Illegal work is counted by job and kept off file, and the criminal count is logged
            // on the same line.
            Assert.Contains("[prints] illegal work, kept off file: Fence (30), criminal: Burglar (30)", log);
            // The table has one line more than the 300 citizens.
            Assert.Equal(301, File.ReadAllLines(Path.Combine(Paths.BepInExRootPath, "LoopsAndWhorls-codes.tsv")).Length);
        }
    }
}
