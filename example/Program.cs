// The start: plays the host's part around the plugin. dotnet run --project example -- SEED CITIZENS
using System;
using System.Linq;
using LoopsAndWhorls;
using SOD.Common;

var seed = args.Length > 0 ? args[0] : "Harbourside";
var citizens = args.Length > 1 ? int.Parse(args[1]) : 400;
Host.Start();
Host.NewGame(seed, citizens);

// A caller's part: one citizen's print, found at a scene.
var owner = CityData.Instance.citizenDictionary[1 + (int)(Lib.SaveGame.GetUniqueNumber(seed) % (uint)citizens)];
var print = Host.FoundPrint(owner);
var code = PrintsApi.PrintCode(print.evID);
Console.WriteLine($"{owner.GetCitizenName()}'s code {PrintsApi.Format(PrintsApi.FullCode(owner.humanID), false)}; found at a scene as {PrintsApi.Format(code, true)}");
Console.WriteLine($"Name: {print.GetNameForDataKey(Evidence.DataKey.fingerprints)}");
Console.WriteLine($"Note: {print.GetNote()}");
var found = PrintsApi.Search(code);
Console.WriteLine($"Search: {found.Length} on file fit ({string.Join(", ", found)}); {owner.GetCitizenName()} is {(found.Contains(owner.humanID) ? "" : "not ")}among them");

// The menu's part.
var entries = Host.MenuEntries();
if (entries.Count == 0) Console.WriteLine("Quick Menu: no entries (Debug.QuickMenu is off)");
foreach (var (label, run) in entries)
{
    Console.WriteLine($"Quick Menu: {label}");
    run();
}
