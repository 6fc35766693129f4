// Stand-in for TextMesh Pro (TMPro): text components and font assets that keep what they are given and draw nothing.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BaselineLeft = 2049, Baseline = 2050, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CenterGeoAligned = 546
    }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset
    {
    }
    /// <summary>
    /// The default font here is an empty asset that holds only a name; the game's TMP settings hand
    /// out a real font asset with glyphs.
    /// </summary>
    public class TMP_Settings : ScriptableObject { public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "LiberationSans SDF" }; }

    public abstract class TMP_Text : MaskableGraphic
    {
        string t = "";
        public virtual string text { get => t; set => t = value ?? ""; }
        public TMP_FontAsset font { get; set; } = TMP_Settings.defaultFontAsset;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
    }
    public class TextMeshProUGUI : TMP_Text { }
}
