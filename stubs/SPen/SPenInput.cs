// Stand-in for the stylus input plug-in: the native side hands in pen events, the drawing code takes them out.
using System.Collections.Generic;

public class SPenEvent
{
    public float x, y, pressure;
    public bool isEraserPen, sideButtonPressed;

    public SPenEvent(float x, float y, float pressure, bool isEraserPen, bool sideButtonPressed)
    {
        this.x = x; this.y = y; this.pressure = pressure;
        this.isEraserPen = isEraserPen; this.sideButtonPressed = sideButtonPressed;
    }
}

public static class SPenInput
{
    static readonly Queue<SPenEvent> events = new Queue<SPenEvent>();
    public static void EnqueueEvent(SPenEvent e) { events.Enqueue(e); }
}
