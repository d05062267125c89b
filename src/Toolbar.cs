/*
 * Builds a left-aligned panel with a flat background and, optionally, a button that toggles its
 * activation. The button's Toggled flag follows the panel's state: activation sets it false and
 * deactivation sets it true, matching ClickedIcon being the deactivated icon. HideOnDeactivation
 * is cleared only when this button is added.
 */
using UnityEngine;

public class Toolbar : UActivatedPanel {
    private LayoutMargins layout;
    private UAbstractButton mActivationButton;

    public Toolbar(UWidget parent, LayoutMargins l) : base(parent) {
        DisableButtonsOnDeactivation = false;
        layout = l;
        mActivationButton = null;
        alignment = Alignment.Left;
        SetFlatColor("ToolbarBackground", new Color(193 / 255f, 204 / 255f, 210 / 255f));
    }

    public void AddActivationButton(Texture2D activatedIcon, Texture2D deactivatedIcon) {
        mActivationButton = new USkinLessButton(this, string.Empty);
        mActivationButton.Icon = activatedIcon;
        mActivationButton.ClickedIcon = deactivatedIcon;
        mActivationButton.StandardIcon = activatedIcon;
        Rect r = layout.TopLeftButtonRect();
        r.width = activatedIcon.width;
        r.height = activatedIcon.height;
        // Width and height come from the unscaled icon before scaling, so the icon's pixel size is
        // the base that the layout scale is applied to.
        r = layout.ScaleRectangle(r);
        // The button starts exactly at the panel's right edge and is centred vertically; for
        // example, a 40-high panel and a 24-high scaled button give y = 8.
        r.x = this.rect.width;
        r.y = (this.rect.height - r.height) / 2.0f;
        mActivationButton.rect = r;
        mActivationButton.OnClick += ToggleActivation;
        HideOnDeactivation = false;
        ActivationEvent += ToggleActivationButtonOn;
        DeactivationEvent += ToggleActivationButtonOff;
    }

    private void ToggleActivationButtonOn() {
        if (mActivationButton != null) {
            mActivationButton.Toggled = false;
        }
    }

    private void ToggleActivationButtonOff() {
        if (mActivationButton != null) {
            mActivationButton.Toggled = true;
        }
    }
}
