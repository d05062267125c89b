/*
 * Loads font assets that exist only at fixed pixel sizes. Each FontRef holds a family name and its
 * supported sizes. A request is scaled by the layouter's scalingRatio, matched to a supported
 * size, and loaded from Resources as Fonts/name_size. AssignDefaultFonts must run before any other
 * load, because it stores the LayoutMargins that every load reads; it then fills a GUISkin's
 * styles. GetFontForSize parses the name_size form back out of a loaded font to reload it at
 * another size.
 */
using UnityEngine;
using System.Collections.Generic;

public class FontManager
{
	class FontRef
	{
		private List<int> availableSizes = new List<int>();
		public string FontName;
		
		public FontRef(string name)
		{
			FontName = name;
		}
		
		public void AddSupportedSize(int size)
		{
			availableSizes.Add(size);
		}
		
		/// <summary>
		/// Linear scan for the smallest absolute difference; on ties the size added earlier wins. A
		/// difference of 100 or more never matches, so 200 against nevis, whose largest size is 64,
		/// returns 0.
		/// </summary>
		public int GetClosestSupportedSize(int size)
		{
			int minDelta = 100;
			int closestSize = 0;
			foreach (int availableSize in availableSizes)
			{
				if (Mathf.Abs(size-availableSize) < minDelta)
				{
					minDelta = Mathf.Abs(size-availableSize);
					closestSize = availableSize;
				}
			}
			return closestSize;
		}
		
		//finds closest size that is not larger than input size; if none exists, returns 0
		public int GetClosestSupportedSizeSmaller(int size)
		{
			// Same scan restricted to sizes at or below the request; for example, 10 against lgb
			// returns 0 because 18 is its smallest size.
			int minDelta = 100;
			int closestSize = 0;
			foreach (int availableSize in availableSizes)
			{
				if (availableSize <= size)
				{
					if (Mathf.Abs(size-availableSize) < minDelta)
					{
						minDelta = Mathf.Abs(size-availableSize);
						closestSize = availableSize;
					}
				}
			}
			return closestSize;
		}
		
		public string GetFontFileName(int fontSize)
		{
		    // Produces the name_size form that GetFontForSize splits on '_'.
		    return string.Format("{0}_{1}", FontName, fontSize);
		}
		
	}


	public static int HelpFontIndex = 3; //font used when in help mode

	FontRef nevis;
	FontRef lgb;
	FontRef shadowsIntoLight;
	
	/// <summary>
	/// Keyed by FontName, so the public lookup needs the exact family name, spaces included.
	/// </summary>
	Dictionary<string, FontRef> mFonts;
	
	public FontManager()
	{
		mFonts = new Dictionary<string, FontRef>();
		
		nevis = new FontRef("nevis");
		mFonts.Add(nevis.FontName, nevis);
		nevis.AddSupportedSize(6);
		nevis.AddSupportedSize(10);
		nevis.AddSupportedSize(12);
		nevis.AddSupportedSize(16);
		nevis.AddSupportedSize(20);
		nevis.AddSupportedSize(24);
		nevis.AddSupportedSize(32);
		nevis.AddSupportedSize(40);
		nevis.AddSupportedSize(64);
		
		lgb = new FontRef("Lucida Grande Bold");
		mFonts.Add(lgb.FontName, lgb);
		lgb.AddSupportedSize(18);
		lgb.AddSupportedSize(36);
		lgb.AddSupportedSize(72);
		
		shadowsIntoLight = new FontRef("ShadowsIntoLight");
		mFonts.Add(shadowsIntoLight.FontName, shadowsIntoLight);
		shadowsIntoLight.AddSupportedSize(8);
		shadowsIntoLight.AddSupportedSize(16);
		shadowsIntoLight.AddSupportedSize(24);
		shadowsIntoLight.AddSupportedSize(32);
		shadowsIntoLight.AddSupportedSize(48);
		shadowsIntoLight.AddSupportedSize(64);
		shadowsIntoLight.AddSupportedSize(96);
		shadowsIntoLight.AddSupportedSize(1024);
	}
	
	public Font LoadClosestFont(string fontName, int wantedSize, bool smallerOnly)
	{
		if (mFonts.ContainsKey(fontName))
		{
			return LoadClosestFont(mFonts[fontName],wantedSize, smallerOnly);
		}
		return null;
	}
	
	private Font LoadClosestFont(FontRef f, int wantedSize, bool smallerOnly)
	{
		// Example: wantedSize 20 at scalingRatio 1.5 gives 30 after the int cast truncates; nevis
		// then resolves to 32, which is 2 away, against 24, which is 6 away.
		int screenCorrectedSize = (int)(wantedSize*layouter.scalingRatio);
		int closestSize = 0;
		if (smallerOnly)
		{
			closestSize = f.GetClosestSupportedSizeSmaller(screenCorrectedSize);
		}
		else
		{
			closestSize = f.GetClosestSupportedSize(screenCorrectedSize);
		}
				
		// 0 is the no-match result from both searches; a warning is logged and null is returned.
		if (closestSize == 0)
		{
			Debug.LogWarning("Unable to find matching font:"+f.GetFontFileName(screenCorrectedSize));
			return null;
		}
		
		Font matchingFont = Resources.Load("Fonts/"+f.GetFontFileName(closestSize)) as Font;
		return matchingFont;
	}
	
	
	LayoutMargins layouter;
	/// <summary>
	/// Sets layouter before loading anything. guiSkin.customStyles needs at least three entries and
	/// an entry at HelpFontIndex.
	/// </summary>
	public void AssignDefaultFonts(GUISkin guiSkin, LayoutMargins l)
	{
		layouter = l;
		Font smallFont = LoadClosestFont(nevis, 20, false); 
		Font largeFont = LoadClosestFont(lgb, 36, false);
		// smallerOnly keeps button text at or below the scaled 12; at ratio 1 this gives nevis_12,
		// and a scaled size below 6 gives null.
		Font buttonFont = LoadClosestFont(nevis,12, true);
		Font tutorialFont = LoadClosestFont(nevis, 32, false);

		
		//default text
		guiSkin.font = smallFont;
		
		//headers
		guiSkin.box.font = largeFont;
		
		//miscellanious text
		guiSkin.label.font = smallFont;
		
		//buttons
		guiSkin.button.font = buttonFont;
		
		//default tutorial text
		guiSkin.customStyles[0].font = smallFont;
		guiSkin.customStyles[1].font = smallFont;
		//patient vital description
		guiSkin.customStyles[2].font = tutorialFont;


		//help text
		guiSkin.customStyles[HelpFontIndex].font = LoadClosestFont(shadowsIntoLight, 16, false);
	}
	
	public Font GetFontForSize(Font oldFont, int size)
	{
		string fontName = oldFont.name;
		// Names not split into exactly two parts return oldFont unchanged; a non-numeric suffix
		// makes int.Parse throw.
		string[] splitString = fontName.Split('_');
		if (splitString.Length == 2)
		{
			string rawName = splitString[0];
			int currentsize = int.Parse(splitString[1]);
			
			if (currentsize != size)
			{
				return LoadClosestFont(rawName, size, false);
			}
		}
		return oldFont;
	}
}
