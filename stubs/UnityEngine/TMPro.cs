// Stand-in for TextMesh Pro (TMPro): text components with stored settings and a plain measuring rule.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260,
		Left = 513, Center = 514, Right = 516,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
	}

	public enum TextOverflowModes
	{
		Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked,
	}

	[System.Flags]
	public enum FontStyles
	{
		Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64,
	}

	public enum FontWeight
	{
		Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900,
	}

	public partial class TMP_FontAsset : ScriptableObject
	{
	}

	/// <summary>
	/// Measuring rule: a CJK character is one font size wide, any other half of it; with word wrapping on and a width set
	/// on the rect (sizeDelta.x), a line breaks before the character that would pass it; a line is 1.2 font sizes high.
	/// </summary>
	public abstract partial class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public float fontSize { get; set; } = 36f;
		public FontStyles fontStyle { get; set; }
		public FontWeight fontWeight { get; set; } = FontWeight.Regular;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping { get; set; } = true;
		public TextOverflowModes overflowMode { get; set; }
		public TMP_FontAsset font { get; set; }
		public bool richText { get; set; } = true;
		public float lineSpacing { get; set; }
		public float characterSpacing { get; set; }

		public float preferredWidth => LineWidths().Max();

		public float preferredHeight => LineWidths().Count * fontSize * (1.2f + lineSpacing / 100f);

		private List<float> LineWidths()
		{
			float wrap = enableWordWrapping ? rectTransform.sizeDelta.x : 0f;
			var widths = new List<float>();
			foreach (string line in (text ?? "").Split('\n'))
			{
				float w = 0f;
				foreach (char ch in line)
				{
					float advance = fontSize * ((ch >= '\u2E80' ? 1f : 0.5f) + characterSpacing / 100f);
					if (wrap > 0f && w > 0f && w + advance > wrap)
					{
						widths.Add(w);
						w = 0f;
					}
					w += advance;
				}
				widths.Add(w);
			}
			return widths;
		}
	}

	public partial class TextMeshProUGUI : TMP_Text
	{
	}
}
