/*
 * Pixel operations on Color32 arrays in Unity's row-major order, with row 0 at the bottom.
 * Texture2D wrappers read the pixels, transform them and write the result into a newly created
 * texture. Rect positions are used directly as pixel offsets, and none of the helpers clip, so a
 * rect must lie inside its source. Pasting and blurring take a texture's width as its height, so
 * they expect square textures.
 */
using UnityEngine;
using System.IO;

public class TextureHelpers : MonoBehaviour {

	//Scaling
	public static Color32[] ScaleColors( Color32[] c, int width, int height, int newWidth, int newHeight )
	{	
		// Nearest-neighbour scaling: each destination pixel takes the source pixel at
		// floor(x*ratio), floor(y*ratio). Going from 4 to 2 wide gives ratio 2, so destination
		// columns 0 and 1 read source columns 0 and 2.
		Color32[] nc = new Color32[newWidth*newHeight];
		
		float irx,iry;
		irx = (float)width/newWidth;
		iry = (float)height/newHeight;
		
		for(int yin=0;yin<newHeight;yin++)
		{
			// The source row offset is computed once per destination row.
			int widprod =  Mathf.FloorToInt(iry*yin)*width;
			int yinprod =  yin*newWidth;
			for(int xin=0;xin<newWidth;xin++)
			{
				nc[yinprod + xin] = c[Mathf.FloorToInt(xin*irx) + widprod];
			}
		}
		return nc;
	}
	
	public static Texture2D ScaleTexture ( Texture2D t, int newWidth, int newHeight)
	{
		// The result uses Texture2D's default format, whatever the source's format.
		Texture2D nt = new Texture2D(newWidth,newHeight);
		nt.SetPixels32(
			ScaleColors(t.GetPixels32(), t.width, t.height, newWidth,newHeight)
			);
		nt.Apply();
		return nt;
	}
	
	public static void SaveTextureToFile(Texture2D texture, string fileName) 
	{
		var bytes = texture.EncodeToPNG();
		// Writes under Application.dataPath, replacing any existing file of that name.
		var file = File.Open(Application.dataPath + "/" + fileName, FileMode.Create);
		var binary = new BinaryWriter(file);
		binary.Write(bytes);
		file.Close();
	}
	
	//Part
	public static Color32[] GetPartOfTheColors(Color32[] c, int w, int h, Rect TexturePart)
	{
		int pw = (int)TexturePart.width, ph = (int)TexturePart.height;
		
		int pixNum = pw*ph;
		Color32[] p = new Color32[pixNum];
		for(int pr=0; pr<ph; pr++)
		{
			for(int pc=0; pc<pw; pc++)
			{
				int pnum = pr*pw+pc;
				// Source index is (row + y)*w + (col + x): with w = 100 and a rect at (10, 20),
				// part pixel (0, 0) reads index 2010.
				int cnum = (int)((pr+TexturePart.y)*w + (pc+TexturePart.x));
				
				p[pnum] = c[cnum];
			}
		}
		
		return p;
	}
		
	public static Color32[] GetPartOfTheTextureColors (Texture2D sTexture, Rect TexturePart)
	{
		return GetPartOfTheColors(sTexture.GetPixels32(0), sTexture.width, sTexture.height, TexturePart);
	}
	
	public static Texture2D GetPartOfTheTexture (Texture2D sTexture, Rect TexturePart, TextureFormat tf) 
	{
		int pw = (int)TexturePart.width, ph = (int)TexturePart.height;
		
		Texture2D p = new Texture2D(pw, ph, tf, false);
		// A rect with zero width or height yields the new empty texture without any copy.
		if(pw > 0 && ph > 0)
		{
			p.SetPixels32(GetPartOfTheTextureColors(sTexture, TexturePart));
			p.Apply();
		}
		
		return p;
	}
	
	//AddPixelsToTexture
	public static Color32[] AddPixelsToColors(Color32[] c, Color32[] newPixels, int stWidth, Rect TexturePart, TextureFormat tf)
	{
		//Rewrite pixels
		int pw = (int)TexturePart.width, ph = (int)TexturePart.height;
		// Writes newPixels into c in place and returns that same array; newPixels is read as rows
		// of the rect's width, and once it runs out nothing more is written.
		int stx = (int)TexturePart.x, sty = (int)TexturePart.y;
		for(int pr = 0; pr<ph; pr++)
		{
			for(int pc = 0; pc < pw; pc++)
			{
				//stWidth -- width of a source Texture
				int ind = (pr+sty)*stWidth + (pc+stx);
				int pind = pr*pw + pc;
				if(pind < newPixels.Length)
				{
					c[ind] = newPixels[pind];
				}
				else 
				{
					break;
				}
			}
		}
		return c;
	}
	
	public static Texture2D AddPixelsToTexture(Texture2D sTexture, Color32[] newPixels, Rect TexturePart, TextureFormat tf)
	{
		int w = sTexture.width; 
		// The output is a square whose side is the source width, so the source must be square for
		// the pixel counts to match.
		Texture2D nTexture = new Texture2D(w, w, tf, false);
		
		Color32[] c = AddPixelsToColors(sTexture.GetPixels32(0), newPixels, w, TexturePart, tf);
		
		nTexture.SetPixels32(c);
		nTexture.Apply(false, false);
		return nTexture;
	}
	
	//Effects
	public static Texture2D Blur(Texture2D image, int blurSize, bool BlurOnlyAlpha) {
		int w = image.width;
		Texture2D blurred = new Texture2D(w, w, image.format, false);
		Color32[] c = image.GetPixels32(0);
		blurred.SetPixels32(BlurColors(c,w,blurSize,BlurOnlyAlpha));
		blurred.Apply();
		blurred.Compress(false);
		
		return blurred;
	}
	
	public static Color32[] BlurColors(Color32[] c, int w, int blurSize, bool BlurOnlyAlpha)
	{
		// Each pixel's final value is the average of the blurSize square that starts at it and
		// extends right and up, clipped at the edge. Later squares overwrite what earlier ones
		// wrote, and the last one written over a pixel is the square anchored at that pixel.
		Color32[] cb = new Color32[c.Length];
		for (int x = 0; x < w; x++) {
			for (int y = 0; y < w; y++) {
				//   Average the color values
				Vector4 colors = new Vector4(0.0f,0.0f,0.0f,0.0f);
				int hits = 0;
				for (int ix = x; ix < x + blurSize && ix < w; ix++) {
					for (int iy = y; iy < y + blurSize && iy < w; iy++) {
						Color32 cur = c[iy * w + ix];
						if(!BlurOnlyAlpha)
						{
							colors.x += cur.r;
							colors.y += cur.g;
							colors.z += cur.b;
						}
						else 
						{
							colors.w += cur.a;
						}
						hits++;
					}
				}
				float hitsf = hits;
				if(!BlurOnlyAlpha)
				{
					colors.x /= hitsf; colors.y /= hitsf; colors.z /= hitsf;
				}
				else 
				{
					colors.w /= hitsf;
				}
				
				//   Set the pixels
				for (int ix = x; ix < x + blurSize && ix < w; ix++) {
					for (int iy = y; iy < y + blurSize && iy < w; iy++) {
						// Only the averaged channels are kept: colour mode forces alpha to 255,
						// alpha mode zeroes RGB, and the byte casts truncate.
						cb[iy * w + ix] = 
							(!BlurOnlyAlpha) ? 
							new Color32((byte)colors.x, (byte)colors.y, (byte)colors.z, 255)
							: new Color32(0,0,0,(byte)colors.w);
					}
				}
			}
		}
		return cb;
	}
	
	//Instantiation
	public static Texture2D InstantiateTextureColorFilled (int textureWidth, TextureFormat tf, Color32 c)
	{
		// Makes a square texture with no mipmaps, and the last argument marks it as linear colour
		// space.
		Texture2D nt = new Texture2D(textureWidth, textureWidth, tf, false, true);
		int totalPixelNum = textureWidth*textureWidth;
		Color32[] pointColors = new Color32[totalPixelNum];
		for(int i=0;i<pointColors.Length;i++)
		{
			pointColors[i] = c;
		}
		nt.SetPixels32(pointColors);
		nt.Apply();
		return nt;
	}
}
