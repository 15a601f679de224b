// Stand-in for small engine utilities: ColorUtility (HTML colour strings), StackTraceUtility, TextEditor with the clipboard (GUIUtility.systemCopyBuffer).
using System;

namespace UnityEngine
{
    public static class ColorUtility
    {
        static string Hex(float f) => ((int)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
        public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
        public static string ToHtmlStringRGBA(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a);
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }

    public static class GUIUtility
    {
        /// The stand-in clipboard.
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// Holds text and a selection; Copy puts the selected text on the clipboard.
    public class TextEditor
    {
        int selectStart, selectEnd;
        public string text { get; set; } = "";
        public void SelectAll() { selectStart = 0; selectEnd = text?.Length ?? 0; }
        public void Copy()
        {
            if (string.IsNullOrEmpty(text) || selectEnd <= selectStart) return;
            int a = Math.Clamp(selectStart, 0, text.Length), b = Math.Clamp(selectEnd, 0, text.Length);
            GUIUtility.systemCopyBuffer = text.Substring(a, b - a);
        }
    }
}
