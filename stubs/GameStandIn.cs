// Stand-in for the game (RimWorld, Verse) and its engine (UnityEngine): only what the mod uses and
// patches. Labels are written to the console instead of drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public override string ToString() => $"({x}, {y}, {width}, {height})";
    }
    public enum TextAnchor { UpperLeft, UpperCenter }
}

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }
    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine(text);
    }
    public enum GameFont { Tiny, Small }
    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
        // Each character is one glyph wide; the text wraps onto lines of the font's height.
        public static float CalcHeight(string text, float width)
        {
            int perLine = Math.Max(1, (int)(width / (Font == GameFont.Tiny ? 5 : 7)));
            return Math.Max(1, (text.Length + perLine - 1) / perLine) * (Font == GameFont.Tiny ? 16 : 22);
        }
    }
    public class TextBlock : IDisposable
    {
        readonly GameFont font = Text.Font;
        readonly TextAnchor anchor = Text.Anchor;
        public TextBlock(GameFont font, TextAnchor anchor)
        {
            Text.Font = font; Text.Anchor = anchor;
        }
        public void Dispose()
        {
            Text.Font = font; Text.Anchor = anchor;
        }
    }
    public static class Widgets
    {
        public static void Label(Rect rect, string label) => Console.WriteLine($"{rect} {Text.Font} {Text.Anchor}: {label}");
        // Draws the label and tells whether it fit the rect.
        public static bool LabelFit(Rect rect, string label)
        {
            Label(rect, label);
            return Text.CalcHeight(label, rect.width) <= rect.height;
        }
    }
}

namespace RimWorld
{
    public class PsychicRitualRoleDef { }
    public class PawnRoleSelectionWidgetBase<TRole>
    {
        // Lays the pawns out in slots 70 wide, a new row every 100.
        public void DrawRoleGroup(Rect rect, List<string> pawns)
        {
            int columns = (int)rect.width / 70;
            for (int i = 0; i < pawns.Count; i++)
                DrawPawnPortraitInternal(new Rect(rect.x + i % columns * 70f, rect.y + i / columns * 100f, 70f, 70f), pawns[i]);
        }
        // Draws the name under the 70 high portrait.
        private void DrawPawnPortraitInternal(Rect rect, string pawn)
        {
            Widgets.LabelFit(new Rect(rect.x, rect.y + 70f, 70f, 20f), pawn);
        }
    }
}
