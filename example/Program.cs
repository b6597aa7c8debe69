// Example: does the game's part of starting the mod and drawing the ritual role widget
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld;
using RitualPawnNameFix;
using UnityEngine;
using Verse;

// Run every [StaticConstructorOnStartup] class, as the game does at startup
foreach (var type in typeof(RitualPawnNameFixMod).Assembly.GetTypes())
{
    if (type.IsDefined(typeof(StaticConstructorOnStartupAttribute), false))
    {
        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
    }
}
// Draw the role group with the names given on the command line
new PawnRoleSelectionWidgetBase<PsychicRitualRoleDef>().DrawRoleGroup(new Rect(0, 0, 300, 400), new List<string>(args));
