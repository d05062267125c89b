using UnityEngine;

/// <summary>
/// Represents a widget at runtime in the unity hierarchy
/// </summary>
public class DebugWidgetComponent : MonoBehaviour {
    public string WidgetType; // class of the widget
    public bool IsVisible;
    public bool ClipsChildren;
    public Rect rect;
    public Rect globalRect;

    private UWidget trackedWidget; // keeping track of actual widget to set events

    public bool DisplayBorders; // this should allow to toggle borders on and off
    public bool AutoRefresh;

    void Start() {
    }

    /// <summary>
    /// With AutoRefresh on, the inspector re-reads the widget every frame.
    /// </summary>
    void Update() {
        if (AutoRefresh) {
            SetInformation(trackedWidget);
        }
    }

    public void SetInformation(UWidget widget) {
        trackedWidget = widget;
        UpdateInformation();
    }

    /// <summary>
    /// Requires SetInformation to have run first; trackedWidget is null until then.
    /// </summary>
    public void UpdateInformation() {
        WidgetType = trackedWidget.GetType().ToString();
        string name = trackedWidget.name;
        if (name == string.Empty) {
            name = "unamed";
        }
        gameObject.name = WidgetType + "[" + name + "]";

        rect = trackedWidget.rect;
        globalRect = trackedWidget.GlobalRect();
        IsVisible = trackedWidget.Visible;
        ClipsChildren = trackedWidget.ClipChildren;

        // While auto-refreshing, a border toggle changed in the inspector is pushed to the widget;
        // otherwise the widget's value wins.
        if (AutoRefresh && (DisplayBorders != trackedWidget.DisplayBorders)) {
            trackedWidget.DisplayBorders = DisplayBorders;
        } else {
            DisplayBorders = trackedWidget.DisplayBorders;
        }
    }
}
