// Stand-in for the game's own types, which can't be had here: only the members that the plugin reads
// and the host's part sets. Each method that the plugin patches has a plain body of the game's kind,
// kept from inlining so that Harmony can take its place.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;

public class CityData : Il2CppObjectBase
{
    public static CityData Instance;
    public string cityName, seed;
    public List<Human> citizenDirectory = new List<Human>();
    public Dictionary<int, Human> citizenDictionary = new Dictionary<int, Human>();
}

public class Toolbox : Il2CppObjectBase
{
    public static Toolbox Instance;
    public Dictionary<string, EvidencePreset> evidencePresetDictionary = new Dictionary<string, EvidencePreset>();
    public Dictionary<string, Evidence> evidenceDictionary = new Dictionary<string, Evidence>();

    public bool TryGetEvidence(string evID, out Evidence ev) => evidenceDictionary.TryGetValue(evID, out ev);
}

public class Human : Il2CppObjectBase
{
    public int humanID;
    public string citizenName;
    public bool isPlayer, isDead, isHomeless, isEnforcer;
    public Occupation job;
    public Evidence evidenceEntry;

    public string GetCitizenName() => citizenName;
}

public class Occupation : Il2CppObjectBase
{
    public Company employer;
    public OccupationPreset preset;
}

public class Company : Il2CppObjectBase
{
    public CompanyPreset preset;
}

public class CompanyPreset : ScriptableObject
{
    public bool isIllegal;
}

public class OccupationPreset : ScriptableObject
{
    public bool isCriminal;
}

// A kind of evidence, such as a document, and the data keys that it shows.
public class EvidencePreset : ScriptableObject
{
    public List<Evidence.DataKey> dataKeys = new List<Evidence.DataKey>();
}

public class Evidence : Il2CppObjectBase
{
    public enum DataKey { name, photo, fingerprints }

    public string evID;
    public Human writer, belongsTo;
    public Interactable interactable;
    public List<Fact> allFacts = new List<Fact>();
    private readonly List<(DataKey, DataKey)> _ties = new List<(DataKey, DataKey)>();

    // The player ties two keys on learning that they are one person's.
    public void MergeDataKeys(DataKey a, DataKey b) => _ties.Add((a, b));

    // The key and every key tied to it, directly or through others.
    public List<DataKey> GetTiedKeys(DataKey key)
    {
        var keys = new List<DataKey> { key };
        for (int i = 0; i < keys.Count; i++)
            foreach (var (a, b) in _ties)
            {
                if (a == keys[i] && !keys.Contains(b)) keys.Add(b);
                if (b == keys[i] && !keys.Contains(a)) keys.Add(a);
            }
        return keys;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddFactLink(Fact fact, DataKey key, bool tellWindow) => allFacts.Add(fact);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddFactLink(Fact fact, List<DataKey> keys, bool tellWindow) => allFacts.Add(fact);
}

public class EvidenceCitizen : Evidence
{
    public Human witnessController;
}

public class EvidenceFingerprint : Evidence
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetNameForDataKey(DataKey key) => "Fingerprint of " + writer?.GetCitizenName();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetNote() => "These prints belong to " + writer?.GetCitizenName() + ".";
}

public class Interactable : Il2CppObjectBase
{
    public enum PassedVarType { humanID }

    public class Passed
    {
        public PassedVarType varType;
        public float value;
    }

    public List<Passed> pv = new List<Passed>();
}

public class Fact : Il2CppObjectBase
{
    public FactPreset preset;
}

public class FactPreset : ScriptableObject { }

public class MatchPreset : ScriptableObject
{
    public enum MatchCondition { FailIfTwoPrintsNoMatch }

    public List<MatchCondition> matchConditions = new List<MatchCondition>();
}

public static class FactMatches
{
    // Two pieces of evidence match when they are one person's.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool MatchCheck(MatchPreset preset, Evidence a, Evidence b) => a.writer != null && a.writer == b.writer;
}

public class InfoWindow : Il2CppObjectBase
{
    public Evidence passedEvidence;
    public Human ownerShown;

    // The owner button: shows whose print this is.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnFingerprintOwner() => ownerShown = passedEvidence?.writer;
}

public class EvidenceFingerprintController : Il2CppObjectBase
{
    public InfoWindow parentWindow;
    public TextMeshProUGUI identifierText;

    // The card's caption, naming whose prints they are.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckEnabled() => identifierText.text = "Prints of " + parentWindow?.passedEvidence?.writer?.GetCitizenName();
}

public class InterfaceController
{
    public enum GameMessageType { notification }
}

public class InterfaceControls
{
    public enum Icon { fingerprint }
}
