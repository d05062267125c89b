/*
 * Adds nothing to FingerEventsController; OrbitCameraController derives from it.
 */
using UnityEngine;

public class CameraController : FingerEventsController
{
}
