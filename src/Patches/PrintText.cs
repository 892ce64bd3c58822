/*
 * Harmony patches that put the generated fingerprint codes into the game's own text. Fingerprint
 * evidence takes its name and note from the code Smudge.For returns, and keeps the game's text
 * when there is none. The citizen card caption shows the owner's full code from City.CodeOf once
 * the fingerprints are tied to the photo or name. Each patch catches and logs its own exceptions,
 * so a failure leaves the game's behaviour in place.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using LoopsAndWhorls.Model;

namespace LoopsAndWhorls.Patches
{
    [HarmonyPatch]
    internal static class PrintText
    {
        [HarmonyPatch(typeof(EvidenceFingerprint), "GetNameForDataKey")]
        [HarmonyPostfix]
        private static void Name(EvidenceFingerprint __instance, ref string __result)
        {
            try
            {
                var code = Smudge.For(__instance);
                if (code != null) __result = Codes.Label(code);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[prints] print name failed: {e}");
            }
        }

        [HarmonyPatch(typeof(EvidenceFingerprint), "GetNote")]
        [HarmonyPrefix]
        private static bool Note(EvidenceFingerprint __instance, ref string __result)
        {
            try
            {
                var code = Smudge.For(__instance);
                if (code == null) return true;
                __result = "<b>Fingerprint</b>\n" + Codes.Grid(code)
                    + "\n\n<size=70%>L loop, W whorl, A arch, T tented arch.\nDigit: ridge count 1-5, arches 0.\n- : can't read it.</size>";
                return false;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[prints] print note failed: {e}");
                return true;
            }
        }

        [HarmonyPatch(typeof(EvidenceFingerprintController), "CheckEnabled")]
        [HarmonyPostfix]
        private static void Card(EvidenceFingerprintController __instance)
        {
            try
            {
                var text = __instance.identifierText;
                Evidence ev = __instance.parentWindow?.passedEvidence;
                if (text == null || ev is null)
                {
                    Trace(ev, null, "no text or no evidence");
                    return;
                }
                Human owner = ev.TryCast<EvidenceCitizen>()?.witnessController;
                if (owner is null) owner = OwnerOf(ev) ?? ev.writer ?? Subject(ev);
                if (owner == null)
                {
                    text.text = "";
                    Trace(ev, null, "owner not found, caption cleared");
                    return;
                }
                bool known = Known(ev);
                string code = known ? City.CodeOf(owner) : null;
                // Auto-sizing down to size 6 with wrapping off keeps the two-line form, five
                // fingers per line, inside the caption.
                text.enableAutoSizing = true;
                text.fontSizeMin = 6f;
                text.enableWordWrapping = false;
                text.text = code == null ? "" : Codes.Format(code, false, true);
                Trace(ev, owner, known ? "full code shown" : "prints not known, caption cleared");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[prints] citizen card print failed: {e}");
            }
        }

        /// <summary>
        /// Logs each pair of evidence ID and outcome only once, so repeated calls for the same card
        /// don't repeat the line.
        /// </summary>
        private static void Trace(Evidence ev, Human h, string what)
        {
            if (!_traced.Add((ev?.evID ?? "null") + what)) return;
            Plugin.Log.LogInfo($"[prints] card {ev?.evID ?? "null"} ({ev?.GetIl2CppType().Name ?? "?"}), "
                + $"owner {(h == null ? "none" : h.GetCitizenName())} (writer {ev?.writer?.GetCitizenName() ?? "none"}, "
                + $"belongsTo {ev?.belongsTo?.GetCitizenName() ?? "none"}): {what}");
        }

        /// <summary>
        /// Compares native pointers, since two wrapper objects can stand for the same game object;
        /// the cost grows with the number of citizens.
        /// </summary>
        private static Human OwnerOf(Evidence ev)
        {
            foreach (var h in City.Citizens())
            {
                if (h.evidenceEntry != null && h.evidenceEntry.Pointer == ev.Pointer) return h;
            }
            return null;
        }

        /// <summary>
        /// Takes the first passed variable typed as a human ID; City.Find gives null when that ID
        /// isn't in the city.
        /// </summary>
        private static Human Subject(Evidence ev)
        {
            var passed = ev.interactable?.pv;
            if (passed == null) return null;
            for (var e = passed.GetEnumerator(); e.MoveNext();)
            {
                var p = e.Current;
                if (p != null && p.varType == Interactable.PassedVarType.humanID) return City.Find((int)p.value);
            }
            return null;
        }

        /// <summary>
        /// Prints count as known only when the fingerprints key is tied to the photo key or the
        /// name key.
        /// </summary>
        public static bool Known(Evidence citizen)
        {
            var keys = citizen.GetTiedKeys(Evidence.DataKey.fingerprints);
            return keys != null && (keys.Contains(Evidence.DataKey.photo) || keys.Contains(Evidence.DataKey.name));
        }

        private static readonly HashSet<string> _traced = new HashSet<string>();
    }
}
