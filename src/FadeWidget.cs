/*
 * Draws a white-pixel overlay tinted with startColor, using the transparency property as alpha and
 * skipping the draw when it is exactly 0. FadeIn animates transparency from 1 to 0 and first
 * resizes the overlay to the parent. FadeOut animates from 0 to 1. The interpolator is given the
 * property by its name as a string.
 */
using UnityEngine;

public class FadeWidget : UImageWidget {
    public FadeWidget(UWidget topLevel) : base(topLevel) {
        rect = topLevel.rect;
        Background = "UI/WhitePixel";
    }

    public float transparency {
        get;
        set;
    }

    public Color startColor {
        get;
        set;
    }

    public void FadeIn(float time) {
        Visible = true;
        rect = Parent.rect;
        Animate(1.0f, 0.0f, time);
    }

    public void FadeOut(float time) {
        Visible = true;
        Animate(0.0f, 1.0f, time);
    }

    /// <summary>
    /// Sets transparency to the start value at once, so a Draw that runs before the interpolator
    /// updates already uses it. A new call replaces the stored animation, and Draw then tracks only
    /// the latest one.
    /// </summary>
    protected void Animate(float startValue, float endValue, float time) {
        PropertyInterpolator fade =
            new PropertyInterpolator(time);
        fade.SetTarget(this, "transparency");
        transparency = startValue;
        fade.endValue = endValue;
        fade.startValue = startValue;
        fade.Start();
        fadeAnimation = fade;
    }

    private PropertyInterpolator fadeAnimation;

    protected override void Draw() {
        if (transparency != 0.0f) {
            color = new Color(startColor.r, startColor.g, startColor.b, transparency);
            base.Draw();
        }
        // Drops the animation once the interpolator stops and hides itself when clear, so a finished
        // fade-in leaves nothing drawn and a finished fade-out stays covering.
        if (fadeAnimation != null) {
            if (!fadeAnimation.IsRunning()) {
                Visible = transparency != 0.0f;
                fadeAnimation = null;
            }
        }
    }
}
