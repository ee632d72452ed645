// Stand-in for the game engine's textures. Texture2D keeps a real pixel array; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) { Resize(width, height); }

		// a new size clears the pixels to opaque white, as a fresh texture
		void Resize(int width, int height)
		{
			m_width = Math.Max(width, 0);
			m_height = Math.Max(height, 0);
			m_pixels = new Color[m_width * m_height];
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = Color.white;
		}

		/// <summary>
		/// GetPixel and SetPixel are private in this stub and serve only PackTextures, while
		/// Unity's Texture2D makes both public.
		/// </summary>
		Color GetPixel(int x, int y)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			x = Mathf.Clamp(x, 0, m_width - 1);
			y = Mathf.Clamp(y, 0, m_height - 1);
			return m_pixels[y * m_width + x];
		}

		void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			m_pixels[y * m_width + x] = color;
		}

		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }

		// Packs the textures in rows (tallest first) into this texture, sized to the next powers of
		// two and scaled down to fit maximumAtlasSize; returns each texture's rect in UV space.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
		{
			int n = textures.Length;
			Rect[] result = new Rect[n];
			if (n == 0) { Resize(1, 1); return result; }
			List<int> order = new List<int>();
			for (int i = 0; i < n; i++) order.Add(i);
			order.Sort((a, b) => textures[b].height.CompareTo(textures[a].height));
			int area = 0, widest = 1;
			foreach (Texture2D t in textures) { area += (t.width + padding) * (t.height + padding); widest = Math.Max(widest, t.width + padding); }
			int rowWidth = Math.Max(widest, (int)Math.Ceiling(Math.Sqrt(area)));
			int[] px = new int[n], py = new int[n];
			int x = 0, y = 0, rowHeight = 0, usedWidth = 1;
			foreach (int i in order)
			{
				Texture2D t = textures[i];
				if (x > 0 && x + t.width > rowWidth) { x = 0; y += rowHeight + padding; rowHeight = 0; }
				px[i] = x;
				py[i] = y;
				x += t.width + padding;
				usedWidth = Math.Max(usedWidth, x - padding);
				rowHeight = Math.Max(rowHeight, t.height);
			}
			int usedHeight = Math.Max(1, y + rowHeight);
			float scale = Math.Min(1f, Math.Min((float)maximumAtlasSize / usedWidth, (float)maximumAtlasSize / usedHeight));
			int w = NextPowerOfTwo((int)Math.Ceiling(usedWidth * scale));
			int h = NextPowerOfTwo((int)Math.Ceiling(usedHeight * scale));
			Resize(Math.Min(w, maximumAtlasSize), Math.Min(h, maximumAtlasSize));
			for (int i = 0; i < n; i++)
			{
				Texture2D t = textures[i];
				int dx = (int)(px[i] * scale), dy = (int)(py[i] * scale);
				int dw = Math.Max(1, (int)(t.width * scale)), dh = Math.Max(1, (int)(t.height * scale));
				for (int j = 0; j < dh; j++)
				{
					for (int k = 0; k < dw; k++)
					{
						SetPixel(dx + k, dy + j, t.GetPixel((int)(k / scale), (int)(j / scale)));
					}
				}
				result[i] = new Rect((float)dx / m_width, (float)dy / m_height, (float)dw / m_width, (float)dh / m_height);
			}
			return result;
		}

		static int NextPowerOfTwo(int v)
		{
			int p = 1;
			while (p < v) p <<= 1;
			return p;
		}
	}
}
