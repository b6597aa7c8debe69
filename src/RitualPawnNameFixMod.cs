/*
 * Widens the portrait and name area of the ritual role-assignment widget and truncates long names
 * instead of fitting them. At startup, the static constructor patches two drawing methods of
 * PawnRoleSelectionWidgetBase<PsychicRitualRoleDef> with IL transpilers that rewrite numeric
 * constants. The portrait transpiler also reroutes the name-label call to DrawName. If a method is
 * not found, only a warning is logged, so the other patch can still apply.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace RitualPawnNameFix
{
    [StaticConstructorOnStartup]
    public static class RitualPawnNameFixMod
    {
        public const string BUILD = "6";

        static RitualPawnNameFixMod()
        {
            var harmony = new Harmony("Modder.RitualPawnNameFix");
            var portraitMethod = typeof(PawnRoleSelectionWidgetBase<PsychicRitualRoleDef>)
                .GetMethod("DrawPawnPortraitInternal", BindingFlags.Instance | BindingFlags.NonPublic);
            if (portraitMethod != null)
                harmony.Patch(portraitMethod, transpiler: new HarmonyMethod(typeof(RitualPawnNameFixMod), nameof(Transpiler_Portrait)));
            else
                Log.Warning("[RitualPawnNameFix] DrawPawnPortraitInternal not found");

            var groupMethod = AccessTools.Method(typeof(PawnRoleSelectionWidgetBase<PsychicRitualRoleDef>), "DrawRoleGroup");
            if (groupMethod != null)
                harmony.Patch(groupMethod, transpiler: new HarmonyMethod(typeof(RitualPawnNameFixMod), nameof(Transpiler_Group)));
            else
                Log.Warning("[RitualPawnNameFix] DrawRoleGroup not found");

            Log.Message("[RitualPawnNameFix] Build #" + BUILD + " loaded.");
        }

        /// <summary>
        /// Only the first 20f load becomes 40f, and later 20f loads stay as they were. Every 70f
        /// load becomes 90f.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler_Portrait(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo labelFitMethod = AccessTools.Method(typeof(Widgets), "LabelFit", new[] { typeof(Rect), typeof(string) });
            MethodInfo drawNameMethod = AccessTools.Method(typeof(RitualPawnNameFixMod), nameof(DrawName));

            int count20 = 0;
            foreach (var inst in instructions)
            {
                if (inst.opcode == OpCodes.Ldc_R4 && inst.operand is float val)
                {
                    if (val == 20f)
                    {
                        count20++;
                        if (count20 == 1) { yield return new CodeInstruction(OpCodes.Ldc_R4, 40f); continue; }
                    }
                    else if (val == 70f)
                    {
                        yield return new CodeInstruction(OpCodes.Ldc_R4, 90f); continue;
                    }
                }
                // DrawName takes the same Rect and string that LabelFit would consume, so the call
                // can be swapped without changing the argument loads before it.
                if (inst.Calls(labelFitMethod))
                    yield return new CodeInstruction(OpCodes.Call, drawNameMethod);
                else
                    yield return inst;
            }
        }

        /// <summary>
        /// 70 is matched both as a float and as a short integer constant, and both forms become 90.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler_Group(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var inst in instructions)
            {
                if (inst.opcode == OpCodes.Ldc_R4 && inst.operand is float f && f == 70f) { yield return new CodeInstruction(OpCodes.Ldc_R4, 90f); continue; }
                if (inst.opcode == OpCodes.Ldc_I4_S && inst.operand is sbyte b && b == 70) { yield return new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)90); continue; }
                yield return inst;
            }
        }

        /// <summary>
        /// Draws at Tiny font, centred at the top, for the scope of the TextBlock. Always returns
        /// false.
        /// </summary>
        public static bool DrawName(Rect rect, string label)
        {
            using (new TextBlock(GameFont.Tiny, TextAnchor.UpperCenter))
            {
                // A label that fits the rect's height at this width is drawn whole, with no
                // ellipsis.
                if (Text.CalcHeight(label, rect.width) <= rect.height)
                {
                    Widgets.Label(rect, label);
                    return false;
                }
                string text = label;
                // Drops one trailing character per pass and stops at the first prefix whose text
                // plus "..." fits. For example, "Wanderer" is tried as "Wandere...", then
                // "Wander...", and so on. The loop halts at one character, so that character and
                // "..." are drawn even if they are still too tall.
                while (text.Length > 1)
                {
                    text = text.Substring(0, text.Length - 1);
                    if (Text.CalcHeight(text + "...", rect.width) <= rect.height) break;
                }
                Widgets.Label(rect, text + "...");
            }
            return false;
        }
    }
}
