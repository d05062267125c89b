/*
 * Holds layout settings as serialized component fields and copies them into a new LayoutMargins on
 * each GetDefaultLayoutMargins call.
 */
using UnityEngine;
using System.Collections.Generic;

public class LayoutValues : MonoBehaviour {
	public Texture2D dividerImage;
	public int HorizontalMargin = 16;
	public int VerticalMargin = 16;
	public int VerticalSpacing = 12;
	public int HorizontalSpacing = 12;
	
	public int ButtonWidth = 112; //default is 112
	public int ButtonHeight = 112;

	public List<string> TemplateColorsNames = new List<string>();
	public List<Color> TemplateColors = new List<Color>();
	
	public LayoutMargins GetDefaultLayoutMargins()
	{
		LayoutMargins l = new LayoutMargins();
		l.HorizontalMargin = HorizontalMargin;
		l.VerticalMargin = VerticalMargin;
		
		l.HorizontalSpacing = HorizontalSpacing;
		l.VerticalSpacing = VerticalSpacing;
		
		l.ButtonWidth = ButtonWidth;
		l.ButtonHeight = ButtonHeight;
		
		l.dividerImage = dividerImage;
		
		// The two lists pair names with colors by index; if their counts differ, TemplateColors on
		// the result is left unassigned. A repeated name makes Dictionary.Add throw.
		if (TemplateColors.Count == TemplateColorsNames.Count)
		{
			l.TemplateColors = new Dictionary<string, Color>();
			for(int i=0; i<TemplateColorsNames.Count; ++i)
			{
				l.TemplateColors.Add(TemplateColorsNames[i], TemplateColors[i]);
			}
		}
		
		return l;
		
	}
}
