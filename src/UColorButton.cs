/*
 * Swatch button for a color grid built from stacked layers: the under-swatch as layer 0, an icon
 * layer, an over-swatch, and optionally a toggle layer on top.
 */
using UnityEngine;

/// <summary>
/// Special button for the colorGrid.
/// </summary>
public class UColorButton : UAbstractButton
{
	private ULayeredImageWidget.TextureLayer toggledLayer;
	private ULayeredImageWidget.TextureLayer iconLayer;
	private ULayeredImageWidget.TextureLayer baseLayer;

	public UColorButton (UWidget parent) : base (parent)
	{
		LoadTextures ();
	}

	void LoadTextures ()
	{
		Background = "UI/tg.swatch.under";
			
		iconLayer = AddLayer ();
		iconLayer.Enabled = false;

		AddLayer ("UI/tg.swatch.over");
		toggledLayer = null;

		baseLayer = Layers [0];
	}

	public void AddToggledLayer ()
	{
		toggledLayer = AddLayer ("UI/tg.swatch.toggle");
		toggledLayer.Enabled = false;
	}

	protected override void Draw ()
	{
		// Layer visibility is synced from Toggled and Icon on every draw, so neither needs
		// updating elsewhere.
		if (toggledLayer != null)
			toggledLayer.Enabled = Toggled;
		iconLayer.Image = Icon;
		iconLayer.Enabled = iconLayer.Image != null;
		base.Draw ();
	}
}
