/*
 * Finger painting on the stage background's brush canvas. DoodleScreen builds side buttons for
 * brush, erase, fill colour and clear; the brush and fill buttons open drawer panels keyed by the
 * button's name. DoodleFingerController maps finger positions to canvas texture pixels and stamps
 * the brush, spacing stamps along fast drags. Before drawing, it asks the screen to hide its
 * panels and toolbar. After the finger lifts, the screen schedules a DelayedCall that shows them
 * again one second later. While erasing, a half-transparent copy of the brush texture follows the
 * finger to show the erase area.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoodleScreen : GiraffeMainAppScreen {
    UButton mEraseButton;
    UImageWidget mEraseWidget;
    BrushCanvasEffect mCanvas;

    /// <summary>
    /// Pending call that shows the panels again; null before the first interaction and after it has
    /// run. If it is still registered, DeactivateForDrawing knows that an interaction ended less
    /// than one delay ago.
    /// </summary>
    DelayedCall mReactivatePanelCall;

    /// <summary>
    /// Drawer panels keyed by the name of the button that opens them, as set in AddSideDrawer.
    /// </summary>
    Dictionary<string, UDrawerPanel> mDrawers = new Dictionary<string, UDrawerPanel>();

    public DoodleScreen(UWidget parent, LayoutMargins l, GiraffeAppState appState) :
        base(parent, l, appState, UWidget.Orientation.Vertical) {
        SetSidePanelWidth(1);
        this.name = "doodle";
        mCanvas = appState.GetStage().Background.GetBrushCanvas();
        // Without a brush canvas the constructor stops here, creating no buttons and no finger
        // controller.
        if (mCanvas == null)
        {
            return;
        }

        mFingerController = new DoodleFingerController(this, appState.GetStage().Background);

        Rect r = Layout.TopLeftButtonRect();

        UButton b = new UButton(this, "BRUSH");
        b.name = "size";
        b.rect = r;
        r = Layout.NextVertical(r);

        // Both drawers are five button widths wide.
        AddSideDrawer(b, new BrushDrawer(this, Layout.ButtonWidth * 2.5f * 2, mCanvas));

        ColorDrawer fillColorDrawer = null;

        mEraseButton = b = new UButton(this, "ERASE");
        b.name = "erase";
        b.rect = r;
        r = Layout.NextVertical(r);
        b.OnClick += OnEraseClicked;

        b = new UButton(this, "FILL COLOR");
        b.name = "fill";
        b.rect = r;
        r = Layout.NextVertical(r);
        fillColorDrawer = new ColorDrawer(this, Layout.ButtonWidth * 2.5f * 2, mCanvas);
        // Every colour the fill picker reports repaints the canvas background.
        fillColorDrawer.Picker().OnValueChanged += mCanvas.FillBackground;
        AddSideDrawer(b, fillColorDrawer);

        b = new UButton(this, "CLEAR");
        b.name = "clear";
        b.rect = Layout.BottomRightButtonRect(ActivatedRect);
        // Clear also closes the drawers and turns erasing off.
        b.OnClick += mCanvas.Clear;
        b.OnClick += CloseDrawers;
        b.OnClick += DisableErase;

        mEraseWidget = new UImageWidget(Parent);
        mEraseWidget.Image = mCanvas.brushTexture;
        mEraseWidget.Visible = false;
        mEraseWidget.color = new Color(1, 1, 1, 0.5f);

        ActivationEvent += OnActivation;

        AutoLoadButtonsIcons();
    }

    void OnActivation() {
        mCanvas.ApplyOnSurface();
        mCanvas.ResetInitTextureToSurface();
    }

    /// <summary>
    /// Back closes an open drawer and reports the action handled; with every drawer closed it
    /// returns false, so the back action is left to other handling.
    /// </summary>
    public override bool PerformBackAction() {
        foreach (KeyValuePair<string, UDrawerPanel> dr in mDrawers) {
            if (dr.Value.Activated) {
                CloseDrawers();
                return true;
            }
        }
        return false;
    }

    void OnEraseClicked() {
        UButton b = UWidget.sender() as UButton;
        // The toggle state is read before CloseDrawers, which untoggles every button including
        // this one, and is then inverted.
        bool wasToggled = b.Toggled;
        CloseDrawers();
        b.Toggled = !wasToggled;
        mCanvas.doErase = b.Toggled;
    }

    void DrawerButtonClicked() {
        string name = UWidget.sender().name;

        bool wasActivated = false;
        // Activation is read before CloseDrawers resets it, so clicking the open drawer's button
        // closes it, while any other drawer button opens its own drawer.
        if (mDrawers.ContainsKey(name)) {
            wasActivated = mDrawers[name].Activated;
        }

        CloseDrawers();
        DisableErase();

        if (mDrawers.ContainsKey(name)) {
            mDrawers[name].Activated = !wasActivated;
            (UWidget.sender() as UAbstractButton).Toggled = !wasActivated;
        }

    }

    void CloseDrawers() {
        // Untoggles every button child, including the erase button, but leaves the canvas's
        // doErase flag unchanged.
        foreach (UWidget child in Children()) {
            UAbstractButton button = child as UAbstractButton;
            if (button != null) {
                button.Toggled = false;
            }
        }
        foreach (KeyValuePair<string, UDrawerPanel> dr in mDrawers) {
            dr.Value.Deactivate();
        }
    }

    /// <summary>
    /// Places the drawer left of its button, top-aligned with it and one margin apart, then hides
    /// it at once.
    /// </summary>
    void AddSideDrawer(UButton b, UDrawerPanel p) {
        Rect r = p.rect;
        r.y = b.rect.y;
        r.x = b.rect.x - r.width - Layout.HorizontalMargin;
        p.ActivatedRect = r;
        mDrawers[b.name] = p;
        b.OnClick += DrawerButtonClicked;
        p.DeactivateImmediate();
    }

    void HideSidePanels() {
        Deactivate();
        mAppState.HideToolBar();
    }

    void ShowSidePanels() {
        Activate();
        mAppState.ShowToolBar();
        DisableErase();
        mReactivatePanelCall = null;
    }


    /// <summary>
    /// Fills the background with a random opaque colour, each channel drawn from 0..1.
    /// </summary>
    void OnFillBGClicked() {
        Color c;
        c = new Color();
        c.r = UnityEngine.Random.Range(0.0f, 1.0f);
        c.g = UnityEngine.Random.Range(0.0f, 1.0f);
        c.b = UnityEngine.Random.Range(0.0f, 1.0f);
        c.a = 1f;
        mCanvas.FillBackground(c);
    }

    void DisableErase() {
        mEraseWidget.Visible = false;
        mEraseButton.Toggled = false;
        mCanvas.doErase = false;
    }

    /// <summary>
    /// A tap hides the panels and schedules them to return after one second, then the base tap
    /// handling runs.
    /// </summary>
    public override bool OnTap(Vector2 fingerPos) {
        DeactivateForDrawing();
        ReactivatePanel(1f);
        return base.OnTap(fingerPos);
    }

    //Return true if the appState was not showing panel when this was called
    bool DeactivateForDrawing() {
        // Returns false when a reactivation was still pending, meaning another interaction ended
        // less than its delay ago.
        CloseDrawers();
        HideSidePanels();
        if (mReactivatePanelCall != null && mReactivatePanelCall.Registered) {
            mReactivatePanelCall.Cancel();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only one reactivation is pending at a time: each request cancels the previous one, so the
    /// panels reappear one delay after the last interaction.
    /// </summary>
    void ReactivatePanel(float delay) {
        if (mReactivatePanelCall != null) {
            mReactivatePanelCall.Cancel();
        }
        mReactivatePanelCall = new DelayedCall(delay, ShowSidePanels);
    }

    public bool StartFingerInteraction(Vector2 pos) {
        return DeactivateForDrawing();
    }

    public void EndFingerInteraction(Vector2 pos) {
        ReactivatePanel(1f);
        mEraseWidget.Visible = false;
    }

    /// <summary>
    /// When the panels were showing (true), the tap only runs the start, update and end steps, and
    /// DoodleFingerController.OnTap stamps nothing. When a reactivation was pending (false), it
    /// only reschedules the panels, and the controller stamps the point itself.
    /// </summary>
    public bool TapFingerInteraction(Vector2 pos) {
        if (StartFingerInteraction(pos)) {
            UpdateFingerInteraction(pos);
            EndFingerInteraction(pos);
            return true;
        }
        else {
            EndFingerInteraction(pos);
        }
        return false;
    }

    /// <summary>
    /// Converts a brush size in texture pixels to screen pixels by treating the canvas as spanning
    /// screen height × 16/9. Example: a 1080-high screen gives a 1920 span, so with a 1024-wide
    /// texture a brush of 96 maps to 96 × 1920 / 1024 = 180.
    /// </summary>
    public static float BrushSizeToScreenSize(BrushCanvasEffect canvas, float brushSize) {
        return brushSize * (ScreenHelper.Height() * 16f / 9f) / canvas.GetTextureWidth();
    }

    public void UpdateFingerInteraction(Vector2 pos) {
        // Every movement cancels the pending reactivation, so the panels stay hidden throughout a
        // stroke until EndFingerInteraction reschedules them.
        if (mReactivatePanelCall != null) {
            mReactivatePanelCall.Cancel();
        }

        BrushCanvasEffect canvas = mCanvas;
        if (canvas.doErase) {
            // Finger positions count y from the bottom and widget rects count it from the top, so
            // y is flipped before the preview is centred.
            pos.y = ScreenHelper.Height() - pos.y;
            mEraseWidget.Visible = true;
            Rect r = mEraseWidget.rect;
            float size = BrushSizeToScreenSize(canvas, canvas.brushSize);
            r.width = size;
            r.height = size;
            r.center = pos;
            mEraseWidget.rect = r;
        }
    }


    class BrushDrawer : UDrawerPanel {
        BrushCanvasEffect mBrush;
        UColorPicker mColorPicker;
        UImageWidget BrushSizeWidget;
        USlider sizePicker;

        public BrushDrawer(UWidget parent, float width, BrushCanvasEffect brush)
            : base(parent) {
            mBrush = brush;
            float maxBrushSize = 96f;
            // The on-screen size of the largest brush (96), used to size the preview slot.
            float maxBrushScreenSize = DoodleScreen.BrushSizeToScreenSize(brush, maxBrushSize);
            Rect r;
            r = Layout.TopLeftButtonRect();
            r.height = maxBrushScreenSize;
            // The slider takes what is left of the row after margins, spacing and a square preview
            // slot as wide as the largest brush; the preview rect r2 sits to its right.
            r.width = width - (2 * Layout.HorizontalMargin) - maxBrushScreenSize - Layout.HorizontalSpacing;
            Rect r2 = Layout.NextHorizontal(r);
            r2.width = maxBrushScreenSize;
            sizePicker = new USlider(this);
            sizePicker.SetRange(4, maxBrushSize);
            var c = r.center;
            // The slider is narrowed to label height but stays vertically centred on the taller
            // preview row.
            r.height = Layout.LabelHeight();
            r.center = c;
            sizePicker.rect = r;
            sizePicker.Value = brush.brushSize;
            sizePicker.OnValueChanged += OnPickerValueChanged;
            sizePicker.Background().Background = "UI/color.size.01.under";
            sizePicker.Marker().Background = "UI/color.slider.01";

            BrushSizeWidget = new UImageWidget(this);
            BrushSizeWidget.Image = brush.brushTexture;
            BrushSizeWidget.rect = r2;

            mColorPicker = new UColorPicker(this, Color.white);
            // The colour picker spans the drawer's full width below the preview and is twice the
            // preview height.
            mColorPicker.rect = new Rect(0, r2.yMax, width, r2.height * 2);
            // Picked colours go to the brush, the slider background and the preview image;
            // assigning color afterwards seeds the picker with the brush's current colour.
            mColorPicker.OnValueChanged += mBrush.SetBrushColor;
            mColorPicker.OnValueChanged += this.sizePicker.Background().SetColor;
            mColorPicker.OnValueChanged += BrushSizeWidget.SetColor;
            mColorPicker.color = mBrush.brushColor;

            // The drawer's size comes from its content and ends at the picker's bottom edge;
            // AddSideDrawer reads this rect.
            rect = new Rect(0, 0, width, mColorPicker.rect.yMax);
            // Running the handler once applies the starting size to both the brush and the
            // preview.
            OnPickerValueChanged(mBrush.brushSize);
        }

        void OnPickerValueChanged(float pickedValue) {
            // The preview is resized around its fixed centre to the brush's on-screen size.
            mBrush.SetBrushSize(pickedValue, 16f / 9f);
            Rect r = BrushSizeWidget.rect;
            var c = r.center;
            float size = DoodleScreen.BrushSizeToScreenSize(mBrush, pickedValue);
            r.height = size;
            r.width = size;
            r.center = c;
            BrushSizeWidget.rect = r;
        }

        public override bool OnTap(Vector2 fingerPos) {
            // A tap inside the drawer closes it before the base tap handling runs.
            Deactivate();
            return base.OnTap(fingerPos);
        }
    };

    class ColorDrawer : UDrawerPanel {
        UColorPicker mColorPicker;

        public ColorDrawer(UWidget parent, float width, BrushCanvasEffect brush)
            : base(parent) {
            Rect r;
            r = Layout.TopLeftButtonRect();
            r.height = Layout.LabelHeight();
            r.width = width - (2 * Layout.HorizontalSpacing);
            ULabel l = new ULabel(this, "color");
            l.rect = r;
            r = Layout.NextVertical(r);
            mColorPicker = new UColorPicker(this, brush.brushColor);
            // Below the label, the picker is eight times the row height.
            mColorPicker.rect = new Rect(0, r.y, width, r.height * 8);

            rect = new Rect(0, 0, width, mColorPicker.rect.yMax);
        }

        public UColorPicker Picker() {
            return mColorPicker;
        }

        public override bool OnTap(Vector2 fingerPos) {
            Deactivate();
            return base.OnTap(fingerPos);
        }
    };

}

/// <summary>
/// Turns drags and taps into brush stamps on the background canvas and coordinates panel visibility
/// through DoodleScreen.
/// </summary>
class DoodleFingerController : FingerEventsController {
    BrushCanvasEffect mCanvas;
    DoodleScreen mDoodleScreen;
    /// <summary>
    /// Last stamped position in screen pixels; drags advance it in steps of the stamp spacing.
    /// </summary>
    Vector2 lastPos;

    public DoodleFingerController(DoodleScreen ds, BackgroundController bg) : base() {
        mDoodleScreen = ds;
        mCanvas = bg.GetBrushCanvas();
    }

    /// <summary>
    /// Converts a screen position to texture pixels. y scales by texture height over screen height.
    /// x is measured from the screen centre, scaled by texture width over the 16:9 span, then
    /// re-centred on the texture. Example: on a 1920×1080 screen with a 1024×512 texture, (960,
    /// 540) maps to (512, 256).
    /// </summary>
    Vector2 TranslatePoint(Vector2 pos) {
        Vector2 pixelPos = pos;
        pixelPos.y = pixelPos.y * mCanvas.GetTextureHeight() / ScreenHelper.Height();
        pixelPos.x = (pos.x - ScreenHelper.Width() / 2f) * mCanvas.GetTextureWidth() /
            (ScreenHelper.Height() * 16f / 9f) + mCanvas.GetTextureWidth() / 2f;
        return pixelPos;
    }

    void Draw(Vector2 pos) {
        mCanvas.StampBrush(TranslatePoint(pos));
    }

    void Draw(List<Vector2> points) {
        List<Vector2> newList = new List<Vector2>();
        foreach (Vector2 v in points) {
            newList.Add(TranslatePoint(v));
        }
        mCanvas.StampBrush(newList);
    }

    /// <summary>
    /// The first point is stamped only when the panels were showing; lastPos is set either way, so
    /// later moves are spaced from here.
    /// </summary>
    public override void OnDragBegin(Vector2 fingerPos, Vector2 startPos) {
        lastPos = fingerPos;
        if (mDoodleScreen.StartFingerInteraction(fingerPos)) {
            Draw(fingerPos);
        }
    }

    float SquareDist(Vector2 a, Vector2 b) {
        return (a - b).sqrMagnitude;
    }

    public override void OnDragMove(Vector2 fingerPos, Vector2 delta) {
        float sqDist = SquareDist(lastPos, fingerPos);
        // The stamp spacing is a fifth of the brush size, so a brush size of 20 gives steps of 4.
        float radius = mCanvas.brushSize * 0.2f;
        float sqRad = radius * radius;

        mDoodleScreen.UpdateFingerInteraction(fingerPos);

        // Long moves are filled with evenly spaced stamps from lastPos toward the finger, stopping
        // within one step of it. lastPos ends at the last stamp, so the remainder carries into the
        // next move. Example: a step of 4 over a distance of 10 stamps at 4 and 8 and leaves 2.
        if (sqDist > sqRad) {
            var list = new List<Vector2>();
            Vector2 dirVector = (fingerPos - lastPos).normalized;
            while (sqDist > sqRad) {
                var v = lastPos + dirVector * radius;
                list.Add(v);
                lastPos = v;
                sqDist = SquareDist(lastPos, fingerPos);
            }
            Draw(list);
        }
        else {
            // Short moves stamp at the finger itself.
            Draw(fingerPos);
            lastPos = fingerPos;
        }
    }


    /// <summary>
    /// Lifting the finger hides the erase preview and reschedules the panels.
    /// </summary>
    public override void OnDragEnd(Vector2 fingerPos) {
        mDoodleScreen.EndFingerInteraction(fingerPos);
    }

    /// <summary>
    /// Stamps only when the screen returns false; see DoodleScreen.TapFingerInteraction.
    /// </summary>
    public override void OnTap(Vector2 fingerPos) {
        if (!mDoodleScreen.TapFingerInteraction(fingerPos)) {
            Draw(fingerPos);
        }
    }
}
