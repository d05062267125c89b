/*
 * Orbit camera with panning turned off at construction and after each pinch, and with pinch
 * movement ignored.
 */
using UnityEngine;

public class GiraffeCameraControl : OrbitCameraController
{
    public GiraffeCameraControl()
    {
       allowPanning = false;
    }

    public override void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
    {
    }

    public override void OnPinchEnd(Vector2 fingerPos1, Vector2 fingerPos2)
    {
        allowPanning = false;
    }
}
