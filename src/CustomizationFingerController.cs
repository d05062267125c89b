/*
 * Finger controller that hands one-finger drags to a GiraffeCameraControl orbit controller, which
 * the constructor creates; taps and swipes are accepted and ignored.
 */
using UnityEngine;

public class CustomizationFingerController : FingerEventsController {

    private OrbitCameraController cameraController;

    public CustomizationFingerController(CharacterScreen screen) {
        cameraController = new GiraffeCameraControl();
    }

    public override void OnTap(Vector2 fingerPos) {
    }

    public override void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity) {
    }

    public override void OnDragMove(Vector2 fingerPos, Vector2 delta) {
        cameraController.OnDragMove(fingerPos, delta);
    }
}
