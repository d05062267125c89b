/*
 * Builds the expression-picking screen: a wide neutral button on top, then three rows of two
 * expression buttons. Every button's name holds the lowercased expression name. One click handler
 * reads that name from the sender, stores it as the app state's selected expression and toggles
 * the matching button. On each activation the toggle is reset from the app state's current
 * selection, so it reflects a choice made elsewhere.
 */
using UnityEngine;
using System.Xml.Serialization;

public class MoodScreen : GiraffeMainAppScreen
{
    private int expressionCount;

    public MoodScreen(UWidget parent, LayoutMargins margins, GiraffeAppState isc): base(parent, margins, isc)
    {
        Rect buttonRect = new Rect(margins.HorizontalMargin,
								   margins.VerticalMargin,
								   margins.ButtonWidth,
								   margins.ButtonHeight);
        
		this.name = "mood";
        UButton menubutton = new UButton(this, "NEUTRAL");
        menubutton.OnClick += ExpressionButtonClicked;
		menubutton.rect = layout.GetWideButtonRect(buttonRect);
        menubutton.name = "neutral";

        // Each row steps down by one button height plus vertical spacing, and both buttons on a
        // row get the same rect. The right flag moves the second one sideways.
        buttonRect = buttonRect.Translate(0, margins.ButtonHeight + margins.VerticalSpacing);
		AddExpressionButton("Joy", "Happy", buttonRect, false); 
		AddExpressionButton("Sadness", "Sad", buttonRect,true); 

		buttonRect = buttonRect.Translate(0, margins.ButtonHeight + margins.VerticalSpacing);
		AddExpressionButton("Surprise", "Surprised", buttonRect, false); 
		AddExpressionButton("Anger", "Angry", buttonRect, true); 

		buttonRect = buttonRect.Translate(0, margins.ButtonHeight + margins.VerticalSpacing);
		AddExpressionButton("Fear", "Scared", buttonRect, false); 
		AddExpressionButton("Disgust", "Silly", buttonRect, true); 
		
		buttonRect = buttonRect.Translate(0, margins.ButtonHeight + margins.VerticalSpacing);

		
        AutoLoadButtonsIcons();
		ActivationEvent += UpdateExpressionButton;
		
		CreateTitleBox("ADD SOME EMOTION");
    }


    /// <summary>
    /// Rect is a value type, so shifting x here changes only this copy and the caller's rect stays
    /// in the left column. For example, with ButtonWidth 100 and HorizontalSpacing 8, a left x of
    /// 10 becomes 118.
    /// </summary>
    private void AddExpressionButton(string expressionName, string label, Rect buttonRect, bool right)
    {
        UButton button = new UButton(this, label.ToUpper());
        button.name = expressionName.ToLower();
        button.OnClick += ExpressionButtonClicked;
        if (right)
        {
            buttonRect.x = buttonRect.x + layout.ButtonWidth + layout.HorizontalSpacing;
        }
        button.rect = buttonRect;
    }

    private void UpdateExpressionButton()
    {
        ToggleButton(mAppState.GetSelectedExpression());
    }

    private void ExpressionButtonClicked()
    {
        string expressionName = UWidget.sender().name;
        mAppState.SelectExpression(expressionName);
        ToggleButton(expressionName);
    }
}
