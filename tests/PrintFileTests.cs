/*
 * Tests who is on the print file and how it is searched, each against a fresh game. A citizen is
 * on file if they are an enforcer or work for a legal employer, and the dead are included unless
 * turned off. The Documents scope widens the file to the whole city only while the government
 * database entry carries prints. Booking adds a citizen; the booking is saved with the game and
 * dropped by a new one. Search returns only filed citizens whose full code fits a print.
 */
using System.IO;
using System.Linq;
using LoopsAndWhorls.Model;
using Xunit;

namespace LoopsAndWhorls.Tests;

public class PrintFileTests
{
    // Each test begins in a new game.
    public PrintFileTests() => Game.New();

    [Fact]
    public void File_HoldsEnforcersAndLegalWork_CountedByReasonInTheSummary()
    {
        // Membership is checked for every citizen, with a null job or a null employer counting as
        // not employed.
        Assert.All(City.Citizens(), h => Assert.Equal(h.isEnforcer || (h.job?.employer != null && !h.job.employer.preset.isIllegal), PrintsApi.OnFile(h.humanID)));
        int enforcers = City.Citizens().Count(h => h.isEnforcer);
        // The summary splits the file size into employed and enforcer counts, taking the employed
        // count as the file size minus the enforcers.
        Assert.Contains($"on file {PrintsApi.FileSize()} (employed {PrintsApi.FileSize() - enforcers}, enforcer {enforcers})", Game.Logged(Survey.Summary));
    }

    [Fact]
    public void Book_PutsACitizenOnFile_KeptWithTheSave_DroppedByANewGame()
    {
        // Booking an unknown id fails. Citizen 3 starts off file, which lets the test see the
        // booking take effect.
        Assert.False(PrintsApi.Book(12345));
        Assert.False(PrintsApi.OnFile(3));
        Assert.True(PrintsApi.Book(3));
        Assert.True(PrintsApi.OnFile(3));
        var save = Path.GetTempFileName();
        Host.Save(save);
        // The new game drops the booking, and loading the save brings it back.
        Game.New();
        Assert.False(PrintsApi.OnFile(3));
        Host.Load(save);
        Assert.True(PrintsApi.OnFile(3));
    }

    [Fact]
    public void Search_FindsThoseOnFileWhoseCodeFits_AndNoneForABadPattern()
    {
        var code = PrintsApi.PrintCode(Host.FoundPrint(City.Find(7)).evID);
        var found = PrintsApi.Search(code);
        Assert.Contains(7, found);
        Assert.All(found, id => Assert.True(PrintsApi.OnFile(id) && PrintsApi.Matches(code, PrintsApi.FullCode(id))));
        // Citizen 3 is not on file, so even its own full code finds no one.
        Assert.Empty(PrintsApi.Search(PrintsApi.FullCode(3)));
        // A pattern too short to be valid gives an empty result, not an exception.
        Assert.Empty(PrintsApi.Search("L3"));
    }

    [Fact]
    public void DocumentsScope_IsTheWholeCityOnlyWhileTheGovernmentDatabaseCarriesPrints()
    {
        int employed = PrintsApi.FileSize();
        using (Game.Set(Plugin.Cfg.Scope, FileScope.Documents))
        {
            Assert.Equal(employed, PrintsApi.FileSize());
            // Adding fingerprints to the GovDatabaseEntry preset and calling City.Reset makes the
            // Documents scope take in every citizen.
            Toolbox.Instance.evidencePresetDictionary["GovDatabaseEntry"].dataKeys.Add(Evidence.DataKey.fingerprints);
            City.Reset();
            Assert.Equal(City.Citizens().Count, PrintsApi.FileSize());
        }
        // Outside the using block the scope returns to Employed and the file shrinks back.
        Assert.Equal(employed, PrintsApi.FileSize());
    }

    [Fact]
    public void File_KeepsOffIllegalWork_AndTheDeadOrEnforcersWhenSet_AndRecordsWithoutPrints()
    {
        // The 60 illegal workers are the 30 fences and 30 burglars that the survey reports.
        Assert.Equal(60, City.Citizens().Count(PrintFile.IsIllegalWork));
        Assert.DoesNotContain(City.Citizens().Where(PrintFile.IsIllegalWork), PrintFile.OnFile);
        Assert.Contains(City.Citizens().Where(h => h.isDead), PrintFile.OnFile);
        using (Game.Set(Plugin.Cfg.IncludeDead, false))
            Assert.DoesNotContain(City.Citizens().Where(h => h.isDead), PrintFile.OnFile);
        // With fingerprints taken off the employee record, employment no longer files anyone, and
        // only enforcers remain.
        Toolbox.Instance.evidencePresetDictionary["EmployeeRecord"].dataKeys.Remove(Evidence.DataKey.fingerprints);
        City.Reset();
        Assert.Equal(City.Citizens().Where(h => h.isEnforcer), PrintFile.Members());
        using (Game.Set(Plugin.Cfg.IncludeEnforcers, false))
            Assert.Equal(0, PrintsApi.FileSize());
    }
}
