/*
 * Moves a button out of its current parent into another widget and animates it over one second to
 * a corner or a given rect, remembering where it came from so Replace can put it back. The two
 * corner methods only compute a rect inside the parent's width and height, inset by the layout
 * margins, and pass it to SendButtonToPosition, which does the reparenting and the animation.
 */
using UnityEngine;

class ButtonCornerAnim
{
	public UAbstractButton button;
	private Rect originalRect;
	public Rect targetRect;
	private LayoutMargins layout;
	private PropertyInterpolator animation;
	private UWidget originalLayer;
	
	public ButtonCornerAnim(UAbstractButton b, LayoutMargins l)
	{
		this.button = b;
		this.layout = l;
	}
	
	public void SendButtonToUpperRight(UWidget parentWidget)
	{
		this.originalLayer = this.button.Parent as ButtonLayer;
	
		Rect targetRect = button.rect.Copy();
		
		// Example: a parent 800 wide, a button 120 wide and a horizontal margin of 10 give x =
		// 670.
		targetRect.x = parentWidget.rect.width - targetRect.width - layout.HorizontalMargin;
		targetRect.y = layout.VerticalMargin;
				
		SendButtonToPosition(parentWidget, targetRect);
	}
	
	public void SendButtonToLowerRight(UWidget parentWidget)
	{
		this.originalLayer = this.button.Parent;
	
		Rect targetRect = button.rect.Copy();
		
		targetRect.x = parentWidget.rect.width - targetRect.width - layout.HorizontalMargin;
		targetRect.y = parentWidget.rect.height - targetRect.height - layout.VerticalMargin;
				
		SendButtonToPosition(parentWidget, targetRect);
	}
	
	public void SendButtonToPosition(UWidget parentWidget, Rect endRect)
	{
		this.targetRect = endRect;
		
		// A move still running is cancelled so two interpolators never drive the same rect.
		if (this.animation != null)
		   this.animation.Cancel();	
		
		this.originalRect = this.button.rect;
		
		this.originalLayer = this.button.Parent;
		
		// The global rect is read before SetParent and used as the start value, so the animation
		// begins from where the button was.
		Rect startRect = this.button.GlobalRect();
		
		this.button.SetParent(parentWidget);
		button.rect = startRect;
		
		PropertyInterpolator i = new PropertyInterpolator(1.0f);
		i.SetTarget(button, "rect");
		i.endValue = endRect;
		i.startValue = startRect;
		i.Start();
		
		this.animation = i;		
	}
	
	public bool Replace()
	{
		// Replace only undoes a move that is still in effect. It returns false when no layer was
		// recorded or the button already sits there. After a restore originalLayer is cleared, so
		// a second call returns false.
		if (this.originalLayer != null && this.button.Parent != this.originalLayer)
		{
			if (this.animation != null)
		    	this.animation.Cancel();	
			
			this.button.SetParent(this.originalLayer);
			this.button.rect = this.originalRect;
			this.originalLayer = null;
			return true;
		}
		return false;
	}
}
