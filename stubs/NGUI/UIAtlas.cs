// Replaces the UI kit (NGUI): atlases with their sprite data, and fonts. A font here has no glyph
// images: every character is half the font's size wide and a line is the size high, which is the
// model by which labels wrap and measure their text.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
	public int borderLeft = 0;
	public int borderRight = 0;
	public int borderTop = 0;
	public int borderBottom = 0;
	public int paddingLeft = 0;
	public int paddingRight = 0;
	public int paddingTop = 0;
	public int paddingBottom = 0;
}

public class UIAtlas : MonoBehaviour
{
	public Material material;
	public List<UISpriteData> mSprites = new List<UISpriteData>();
	public UIAtlas mReplacement;

	/// Another atlas that stands in for this one: everything is then read from it.
	public UIAtlas replacement
	{
		get { return mReplacement; }
		set
		{
			if (value == this) value = null;
			mReplacement = value;
		}
	}

	public Material spriteMaterial
	{
		get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
		set
		{
			if (mReplacement != null) mReplacement.spriteMaterial = value;
			else material = value;
		}
	}

	public List<UISpriteData> spriteList
	{
		get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
		set
		{
			if (mReplacement != null) mReplacement.spriteList = value;
			else mSprites = value ?? new List<UISpriteData>();
		}
	}

	public UISpriteData GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < mSprites.Count; ++i)
			if (mSprites[i] != null && mSprites[i].name == name) return mSprites[i];
		return null;
	}

	/// The names of the sprites that start with the prefix, in name order.
	internal List<string> GetSpriteNames(string prefix)
	{
		List<string> names = new List<string>();
		foreach (UISpriteData sp in spriteList)
			if (sp != null && (string.IsNullOrEmpty(prefix) || sp.name.StartsWith(prefix))) names.Add(sp.name);
		names.Sort(string.CompareOrdinal);
		return names;
	}
}

public class UIFont : MonoBehaviour
{
	public int mSize = 16;

	/// The font's size in pixels: the height of a line.
	public int defaultSize
	{
		get { return mSize; }
		set { mSize = value > 0 ? value : 1; }
	}

	/// The width of one character in a font of the given line height.
	internal static float CharWidth(int size) { return size * 0.5f; }

	/// Length of a colour code ([rrggbb], [rrggbbaa] or [-]) at i, else 0; codes take no room.
	internal static int SymbolLength(string text, int i)
	{
		if (text[i] != '[') return 0;
		if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') return 3;
		foreach (int n in new int[] { 6, 8 })
		{
			if (i + n + 1 >= text.Length || text[i + n + 1] != ']') continue;
			bool hex = true;
			for (int k = i + 1; k <= i + n; ++k) if (!System.Uri.IsHexDigit(text[k])) { hex = false; break; }
			if (hex) return n + 2;
		}
		return 0;
	}

	/// The text without its colour codes.
	internal static string StripSymbols(string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int skip = SymbolLength(text, i);
			if (skip > 0) { i += skip; continue; }
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	internal static float LineWidth(string line, int size)
	{
		int count = 0;
		for (int i = 0; i < line.Length; )
		{
			int skip = SymbolLength(line, i);
			if (skip > 0) { i += skip; continue; }
			++count;
			++i;
		}
		return count * CharWidth(size);
	}

	/// Size of the text: the widest line by the number of lines.
	internal static Vector2 Measure(string text, int size)
	{
		if (string.IsNullOrEmpty(text)) return new Vector2(0f, 0f);
		string[] lines = text.Split('\n');
		float w = 0f;
		foreach (string line in lines) w = Mathf.Max(w, LineWidth(line, size));
		return new Vector2(w, lines.Length * size);
	}

	/// Wraps the text by words at maxWidth, keeping at most maxLines lines (0: any number).
	/// Returns whether all of the text fit.
	internal static bool Wrap(string text, int size, int maxWidth, int maxLines, out string result)
	{
		List<string> lines = new List<string>();
		float cw = CharWidth(size);
		foreach (string paragraph in (text ?? "").Split('\n'))
		{
			StringBuilder line = new StringBuilder();
			float lineW = 0f;
			foreach (string word in paragraph.Split(' '))
			{
				float wordW = LineWidth(word, size);
				float spaceW = line.Length > 0 ? cw : 0f;
				if (line.Length > 0 && lineW + spaceW + wordW > maxWidth)
				{
					lines.Add(line.ToString());
					line.Length = 0;
					lineW = 0f;
					spaceW = 0f;
				}
				if (spaceW > 0f) { line.Append(' '); lineW += spaceW; }
				// A word wider than a line is broken where the line ends.
				for (int i = 0; i < word.Length; )
				{
					int skip = SymbolLength(word, i);
					if (skip > 0) { line.Append(word, i, skip); i += skip; continue; }
					if (lineW + cw > maxWidth && lineW > 0f)
					{
						lines.Add(line.ToString());
						line.Length = 0;
						lineW = 0f;
					}
					line.Append(word[i]);
					lineW += cw;
					++i;
				}
			}
			lines.Add(line.ToString());
		}
		bool fits = maxLines <= 0 || lines.Count <= maxLines;
		if (!fits) lines.RemoveRange(maxLines, lines.Count - maxLines);
		result = string.Join("\n", lines);
		return fits;
	}
}
