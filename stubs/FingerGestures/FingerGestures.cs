// Stand-in for the FingerGestures plug-in: the static gesture events and SwipeDirection that the game uses,
// raised from UnityEngine.Input's touches (screen pixels, origin bottom-left, as the plug-in's). One instance
// in the scene reads the touches every frame.
using UnityEngine;

/// <summary>
/// Turns each frame's UnityEngine.Input touches into the static gesture events. A single touch
/// raises drag events once it moves past MoveThreshold. On release it gives a swipe if it was a
/// drag and fast enough, or a tap if it was not a drag and was short. With two or more touches,
/// only the first two are read, for pinch, rotation and two-finger drag. The fields track one
/// gesture at a time for both paths, and after a two-finger gesture a lone touch is ignored until
/// every finger lifts.
/// </summary>
public class FingerGestures : MonoBehaviour
{
    public enum SwipeDirection { Right, Left, Up, Down }

    public delegate void FingerPositionHandler(Vector2 fingerPos);
    public delegate void SwipeHandler(Vector2 startPos, SwipeDirection direction, float velocity);
    public delegate void DragHandler(Vector2 fingerPos, Vector2 other);
    public delegate void TwoFingerHandler(Vector2 finger1, Vector2 finger2);
    public delegate void TwoFingerDeltaHandler(Vector2 finger1, Vector2 finger2, float delta);

    public static event FingerPositionHandler OnTap;
    public static event SwipeHandler OnSwipe;
    public static event DragHandler OnDragBegin;
    public static event DragHandler OnDragMove;
    public static event FingerPositionHandler OnDragEnd;
    public static event TwoFingerHandler OnPinchBegin;
    public static event TwoFingerDeltaHandler OnPinchMove;
    public static event TwoFingerHandler OnPinchEnd;
    public static event TwoFingerDeltaHandler OnRotationMove;
    public static event SwipeHandler OnTwoFingerSwipe;
    public static event DragHandler OnTwoFingerDragBegin;
    public static event DragHandler OnTwoFingerDragMove;
    public static event FingerPositionHandler OnTwoFingerDragEnd;

    public float MoveThreshold = 8;         // pixels before a press becomes a drag
    public float TapMaxDuration = 0.5f;
    public float SwipeMinVelocity = 400;    // pixels per second at release

    Vector2 start, last;
    float startTime;
    bool dragging, twoFingers, pinching, rotating, twoDragging;
    Vector2 last1, last2;

    void Update()
    {
        Touch[] touches = Input.touches;
        if (touches.Length >= 2) TwoFingerUpdate(touches[0], touches[1]);
        else if (touches.Length == 1 && !twoFingers) OneFingerUpdate(touches[0]);
        else if (touches.Length == 0) twoFingers = false;
    }

    void OneFingerUpdate(Touch t)
    {
        switch (t.phase)
        {
            case TouchPhase.Began:
                start = last = t.position;
                startTime = Time.time;
                dragging = false;
                break;
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                if (!dragging && Vector2.Distance(t.position, start) > MoveThreshold)
                {
                    dragging = true;
                    if (OnDragBegin != null) OnDragBegin(t.position, start);
                }
                if (dragging && t.position != last && OnDragMove != null) OnDragMove(t.position, t.position - last);
                last = t.position;
                break;
            case TouchPhase.Ended:
                float duration = Mathf.Max(Time.time - startTime, Time.deltaTime);
                if (dragging)
                {
                    if (t.position != last && OnDragMove != null) OnDragMove(t.position, t.position - last);
                    if (OnDragEnd != null) OnDragEnd(t.position);
                    Swipe(OnSwipe, t.position - start, duration);
                }
                else if (duration <= TapMaxDuration && OnTap != null) OnTap(t.position);
                dragging = false;
                break;
        }
    }

    void Swipe(SwipeHandler handler, Vector2 move, float duration)
    {
        float velocity = move.magnitude / duration;
        if (handler == null || velocity < SwipeMinVelocity) return;
        SwipeDirection dir = Mathf.Abs(move.x) > Mathf.Abs(move.y)
            ? (move.x > 0 ? SwipeDirection.Right : SwipeDirection.Left)
            : (move.y > 0 ? SwipeDirection.Up : SwipeDirection.Down);
        handler(start, dir, velocity);
    }

    void TwoFingerUpdate(Touch a, Touch b)
    {
        if (dragging)
        {
            dragging = false;
            if (OnDragEnd != null) OnDragEnd(last);
        }
        Vector2 center = (a.position + b.position) / 2;
        if (!twoFingers || a.phase == TouchPhase.Began || b.phase == TouchPhase.Began)
        {
            twoFingers = true;
            pinching = rotating = twoDragging = false;
            last1 = a.position; last2 = b.position;
            start = last = center;
            startTime = Time.time;
            return;
        }
        float distanceDelta = Vector2.Distance(a.position, b.position) - Vector2.Distance(last1, last2);
        float angleDelta = Mathf.DeltaAngle(Angle(last1, last2), Angle(a.position, b.position));
        if (distanceDelta != 0)
        {
            if (!pinching && OnPinchBegin != null) OnPinchBegin(a.position, b.position);
            pinching = true;
            if (OnPinchMove != null) OnPinchMove(a.position, b.position, distanceDelta);
        }
        if (Mathf.Abs(angleDelta) > 0.01f)
        {
            rotating = true;
            if (OnRotationMove != null) OnRotationMove(a.position, b.position, angleDelta);
        }
        if (!pinching && !rotating && center != last)
        {
            if (!twoDragging && OnTwoFingerDragBegin != null) OnTwoFingerDragBegin(center, start);
            twoDragging = true;
            if (OnTwoFingerDragMove != null) OnTwoFingerDragMove(center, center - last);
        }
        last1 = a.position; last2 = b.position; last = center;
        if (a.phase == TouchPhase.Ended || b.phase == TouchPhase.Ended)
        {
            if (pinching && OnPinchEnd != null) OnPinchEnd(a.position, b.position);
            if (twoDragging)
            {
                if (OnTwoFingerDragEnd != null) OnTwoFingerDragEnd(center);
                Swipe(OnTwoFingerSwipe, center - start, Mathf.Max(Time.time - startTime, Time.deltaTime));
            }
            pinching = rotating = twoDragging = false;
        }
    }

    static float Angle(Vector2 a, Vector2 b) { return Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg; }
}
