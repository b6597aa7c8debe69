using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using RitualPawnNameFix;
using UnityEngine;
using Verse;
using Xunit;

public class ModTests
{
    static readonly StringWriter Out = new StringWriter();
    static readonly string Startup;

    // Starts the mod as the game does, with the console captured.
    static ModTests()
    {
        // Redirecting must come first so the startup log lands in Out; Startup copies it before
        // any Drawn call clears the buffer.
        System.Console.SetOut(Out);
        RuntimeHelpers.RunClassConstructor(typeof(RitualPawnNameFixMod).TypeHandle);
        Startup = Out.ToString();
    }

    static string[] Drawn(System.Action draw)
    {
        Out.GetStringBuilder().Clear();
        draw();
        // Splitting on '\n' and trimming '\r' gives one entry per Label call, whatever the newline
        // style.
        return Out.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
    }

    /// <summary>
    /// Invokes the mod's static method of that name on the given instructions and keeps only the
    /// operands, so a test can compare the constants in order.
    /// </summary>
    static object[] Transpile(string name, params CodeInstruction[] code) =>
        ((IEnumerable<CodeInstruction>)AccessTools.Method(typeof(RitualPawnNameFixMod), name).Invoke(null, new object[] { code }))
        .Select(i => i.operand).ToArray();

    [Fact]
    public void StartupPatchesBothMethodsAndLogsTheBuild()
    {
        Assert.Contains("[RitualPawnNameFix] Build #6 loaded.", Startup);
        var widget = typeof(PawnRoleSelectionWidgetBase<PsychicRitualRoleDef>);
        foreach (var name in new[] { "DrawPawnPortraitInternal", "DrawRoleGroup" })
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(widget, name)).Transpilers);
    }

    [Fact]
    public void RoleGroupDrawsWiderPortraitsThreeToARow()
    {
        var lines = Drawn(() => new PawnRoleSelectionWidgetBase<PsychicRitualRoleDef>()
            .DrawRoleGroup(new Rect(0, 0, 300, 400), new List<string> { "Al", "Bo", "Cy", "Di" }));
        // Worked: 300 / 90 gives 3 columns, so Di wraps to x 0, y 100; each label sits 90 below
        // its slot's top, giving y 190.
        Assert.Equal(new[]
        {
            "(0, 90, 90, 40) Tiny UpperCenter: Al",
            "(90, 90, 90, 40) Tiny UpperCenter: Bo",
            "(180, 90, 90, 40) Tiny UpperCenter: Cy",
            "(0, 190, 90, 40) Tiny UpperCenter: Di",
        }, lines);
    }

    [Fact]
    public void DrawNameCutsLongNamesWithEllipsis()
    {
        const string name = "Bartholomew-Maximilian Featherstonehaugh III";
        // Two Tiny lines of 18 characters fit in 90x40: 33 characters and "...".
        Assert.Equal(new[] { "(0, 0, 90, 40) Tiny UpperCenter: " + name.Substring(0, 33) + "..." },
            Drawn(() => RitualPawnNameFixMod.DrawName(new Rect(0, 0, 90, 40), name)));
        // Even in a 1x10 rect, where no line fits, the expected output keeps one character before
        // "...".
        Assert.Equal(new[] { "(0, 0, 1, 10) Tiny UpperCenter: B..." },
            Drawn(() => RitualPawnNameFixMod.DrawName(new Rect(0, 0, 1, 10), name)));
    }

    [Fact]
    public void TranspilersRewriteOnlyTheirConstants()
    {
        // Only the first 20 becomes 40; both 70s become 90, while the second 20 and the 5 stay.
        Assert.Equal(new object[] { 40f, 90f, 20f, 90f, 5f }, Transpile("Transpiler_Portrait",
            new CodeInstruction(OpCodes.Ldc_R4, 20f), new CodeInstruction(OpCodes.Ldc_R4, 70f),
            new CodeInstruction(OpCodes.Ldc_R4, 20f), new CodeInstruction(OpCodes.Ldc_R4, 70f),
            new CodeInstruction(OpCodes.Ldc_R4, 5f)));
        // Both the float and the sbyte 70 become 90 of the same type; the 20s stay.
        Assert.Equal(new object[] { 90f, (sbyte)90, 20f, (sbyte)20 }, Transpile("Transpiler_Group",
            new CodeInstruction(OpCodes.Ldc_R4, 70f), new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)70),
            new CodeInstruction(OpCodes.Ldc_R4, 20f), new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)20)));
    }
}
