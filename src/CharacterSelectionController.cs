/*
 * Turns finger gestures into edits of a character in the scene. A pick raycasts against the
 * character layer, climbs to the nearest ancestor that has an Animation component, selects it
 * through the app state and remembers where on screen the finger grabbed it. Drags then raycast
 * from the finger minus that grab offset and move the character to the hit point. Pinches scale
 * the character uniformly, and twists rotate it about the vertical axis unless the app state
 * limits interaction to two dimensions. Each gesture acts on the selected character, or on the
 * stage's active character when none is selected.
 */
using UnityEngine;
public class CharacterSelectionController : FingerEventsController {
    /// <summary>
    /// Screen-space offset from the picked character's origin to the finger, subtracted in
    /// OnDragMove so the grabbed spot stays under the finger instead of the origin snapping there;
    /// zero until the first successful pick, and a failed pick leaves the last value in place.
    /// </summary>
    Vector2 characterPickOffset;
    GiraffeAppState mAppState;

    /// <summary>
    /// Each pinch delta is divided by this to give the scale change: with the default 500, a delta
    /// of 50 adds 0.1.
    /// </summary>
    public float pnchScaling = 500;

    public CharacterSelectionController(GiraffeAppState isc):base() {
        mAppState = isc;
        characterPickOffset.x = characterPickOffset.y = 0;
    }

    public void SelectCharacterAtScreenPos(Vector2 screenPos) {
        Ray ray = mAppState.GetMainCamera().ScreenPointToRay(screenPos);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 100, LayersConstants.CHARACTER_LAYER_MASK)) {
            GameObject hitGo = hitInfo.collider.gameObject;
            // The hit collider may sit on a child object, so walk up parents until one has an
            // Animation component or the root is passed.
            while (hitGo != null && hitGo.animation == null) {
                hitGo = hitGo.transform.parent != null ? hitGo.transform.parent.gameObject : null;
            }
            if (hitGo != null && hitGo.animation !=null) {
                mAppState.SelectCharacter(hitGo);
                Vector3 objScreenPos = mAppState.GetMainCamera().WorldToScreenPoint(hitGo.transform.position);
                // Example: a finger at (300, 200) over a character whose origin projects to (280,
                // 150) gives an offset of (20, 50).
                characterPickOffset.x = screenPos.x - objScreenPos.x;
                characterPickOffset.y = screenPos.y - objScreenPos.y;
                return;
            }
        } 
        // Reached when nothing on the character layer is within 100 units or no animated ancestor
        // exists, which clears the selection.
        mAppState.SelectCharacter(null);
    }

    public override void OnDragMove(Vector2 fingerPos, Vector2 delta) {
        Ray ray = Camera.main.ScreenPointToRay(fingerPos - characterPickOffset);
        RaycastHit hitInfo;
        // The mask is inverted, so the ray skips characters and customization groups and lands on
        // other scene geometry.
        if (Physics.Raycast(ray, out hitInfo, 100, ~(LayersConstants.CHARACTER_LAYER_MASK | LayersConstants.CUSTOMIZATION_GROUP_LAYER_MASK))) {
            GameObject go =GetSelectedOrActiveCharacter();
            go.transform.position = ray.origin + ray.direction * hitInfo.distance;
        }
    }

    public override void OnPinchBegin(Vector2 fingerPos1, Vector2 fingerPos2) {
    }

    public override void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta) {
        GameObject go = GetSelectedOrActiveCharacter();
        float scale = go.transform.localScale.x;
        scale += delta / pnchScaling;
        // Clamped to 0.1..10; only the x scale is read, and all three axes are written equal.
        if (scale < 0.1f) scale = 0.1f;
        if (scale > 10) scale = 10;
        go.transform.localScale = new Vector3(scale, scale, scale);
    }

    GameObject GetSelectedOrActiveCharacter() {
        GameObject go = mAppState.GetSelectedCharacter();
        if (go == null) {
            go = mAppState.GetStage().GetActiveCharacter();
        }
        return go;
    }

    public override void OnPinchEnd(Vector2 fingerPos1, Vector2 fingerPos2) {
    }

    public override void OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta) {
    }

    public override void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity) {
    }

    public override void OnRotationMove(Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta) {
        if (!mAppState.TwoDimensionInteractionOnly) {
            Vector3 eulerR;
            eulerR.x = eulerR.z = 0;
            eulerR.y = -rotationAngleDelta;
            GameObject go = GetSelectedOrActiveCharacter();
            go.transform.Rotate(eulerR);
        }
    }

    public override void OnTwoFingerSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity) {
    }

    public override void OnObjectTapped(GameObject obj) {
    }

    public override void OnTap(Vector2 fingerPos) {
    }

    public override void OnAcceleration(Vector3 accelerometerValues) {
    }
}
