/*
 * Builds Alpha8 textures showing a line of text by copying glyph pixels out of a font atlas laid
 * out as a square grid. A glyph's index in fontSymbols picks its grid cell, and GetSymbolRect
 * measures the inked area of that cell. The rendering path reads glyph rects and pixels back from
 * Main.SymbolRect and Main.SymbolColors, so those caches must be filled before
 * InstantiateTextTexture runs. InstantiateTextTexture sums glyph sizes, picks an offset for the
 * anchor, then pastes the glyphs left to right through TextureHelpers.AddPixelsToTexture.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextToTexture : MonoBehaviour 
{
	/// <summary>
	/// Alpha at or above this counts as glyph ink when measuring bounds; fainter pixels are treated
	/// as empty.
	/// </summary>
	public static byte cmin = 196;
	public static string fontSymbols = @"!""#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\]^_`abcdefghijklmnopqrstuvwxyz{|}~ ";
	/// <summary>
	/// The atlas has fontSideCount by fontSideCount equal cells, and index fn sits in column fn %
	/// fontSideCount and row fn / fontSideCount, counted from the top.
	/// </summary>
	public static int fontSideCount = 10;
	
	/// <summary>
	/// Linear search over one-character strings; returns the space's number when s is empty, longer
	/// than one character or absent from fontSymbols, so such a character is drawn as a space.
	/// </summary>
	public static int GetSymbolNumber(string s)
	{
		int s_number = fontSymbols.IndexOf(' ');
		for(int i=0; i<fontSymbols.Length; i++)
		{
			if(fontSymbols[i].ToString() == s)
			{
				s_number = i;
				break;
			}
		}
		return s_number;
	}
	
	public static Rect GetSymbolRect(int fn)
	{
		Rect sr = new Rect(0,0,0,0);
		
		int tcw = Main.FontTexture.width;
		int tch = Main.FontTexture.height;
		float Part = 1.0f/fontSideCount;
		float rx = Mathf.Floor(Part*tcw);
		float ry = Mathf.Floor(Part*tch);
		// Texture y grows upward while rows are counted from the top, hence the flip: with 10
		// cells a side, fn 23 gives column 3 and row 2, so x = 3*rx and y = (10-1-2)*ry = 7*ry.
		int fnr = fn%fontSideCount;
		float r_column = fnr;
		float r_row = fontSideCount-1-(fn-fnr)/fontSideCount;
		sr = new Rect(r_column*rx, r_row*ry, rx, ry);
		
		//Replacing string with " " gives not always updated rectangle pixels, don't know why. Better to make sizes hardcoded.
		if(fn != GetSymbolNumber(" ")) 
		{
			Color32[] sc = TextureHelpers.GetPartOfTheColors(Main.FontTextureColors, tcw, tch, sr);
			int w = (int)sr.width; int h = (int)sr.height;
			
			// MinX starts at w so any inked column lowers it; the rect keeps the cell's bottom
			// edge and only its top is found, since pixel row 0 is the bottom.
			int MaxX = 0; int MinX = w; int MaxY = 0;
			for(int r = 0; r < h; r++)
			{
				for(int c = 0; c < w; c++)
				{
					int ind = r*w + c;
					Color32 cur = sc[ind];
					if(cur.a >= TextToTexture.cmin)
					{
						if(c > MaxX){MaxX = c;}
						if(c < MinX){MinX = c;}
						if(r > MaxY){MaxY = r;}
					}
				}
			}
			// Pads by 2 pixels: ink in columns 10..40 gives width 40-10+4 = 34 and x shifted by
			// 10-2 = 8; a cell with no ink gets the padding alone.
			int PaddingPixels = 2;
			sr.width = Mathf.Max(MaxX - MinX, 0) + PaddingPixels*2;
			sr.x += MinX - PaddingPixels;
			if(sr.x < 0){sr.x = 0;}
			sr.height = MaxY + PaddingPixels*2; 
			
			// Clamps the rect to the atlas's right and top edges so later pixel reads stay inside
			// the array.
			if(sr.x + sr.width >= tcw)   {sr.width = tcw - sr.x;}
			if(sr.y + sr.height >= tch)  {sr.height = tch - sr.y;}					
		}
		else 
		{
			// The space has no ink to measure, so it gets a fixed fraction of the cell width and a
			// one-pixel height, acting only as horizontal spacing.
			sr.width *= 0.178f;
			sr.height = 1;
		}
		
		return sr;
	}
	
	/// <summary>
	/// Scans each glyph's cached pixels for inked rows and returns the highest inked row minus the
	/// count of distinct inked rows over the whole text; inked rows 3..20 give 20 - 18 = 2.
	/// </summary>
	public static int GetTextYCropHeight(string Text)
	{
		int max_y_extent = 0; List<int> y_extents = new List<int>();
		for(int c=0; c<Text.Length; c++)
		{
			int s_number = TextToTexture.GetSymbolNumber(Text[c].ToString());
			Rect sr = Main.SymbolRect[s_number];
			int w = (int)sr.width; int h = (int)sr.height;
			Color32[] sc = TextToTexture.GetSymbolColors(s_number);
			
			for(int r=0; r < h; r++)
			{
				for(int i=0; i < w; i++)
				{
					int ind = r*w + i; 
					Color32 cur = sc[ind];
					if(cur.a >= TextToTexture.cmin)
					{
						if(!y_extents.Contains(r))
						{
							y_extents.Add(r);
						}
						if(r > max_y_extent)
						{
							max_y_extent = r;
						}
					}
				}
			}
		}
		return max_y_extent - y_extents.Count;
	}
	
	public static Rect GetSymbolRect(string s)
	{
		return GetSymbolRect(GetSymbolNumber(s));
	}
	
	/// <summary>
	/// Reads the glyph's pixels from the cached atlas colours using its cached rect, rows starting
	/// at the rect's bottom.
	/// </summary>
	public static Color32[] GetSymbolColors(int sn)
	{
		Rect r = Main.SymbolRect[sn];
		return TextureHelpers.GetPartOfTheColors(Main.FontTextureColors, Main.FontTexture.width, Main.FontTexture.height, r);
	}

	/// <summary>
	/// Maps each of the nine TextAnchor values to one of the precomputed x and y candidates.
	/// </summary>
	public static Vector2 GetTextOffsetOnTexture(
		TextAnchor ta,  
		float xLeft, float xCenter, float xRight, 
		float yLower, float yMiddle, float yUpper)
	{
		Vector2 TextOffsetOnTexture = Vector2.zero;
		if(ta == TextAnchor.UpperLeft)   
			TextOffsetOnTexture = new Vector2(xLeft, yUpper);
		else if(ta == TextAnchor.UpperCenter)
			TextOffsetOnTexture = new Vector2(xCenter, yUpper);
		else if(ta == TextAnchor.UpperRight)
			TextOffsetOnTexture = new Vector2(xRight, yUpper);
			
		else if(ta == TextAnchor.MiddleLeft)     
			TextOffsetOnTexture = new Vector2(xLeft, yMiddle);
		else if(ta == TextAnchor.MiddleCenter)   
			TextOffsetOnTexture = new Vector2(xCenter, yMiddle);
		else if(ta == TextAnchor.MiddleRight)    
			TextOffsetOnTexture = new Vector2(xRight, yMiddle);
			
		else if(ta == TextAnchor.LowerLeft)     
			TextOffsetOnTexture = new Vector2(xLeft, yLower);
		else if(ta == TextAnchor.LowerCenter)   
			TextOffsetOnTexture = new Vector2(xCenter, yLower);
		else if(ta == TextAnchor.LowerRight)    
			TextOffsetOnTexture = new Vector2(xRight, yLower);
		return TextOffsetOnTexture;
	}

	public static Texture2D InstantiateTextTexture(string Text, int TextureSideSize, TextAnchor ta)
	{
		Texture2D Texture = null; 
		
		// The listed sizes start from a prepared base texture, and any other size gets a new fully
		// transparent Alpha8 square. AddPixelsToTexture always returns a new texture, and an empty
		// text gets a copy, so the shared base is never written.
		if(TextureSideSize == 64)        { Texture = Main.TextureAlpha8Base_64;   }
		else if(TextureSideSize == 128)  { Texture = Main.TextureAlpha8Base_128;  }
		else if(TextureSideSize == 256)  { Texture = Main.TextureAlpha8Base_256;  }
		else if(TextureSideSize == 512)  { Texture = Main.TextureAlpha8Base_512;  }
		else if(TextureSideSize == 768)  { Texture = Main.TextureAlpha8Base_768;  }
		else if(TextureSideSize == 1024) { Texture = Main.TextureAlpha8Base_1024; }
		else 
		{
			Texture = TextureHelpers.InstantiateTextureColorFilled(TextureSideSize, TextureFormat.Alpha8, new Color32(0,0,0,0));
		}
		
		//Calculate summ of heights to allign text
		Rect[] TextRects = new Rect[Text.Length];
		// x accumulates the total width and y keeps the tallest glyph, so alignment treats the
		// text as one box.
		Vector2 TextRectSum = Vector2.zero;
		int s_number;
		for(int c=0; c<Text.Length; c++)
		{
			s_number = TextToTexture.GetSymbolNumber(Text[c].ToString());
			TextRects[c] = Main.SymbolRect[s_number];
			TextRectSum += new Vector2(TextRects[c].width, 0);
			if(TextRectSum.y < TextRects[c].height)
			{TextRectSum.y = TextRects[c].height;}
		}
		
		float x_left = 0;
		// Offsets are measured from the bottom-left: side 256 and total width 100 give x_center =
		// 128 - 50 = 78 and x_right = 156.
		float x_center = TextureSideSize*0.5f - TextRectSum.x/2;
		float x_right = TextureSideSize - TextRectSum.x;
		float y_lower = 0; 
		float y_middle = TextureSideSize*0.5f - TextRectSum.y/2;
		float y_upper = TextureSideSize - TextRectSum.y; 
		Vector2 _TextOffsetOnTexture = GetTextOffsetOnTexture(ta, x_left, x_center, x_right, y_lower, y_middle, y_upper);
		
		//Set a text on texture
		for(int c=0; c<Text.Length; c++)
		{
			
			//Offset on texture
			float st_width = 0;
			// Each glyph starts after the summed widths of the glyphs before it, so glyphs sit
			// edge to edge with no extra spacing.
			for(int i=0; i<c; i++){ st_width += TextRects[i].width;} //Consider widths of previous symbols
			Rect sr = new Rect((int)(_TextOffsetOnTexture.x + st_width), (int)_TextOffsetOnTexture.y, 
							   TextRects[c].width, TextRects[c].height);
			
			Color32[] sc;
			s_number = TextToTexture.GetSymbolNumber(Text[c].ToString());
			sc = Main.SymbolColors[s_number];
			
			//Crop vertical - hardcode
			if(	ta == TextAnchor.LowerRight 
				|| ta == TextAnchor.LowerCenter 
				|| ta == TextAnchor.LowerLeft)
			{
				int VerticalScrapPixels = GetTextYCropHeight(Text) - 2;
				sr.height -= VerticalScrapPixels;
				Rect sr_crop = GetSymbolRect(s_number);
				sr_crop.y += VerticalScrapPixels;
				sc = TextureHelpers.GetPartOfTheColors(
					Main.FontTextureColors, Main.FontTexture.width, Main.FontTexture.height, sr_crop);
			}
			
			// Each paste returns a new texture that replaces the previous one.
			Texture = TextureHelpers.AddPixelsToTexture(Texture, sc, sr, TextureFormat.Alpha8);
		}
		if(Text.Length == 0) { Texture = Object.Instantiate(Texture) as Texture2D; }
		
		Texture.wrapMode = TextureWrapMode.Clamp;
		Texture.filterMode = FilterMode.Trilinear;
		Texture.Compress(false);
		// Lets Unity release the intermediate textures left by each paste, which nothing
		// references any longer.
		Resources.UnloadUnusedAssets();
		return Texture;
	}
}
