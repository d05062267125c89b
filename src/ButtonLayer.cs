/*
 * A panel that stacks buttons in a vertical column and can open nested ButtonLayer panels beside
 * it. AddButton places each button below the previous one using a running offset. AddButtonLayer
 * adds a button whose click shows the sub-layer, which it finds by a shared name. Only one
 * sub-layer is current at a time: showing another slides the old one down off screen and brings
 * the new one in, its buttons animating out from the clicked button.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonLayer : UActivatedPanel
{
	/// <summary>
	/// Running y for the next button; it grows with each button and is reset only by
	/// AnimateActivation.
	/// </summary>
	private float currentButtonOffset = 0;
	
	public ButtonLayer(UWidget parent, LayoutMargins margins) : base (parent)
	{
		layoutMargins = margins;
		mChildButtons = new List<UAbstractButton>();
	}
	
	public LayoutMargins layoutMargins
	{
		get;
		set;
	}
	
	private List<UAbstractButton> mChildButtons;
	
	public void AddButton(UAbstractButton b)
	{
		mChildButtons.Add(b);
		this.LayoutButton(b);
	}
	
	/// <summary>
	/// Example: a ButtonHeight of 40 and a VerticalSpacing of 5 put successive buttons at y 0, 45
	/// and 90.
	/// </summary>
	void LayoutButton(UAbstractButton b)
	{
		b.rect = new Rect(this.layoutMargins.HorizontalMargin,
			this.currentButtonOffset,
			this.layoutMargins.ButtonWidth,
			this.layoutMargins.ButtonHeight
		);
		this.currentButtonOffset += this.layoutMargins.ButtonHeight;
		this.currentButtonOffset += this.layoutMargins.VerticalSpacing;
	}
	
	private List<ButtonLayer> subLayers = new List<ButtonLayer>();
	
	public void AddButtonLayer(UButton control, ButtonLayer subLayer, string layerName)
	{
		this.AddButton(control);
		// The button and the sub-layer get the same name because SubLayerButtonClicked finds the
		// layer by comparing names; with duplicate names the first layer added wins.
		control.name = subLayer.name = layerName;
		if (this.subLayers == null)
			this.subLayers = new List<ButtonLayer>();
		control.OnClick += new UAbstractButton.ClickedDelegate(SubLayerButtonClicked);
		subLayers.Add(subLayer);
	}
	
	public void HideSubLayers()
	{
		foreach(ButtonLayer layer in this.subLayers)
		{
			layer.Visible = false;
		}
	}
	
	private ButtonLayer currentSubLayer;
	
	void DisplaySubLayer(ButtonLayer sub, UButton src)
	{
		// Clicking the current sub-layer again skips both animations but still makes it visible
		// below.
		if (this.currentSubLayer != sub)
		{
			if (this.currentSubLayer != null)
			{
				PropertyInterpolator t = new PropertyInterpolator(0.4f);
				t.SetTarget(this.currentSubLayer, "rect");
				// The outgoing layer starts in the slot to the right of the button column and
				// slides straight down by the screen height over 0.4 seconds. Its rect is set to
				// the start value so the first frame matches.
				t.startValue = this.rect.Copy().Translate(
					this.layoutMargins.ButtonWidth + this.layoutMargins.HorizontalSpacing - this.rect.x,
					-this.rect.y
				);
				
				t.endValue = ((Rect)t.startValue).Copy().Translate(0, ScreenHelper.Height());
				t.Start();
				this.currentSubLayer.rect = (Rect)t.startValue;
			}
			
			this.currentSubLayer = sub;
			
			if (this.currentSubLayer != null)
			{
				this.currentSubLayer.rect = this.rect.Copy().Translate(
					this.layoutMargins.ButtonWidth + this.layoutMargins.HorizontalSpacing - this.rect.x,
					-this.rect.y
				);
				this.currentSubLayer.AnimateActivation(src.rect.y);
			}
		}
		if (this.currentSubLayer != null)
		{
			this.currentSubLayer.Visible = true;
		}
	}
	
	void SubLayerButtonClicked()
	{
		UButton b = UWidget.sender() as UButton;
		if (b != null)
		{
			string sublayerName = b.name;
			foreach(ButtonLayer layer in this.subLayers)
			{
				if (sublayerName == layer.name)
				{
					this.DisplaySubLayer(layer, b);
					return;
				}
			}
		}
	}
	
	public void HideCurrentSubLayer()
	{
		// Passing null only animates the current sub-layer away; src is not read when sub is null.
		this.DisplaySubLayer(null, null);
	}

	public void HideSubLayer()
	{
		// A nested layer closes through its parent so the slide-out animation runs; a top-level
		// layer just hides.
		if (this.Parent != null)
		{
			ButtonLayer layer = this.Parent as ButtonLayer;
			if (layer != null)
			{
				layer.HideCurrentSubLayer();
				return;
			}
		}
		this.Visible = false;
	}
	
	void AnimateActivation(float srcY)
	{
		
		// The start rect sits one button width plus spacing to the left of this layer, at the
		// clicked button's y, so the buttons fan out from it.
		Rect srcRect = new Rect(-(this.layoutMargins.ButtonWidth + this.layoutMargins.HorizontalSpacing),
				srcY,
				this.layoutMargins.ButtonWidth,
				this.layoutMargins.ButtonHeight
		);
		
		this.currentButtonOffset = 0;
		foreach (UAbstractButton b in this.mChildButtons)
		{
			// Buttons moved to another parent, for example by ButtonCornerAnim, are skipped and
			// get no slot in the column.
			if (b != null && b.Parent == this)
			{
				LayoutButton(b);
				
				PropertyInterpolator i = new PropertyInterpolator(0.4f);
				i.SetTarget(b, "rect");
				// endValue is read after LayoutButton sets the slot, then the rect is reset to
				// srcRect as the start.
				i.endValue = b.rect;
				i.startValue = srcRect;
				i.Start();
				b.rect = srcRect;
			}
		}
	}
}
