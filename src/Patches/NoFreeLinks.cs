using System;
using HarmonyLib;
using static SOD.Common.Lib;
using UnityEngine;

namespace LoopsAndWhorls.Patches;

/// <summary>
/// Stops the game's shortcuts from a found print to its owner: the owner button on a print's
/// window, the "belongs to" fact link, and a match between two prints whose preset fails when
/// two prints don't match.
/// </summary>
[HarmonyPatch]
internal static class NoFreeLinks
{
    /// <summary>
    /// "Belongs to" facts are recognized by their preset name alone.
    /// </summary>
    private const string BelongsTo = "FingerprintBelongsTo";

    [HarmonyPatch(typeof(InfoWindow), nameof(InfoWindow.SpawnFingerprintOwner))]
    [HarmonyPrefix]
    private static bool OwnerButton()
    {
        try
        {
            // Notify at most once every three seconds.
            float now = Time.realtimeSinceStartup;
            // _lastOwnerNotice starts at -999, so the first press always shows the notice.
            if (now - _lastOwnerNotice > 3f)
            {
                _lastOwnerNotice = now;
                GameMessage.Broadcast("Whose print this is, you'll have to work out: compare it with prints you know.",
                    InterfaceController.GameMessageType.notification, InterfaceControls.Icon.fingerprint);
            }
        }
        catch { /* the notice is best-effort */ }
        // Returning false skips the game's SpawnFingerprintOwner every time, even when the notice
        // fails.
        return false;
    }

    // True for a fact whose preset is the "belongs to" link.
    private static bool IsBelongsTo(Fact? fact) =>
        fact?.preset != null && fact.preset.name == BelongsTo;

    /// <summary>
    /// Both AddFactLink overloads are patched. Returning false drops a "belongs to" link before the
    /// game adds it.
    /// </summary>
    [HarmonyPatch(typeof(Evidence), nameof(Evidence.AddFactLink),
        new Type[] { typeof(Fact), typeof(Evidence.DataKey), typeof(bool) })]
    [HarmonyPrefix]
    private static bool FactLinkOne(Fact __0) { try { return !IsBelongsTo(__0); } catch (Exception ex) { Plugin.Log.LogError($"[prints] fact link check failed: {ex}"); return true; } }

    [HarmonyPatch(typeof(Evidence), nameof(Evidence.AddFactLink),
        new Type[] { typeof(Fact), typeof(Il2CppSystem.Collections.Generic.List<Evidence.DataKey>), typeof(bool) })]
    [HarmonyPrefix]
    private static bool FactLinkMany(Fact __0) { try { return !IsBelongsTo(__0); } catch (Exception ex) { Plugin.Log.LogError($"[prints] fact link check failed: {ex}"); return true; } }

    private static float _lastOwnerNotice = -999f;

    [HarmonyPatch(typeof(FactMatches), nameof(FactMatches.MatchCheck))]
    [HarmonyPrefix]
    private static bool Matches(MatchPreset __0, Evidence __1, Evidence __2, ref bool __result)
    {
        try
        {
            // The override applies only when both pieces of evidence are fingerprints and the
            // preset has conditions.
            if (__0?.matchConditions != null &&
                __1?.TryCast<EvidenceFingerprint>() != null &&
                __2?.TryCast<EvidenceFingerprint>() != null)
            {
                foreach (var c in __0.matchConditions)
                {
                    if (c == MatchPreset.MatchCondition.FailIfTwoPrintsNoMatch)
                    {
                        // The match is reported as failed and the game's check is skipped.
                        __result = false;
                        return false;
                    }
                }
            }
        }
        catch (Exception ex) { Plugin.Log.LogError($"[prints] match check failed: {ex}"); }

        // Everything else, errors included, falls through to the game's own check.
        return true;
    }
}
