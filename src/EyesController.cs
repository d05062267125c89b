/*
 * Turns a character's skull base, a body bone and both eyes toward a target, and adds timed blinks
 * and small random eye offsets (saccades). OnEnable hooks two FaceBlender events. The update event
 * finds and caches the skull, eye and body bones. The late-update event runs the look-at:
 * ApplyBodyLookAt turns the body bone and skull base, ApplyEyeLookAt aims each eye from the point
 * midway between the eyes and clamps it around its rest angles, and, if enabled, the four eye-look
 * blend clips are set from the gaze. Blinks and saccades are self-rescheduling DelayedCall chains
 * whose timing ApplyMoodValues can change, and OnDisable cancels them and removes the handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(FaceBlender))]
public class EyesController : MonoBehaviour
{
    /// <summary>
    /// Selects which local plane GetPlaneAngleToDirection projects onto: HORIZONTAL drops the local
    /// y component (yaw), VERTICAL drops the local x component (pitch).
    /// </summary>
    public enum EyePlane
    {
        HORIZONTAL,
        VERTICAL,
    };

    // face blender
    private FaceBlender fb;

    // blinking
    public bool showDebug = false;
    /// <summary>
    /// Values passed to MathHelper.NormalDistribution for the delay between blinks, in seconds.
    /// </summary>
    public float blinkTime = 7.5f;
    public float blinkDeviation = 4.0f;
    /// <summary>
    /// Total blink length in seconds, of which blinkActivation is the closing span.
    /// </summary>
    public float blinkDuration = 0.10f;
    public float blinkActivation = 0.03f;
    /// <summary>
    /// Pending timer for the next blink; Blink replaces it with the next one each time it fires.
    /// </summary>
    private DelayedCall blinkCall;

    // look
    public bool lookAtEnabled = true;
    /// <summary>
    /// Set in OnEnable from lookAtEnabled, and cleared if the blender has no "eyeslookup" clip; it
    /// gates ComputeLookAtInfluences.
    /// </summary>
    private bool fleshyEyesEnabled = false;
    /// <summary>
    /// Degrees added to the measured vertical eye angle before it is mapped onto the look-up and
    /// look-down clips.
    /// </summary>
    public float eyeToChinVerticalAngleOffset = 8.0f;
    private Vector3 lookAtPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// When set, it overrides lookAtPosition; LookAtPosition clears it.
    /// </summary>
    private Transform lookAtTransform = null;
    /// <summary>
    /// Half-widths in degrees of the allowed eye rotation around the rest angles, also used as full
    /// scale for the eye blend clips.
    /// </summary>
    public float EyesHorizontalRange = 20.0f;
    public float EyesVerticalRange = 15.0f;
    /// <summary>
    /// Neck and backbone limits used only by EyeLookAtOld.
    /// </summary>
    public float NeckHorizontalRange = 50.0f;
    public float NeckUpRange = 35.0f;
    public float NeckDownRange = 20.0f;
    private DelayedCall lookAtReenableCall = null;

    // eyes
    private Transform skullBaseTransform;
    private Transform eyeGrpTransform;
    private Transform leftEyeTransform;
    private Transform rightEyeTransform;
    /// <summary>
    /// Rest local Euler angles of each eye, captured once when the bone is found, with
    /// eyeVerticalOffsetAngle added to x.
    /// </summary>
    private Vector3 leftEyeStartRotationAngles = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 rightEyeStartRotationAngles = new Vector3(0.0f, 0.0f, 0.0f);

    // saccades
    public float saccadeVerticalDeviation = 1.0f;
    public float saccadeHorizontalDeviation = 4.0f;
    public float saccadeIntensityDelayFactor = 0.1f;
    public float saccadeBaseDelayMean = 1.0f;
    public float saccadeBaseDelayDeviation = 0.5f;
    /// <summary>
    /// Current saccade offsets in degrees, added to the eye angles after clamping, so they can push
    /// an eye past its range by that amount.
    /// </summary>
    private float saccadeVAngle;
    private float saccadeHAngle;
    private DelayedCall saccadeCall;

    // debug
    public bool doForceMoveCamera = false;
    private bool prevDoForceMoveCamera = false;
    private string debugString = "";
    private Vector3 debugPosStartW = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosEndW = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosStartR = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosEndR = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosStartG = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosEndG = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosStartB = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 debugPosEndB = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Scales for the clamped head angle: index 0 is used for negative angles and index 1 for zero
    /// or positive angles.
    /// </summary>
    public Vector2 angleOffsetFactorH = new Vector2(0.8f, 0.8f);
    public Vector2 angleOffsetFactorV = new Vector2(0.36f, 0.33f);
    /// <summary>
    /// Min and max in degrees that the head-relative angle is clamped to before scaling, horizontal
    /// and vertical.
    /// </summary>
    public Vector2 angleOffsetRangeH = new Vector2(-40.0f, 40.0f);
    public Vector2 angleOffsetRangeV = new Vector2(-50.0f, 65.0f);

    public float eyeLevelOffset = 1.7f;
    /// <summary>
    /// Evaluated at the normalized body angle (0 to 1) to scale how much the body bone and skull
    /// base turn.
    /// </summary>
    public AnimationCurve bodyFactorCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.1126f));
    public AnimationCurve headFactorCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.26f));
    Transform bodyTrs;
    Transform bodyDudTrs;
    Transform headDudTrs;
    /// <summary>
    /// Rebuilt on every ApplyBodyLookAt call from 1 at angle 0 to testH or testV at full angle.
    /// </summary>
    AnimationCurve tempFactorCurveH = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.4f));
    AnimationCurve tempFactorCurveV = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.4f));

    private float testH = 1.22f;
    public float testV = 0.75f;
    /// <summary>
    /// Overall multipliers on the horizontal rotation of the body bone and the skull base.
    /// </summary>
    public float bodyFactor = 2.77f;
    public float headFactor = 4.02f;
    /// <summary>
    /// Added once to the rest pitch of each eye when its bone is first found.
    /// </summary>
    public float eyeVerticalOffsetAngle = 5.4f;
    public bool applySaccades = true;

    // ============================================================================================================
    // INITIALIZATION / DEINIT

    public static EyesController Get(GameObject character)
    {
        return (character != null) ? character.GetComponent<EyesController>() : null;
    }

    /// <summary>
    /// OnEnable may already have fetched the blender, since Unity calls OnEnable before Start.
    /// </summary>
    void Start()
    {
        fb = this.gameObject.GetComponent<FaceBlender>();
    }

    /// <summary>
    /// Sets up look-at state, starts the blink and saccade chains and subscribes to the blender
    /// events; OnDisable undoes each of these.
    /// </summary>
    void OnEnable()
    {
        fleshyEyesEnabled = lookAtEnabled;

        if (fb == null)
        {
            fb = this.gameObject.GetComponent<FaceBlender>();
        }

        // The blender is initialized before its clips are queried, so ContainsBlendClip sees the
        // loaded clips.
        fb.InitIfNecessary();

        if (!fb.ContainsBlendClip("eyeslookup"))
        {
            fleshyEyesEnabled = false;
        }

        LookAtCurrentCamera();
        EnqueueBlink();
        RandomizeSaccade();
        // Each enable adds the handlers once and OnDisable removes them, so repeated
        // enable/disable cycles do not stack duplicate handlers.
        fb.OnUpdateClip += OnUpdateLookAtClips;
        fb.OnLateUpdateClip += ExecuteEyeDisplacements;
    }

    void OnDisable()
    {
        CancelDelayedCalls();
        fb.OnUpdateClip -= OnUpdateLookAtClips;
        fb.OnLateUpdateClip -= ExecuteEyeDisplacements;
    }

    /// <summary>
    /// Cancels and clears all three timers.
    /// </summary>
    void CancelDelayedCalls()
    {
        if (blinkCall != null)
        {
            blinkCall.Cancel();
            blinkCall = null;
        }

        if (saccadeCall != null)
        {
            saccadeCall.Cancel();
            saccadeCall = null;
        }

        if (lookAtReenableCall != null)
        {
            lookAtReenableCall.Cancel();
            lookAtReenableCall = null;
        }
    }

    /// <summary>
    /// Runs on the blender's late-update event; the debug lines are appended after the look-at has
    /// rebuilt debugString for this frame.
    /// </summary>
    void ExecuteEyeDisplacements()
    {
        if (lookAtEnabled)
        {
            ApplyLookAt();
        }

        debugString += "StartAngles = " + leftEyeStartRotationAngles + "\n";
        debugString += "CurrentAngle = " + leftEyeTransform.localEulerAngles + "\n";
    }


    // ============================================================================================================
    // BLINKING

    void Blink()
    {
        // The second command starts where the first one's span ends and runs for the rest of
        // blinkDuration; with the defaults 0.10 and 0.03 the blink closes over 0.03 s and opens
        // over 0.07 s.
        if (fb != null)
        {
            fb.AppendVisemeCommand("blink", 1.0f, 0.0f, blinkActivation);
            fb.AppendVisemeCommand("blink", 0.0f, blinkActivation, blinkDuration - blinkActivation);
        }

        // Scheduling the next blink from inside Blink keeps the chain running until
        // CancelDelayedCalls or ApplyMoodValues cancels it.
        EnqueueBlink();
    }

    void EnqueueBlink()
    {
        // The delay is not clamped here; whatever the distribution returns goes straight to
        // DelayedCall.
        float delay = MathHelper.NormalDistribution(blinkTime, blinkDeviation);
        blinkCall = new DelayedCall(delay, Blink);
    }


    // ============================================================================================================
    // LOOKING AT

    private void OnUpdateLookAtClips()
    {
        // Bone lookup runs on the blender's update event, before the late-update look-at needs the
        // bones.
        FindEyeGroupTransform();
    }

    public void LookAtCurrentCamera()
    {
        // Camera.main is read once here; if the main camera changes later, the eyes keep following
        // the old transform.
        this.lookAtTransform = Camera.main.transform;
    }

    public void LookAtPosition(Vector3 position)
    {
        this.lookAtPosition = position;
        this.lookAtTransform = null;
    }

    /// <summary>
    /// Maps the left eye's current gaze, measured against the head helper, onto the four eye-look
    /// blend clips, each pair with one side at zero. Example: a measured vertical angle of 7 plus
    /// the offset of 8 gives 15, the full range, so eyeslookup is 1 and eyeslookdown 0; a
    /// horizontal angle of -10 gives eyeslookleft 0.5 and eyeslookright 0.
    /// </summary>
    void ComputeLookAtInfluences()
    {
        Transform trsBone = leftEyeTransform;

        if (trsBone == null)
            return;

        // Clears the text EyeLookAt built, so with fleshy eyes on, the on-screen debug text starts
        // from the lines below.
        debugString = string.Empty;


        float verticalAngle = GetPlaneAngleToDirection(headDudTrs, leftEyeTransform.forward, EyePlane.VERTICAL);
        float horizontalAngle = GetPlaneAngleToDirection(headDudTrs, leftEyeTransform.forward, EyePlane.HORIZONTAL);
        verticalAngle += eyeToChinVerticalAngleOffset;
        debugString += "YAngle:" + verticalAngle + " Z: " + horizontalAngle + "\n";

        verticalAngle = Mathf.Clamp(verticalAngle, -EyesVerticalRange, EyesVerticalRange);
        if (verticalAngle > 0.0f)
        {
            fb.GetRawBlendClip("eyeslookdown").SetActivation(0.0f);
            fb.GetRawBlendClip("eyeslookup").SetActivation(verticalAngle / EyesVerticalRange);
        }
        else
        {
            // The angle is made positive so the look-down activation is a 0 to 1 fraction of the
            // range.
            verticalAngle = -verticalAngle;
            fb.GetRawBlendClip("eyeslookup").SetActivation(0.0f);
            fb.GetRawBlendClip("eyeslookdown").SetActivation(verticalAngle / EyesVerticalRange);
        }

        horizontalAngle = Mathf.Clamp(horizontalAngle, -EyesHorizontalRange, EyesHorizontalRange);
        if (horizontalAngle < 0)
        {
            horizontalAngle = -horizontalAngle;
            fb.GetRawBlendClip("eyeslookright").SetActivation(0.0f);
            fb.GetRawBlendClip("eyeslookleft").SetActivation(horizontalAngle / EyesHorizontalRange);
        }
        else
        {
            horizontalAngle = Mathf.Clamp(horizontalAngle, 0, EyesHorizontalRange);
            fb.GetRawBlendClip("eyeslookleft").SetActivation(0.0f);
            fb.GetRawBlendClip("eyeslookright").SetActivation(horizontalAngle / EyesHorizontalRange);
        }

        debugString += "YAngle:" + verticalAngle + " Z: " + horizontalAngle + "\n";
    }

    /// <summary>
    /// A look-at transform always wins over the stored position; when following a fixed position
    /// the warning is logged on every call.
    /// </summary>
    Vector3 GetLookAtPosition()
    {
        Vector3 position = lookAtPosition;

        if (lookAtTransform != null)
        {
            position = lookAtTransform.position;
        }
        else
        {
            Debug.LogWarning("##### MISSING LOOK AT TRS");
        }

        return position;
    }

    /// <summary>
    /// Any pending re-enable is cancelled first, so only the latest duration counts:
    /// DisableLookAt(2) followed 0.5 s later by DisableLookAt(1) re-enables at 1.5 s.
    /// </summary>
    public void DisableLookAt(float duration)
    {
        if (lookAtReenableCall != null)
        {
            lookAtReenableCall.Cancel();
        }

        lookAtEnabled = false;
        lookAtReenableCall = new DelayedCall(duration, EnableLookAt);
    }

    /// <summary>
    /// Also serves as the re-enable timer's callback; calling it directly cancels any pending
    /// re-enable.
    /// </summary>
    public void EnableLookAt()
    {
        lookAtEnabled = true;

        if (lookAtReenableCall != null)
        {
            lookAtReenableCall.Cancel();
            lookAtReenableCall = null;
        }
    }

    void ApplyLookAt()
    {
        if (!lookAtEnabled)
        {
            return;
        }

        // The eyes are aimed first so ComputeLookAtInfluences measures the gaze from this frame's
        // rotations.
        Vector3 position = GetLookAtPosition();

        EyeLookAt(position);

        if (fleshyEyesEnabled)
        {
            ComputeLookAtInfluences();
        }

        if (showDebug)
        {
            // Debug segments: one from the eye midpoint to the target, and two of the same length
            // along the left eye's and the head helper's forward axes.
            debugPosStartW = (leftEyeTransform.position + rightEyeTransform.position) / 2.0f;
            debugPosEndW = position;

            debugPosStartR = (leftEyeTransform.position + rightEyeTransform.position) / 2.0f;
            debugPosEndR = debugPosStartR + leftEyeTransform.forward * (debugPosEndW - debugPosStartW).magnitude;

            debugPosStartG = headDudTrs.position;
            debugPosEndG = debugPosStartG + headDudTrs.forward * (debugPosEndW - debugPosStartW).magnitude;
        }
    }


    // ============================================================================================================
    // UTILITY FUNCTIONS (IK)

    Transform FindEyeGroupTransform()
    {
        if (this.eyeGrpTransform == null)
        {
            Transform eyeGrpTrs = this.transform.Find(FaceBlender.skullBase + "/eyes_grpJnt");

            if (eyeGrpTrs == null)
            {
                eyeGrpTrs = this.transform.Find(FaceBlender.skullBase + "/eyes_gr");
            }

            this.eyeGrpTransform = eyeGrpTrs;
        }

        if (this.leftEyeTransform == null)
        {
            this.leftEyeTransform = this.transform.Find(FaceBlender.skullBase + "/l_eye_01");

            if (this.leftEyeTransform == null)
            {
                this.leftEyeTransform = this.transform.Find(FaceBlender.skullBase + "/l_eyeball_joint");
            }

            if (this.leftEyeTransform != null)
            {
                this.leftEyeStartRotationAngles = leftEyeTransform.localEulerAngles;
                this.leftEyeStartRotationAngles.x += eyeVerticalOffsetAngle;
            }

            this.rightEyeTransform = this.transform.Find(FaceBlender.skullBase + "/r_eye_01");

            if (this.rightEyeTransform == null)
            {
                this.rightEyeTransform = this.transform.Find(FaceBlender.skullBase + "/r_eyeball_joint");
            }

            if (this.rightEyeTransform != null)
            {
                this.rightEyeStartRotationAngles = rightEyeTransform.localEulerAngles;
                this.rightEyeStartRotationAngles.x += eyeVerticalOffsetAngle;
            }

            // skullbase
            this.skullBaseTransform = this.transform.Find(FaceBlender.skullBase);

            bodyTrs = FindInBranch("vl5", this.transform);
            // A new GameObject keeps its world pose when parented, so bodyDud starts at the world
            // origin expressed in root space; the vertical pass of ApplyBodyLookAt later moves it.
            bodyDudTrs = new GameObject("bodyDud").transform;
            bodyDudTrs.parent = this.transform;

            // headDud keeps the world rotation it had when created and from then on turns with the
            // skull base; zeroing its local position puts it on the skull base origin.
            headDudTrs = new GameObject("headDud").transform;
            headDudTrs.parent = skullBaseTransform;
            headDudTrs.localPosition = new Vector3(0, 0, 0);


        }
        return this.eyeGrpTransform;
    }

    /// <summary>
    /// Draws new saccade offsets and schedules the next draw. The vertical offset is shifted up by
    /// half its deviation. The delay grows with the jump size: offsets of 4 and 3 degrees have
    /// magnitude 5, adding 0.5 s with the factor 0.1.
    /// </summary>
    void RandomizeSaccade()
    {
        saccadeVAngle = MathHelper.NormalDistribution(0.0f, saccadeVerticalDeviation) + saccadeVerticalDeviation / 2.0f;
        saccadeHAngle = MathHelper.NormalDistribution(0.0f, saccadeHorizontalDeviation);

        float effectiveDelay = MathHelper.NormalDistribution(saccadeBaseDelayMean, saccadeBaseDelayDeviation) + Mathf.Sqrt(saccadeHAngle * saccadeHAngle + saccadeVAngle * saccadeVAngle) * saccadeIntensityDelayFactor;
        saccadeCall = new DelayedCall(effectiveDelay, RandomizeSaccade);
    }

    void OnGUI()
    {
        if (showDebug)
        {
            GUIStyle style = new GUIStyle();
            // The font is loaded through Resources on every OnGUI call while debugging is shown.
            Font font = Resources.Load("Fonts/consola") as Font;
            style.font = font;
            style.normal.textColor = Color.white;

            GUI.Label(new Rect(150, 10, 300, 300), debugString, style);
        }
    }

    float GetPlaneAngleToPosition(Transform refTrs, Vector3 targetPos, EyePlane plane)
    {
        Vector3 targetDirection = targetPos - refTrs.position;
        return GetPlaneAngleToDirection(refTrs, targetDirection, plane);
    }

    /// <summary>
    /// Returns a signed angle in degrees between refTrs's forward axis and the direction projected
    /// onto one local plane. Positive means local +x for HORIZONTAL and local +y for VERTICAL.
    /// Because the direction is normalized and z is floored at 0.5, the result stays within about
    /// ±63.4 degrees: a direction straight along local +x gives atan(1 / 0.5) = 63.4. A zero
    /// direction normalizes to zero and yields 0.
    /// </summary>
    float GetPlaneAngleToDirection(Transform refTrs, Vector3 targetDirection, EyePlane plane)
    {
        targetDirection.Normalize();
        Vector3 position = refTrs.InverseTransformDirection(targetDirection);


        if (plane == EyePlane.HORIZONTAL)
        {
            position.y = 0.0f;
        }
        else if (plane == EyePlane.VERTICAL)
        {
            position.x = 0.0f;
        }

        // Flooring z keeps targets behind or beside the reference giving a bounded angle instead
        // of one up to 180.
        if (position.z < 0.5f)
        {
            position.z = 0.5f;
        }

        float angle = 0.0f;
        if (plane == EyePlane.HORIZONTAL)
        {
            angle = Vector3.Angle(new Vector3(0, 0, 1), position);
        }
        else if (plane == EyePlane.VERTICAL)
        {
            angle = Vector3.Angle(new Vector3(0, 0, 1), position);
        }

        float sign = 1.0f;
        if (plane == EyePlane.HORIZONTAL)
        {
            if (position.x < 0.0f)
            {
                sign = -1.0f;
            }
        }
        else if (plane == EyePlane.VERTICAL)
        {
            if (position.y < 0.0f)
            {
                sign = -1.0f;
            }
        }

        float signedAngle = sign * angle;

        if (signedAngle > 180.0f)
        {
            signedAngle = signedAngle - 360;
        }
        return signedAngle;
    }

    /// <summary>
    /// Depth-first search in child order that checks the branch itself first and returns the first
    /// transform with that exact name, or null.
    /// </summary>
    Transform FindInBranch(string name, Transform branch)
    {
        if (branch.name == name)
        {
            return branch;
        }

        foreach (Transform child in branch)
        {
            Transform res = FindInBranch(name, child);

            if (res != null)
            {
                return res;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds one rotation step to the body bone and skull base toward the target in one plane. The
    /// step scales with the normalized horizontal angle from bodyDud, divided by 60 and capped at
    /// 1. With a 30 degree body angle, t is 0.5. The zero-tangent two-key curves then give the
    /// midpoints: factorTimingH 1.11, factorTimingV 0.875, body curve 0.0563 and head curve 0.13
    /// with the defaults.
    /// </summary>
    void ApplyBodyLookAt(Vector3 targetPos, EyePlane plane)
    {
        List<Transform> trs = new List<Transform>();

        trs.Add(bodyTrs);
        trs.Add(skullBaseTransform);

        float angleToTargetHorizontal = Mathf.Abs(GetPlaneAngleToPosition(bodyDudTrs, targetPos, EyePlane.HORIZONTAL));

        float normAngle = angleToTargetHorizontal / 60;
        normAngle = (normAngle > 1) ? 1 : normAngle;

        tempFactorCurveH = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, testH));
        float factorTimingH = tempFactorCurveH.Evaluate(normAngle);

        tempFactorCurveV = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, testV));
        float factorTimingV = tempFactorCurveV.Evaluate(normAngle);

        // The public curves are copied into new curves before evaluation, so the inspector curves
        // are only read.
        AnimationCurve bodyCurve = new AnimationCurve();
        foreach (Keyframe key in bodyFactorCurve.keys)
        {
            bodyCurve.AddKey(key);
        }

        AnimationCurve headCurve = new AnimationCurve();
        foreach (Keyframe key in headFactorCurve.keys)
        {
            headCurve.AddKey(key);
        }

        float bodyFactorT = bodyCurve.Evaluate(normAngle);
        float headFactorT = headCurve.Evaluate(normAngle);

        if (plane == EyePlane.HORIZONTAL)
        {
            foreach (Transform currentTrs in trs)
            {
                // The angle is measured again from the head helper for each transform, so if
                // turning the body bone moved headDud, the skull base step uses the updated angle.
                float currentAngle = GetPlaneAngleToPosition(headDudTrs, targetPos, EyePlane.HORIZONTAL);
                if (currentAngle < angleOffsetRangeH[0])
                {
                    currentAngle = angleOffsetRangeH[0];
                }
                if (currentAngle > angleOffsetRangeH[1])
                {
                    currentAngle = angleOffsetRangeH[1];
                }
                float magnitude = Mathf.Abs(currentAngle);
                float sign = (currentAngle >= 0.0f) ? 1.0f : -1.0f;
                magnitude = magnitude * ((sign == 1.0f) ? angleOffsetFactorH[1] : angleOffsetFactorH[0]);

                if (currentTrs == skullBaseTransform)
                {
                    // Example: a head angle of 20 scales to 16 with factor 0.8; with t 0.5 the
                    // skull base turns 4.02 × 0.13 × 1.11 × 16, about 9.3 degrees about the root's
                    // up axis.
                    currentTrs.RotateAround(currentTrs.position, this.transform.up, headFactor * headFactorT * factorTimingH * magnitude * sign);
                }
                else if (currentTrs == bodyTrs)
                {
                    currentTrs.RotateAround(currentTrs.position, this.transform.up, bodyFactor * bodyFactorT * factorTimingH * magnitude * sign);
                }
            }
        }
        else if (plane == EyePlane.VERTICAL)
        {
            foreach (Transform currentTrs in trs)
            {
                // Converts bodyDud's current world height above the root into local units, then
                // resets its local x and z to zero while keeping that height.
                float dist = bodyDudTrs.position.y - this.transform.position.y;
                float locRelPos = dist / this.transform.localScale.y;

                bodyDudTrs.localPosition = new Vector3(0, locRelPos, 0);

                float currentAngle = GetPlaneAngleToPosition(headDudTrs, targetPos, EyePlane.VERTICAL);

                if (currentAngle < angleOffsetRangeV[0])
                {
                    currentAngle = angleOffsetRangeV[0];
                }
                if (currentAngle > angleOffsetRangeV[1])
                {
                    currentAngle = angleOffsetRangeV[1];
                }



                float magnitude = Mathf.Abs(currentAngle);
                float sign = (currentAngle >= 0.0f) ? 1.0f : -1.0f;
                magnitude = magnitude * ((sign == 1.0f) ? angleOffsetFactorV[1] : angleOffsetFactorV[0]);


                if (currentTrs == skullBaseTransform)
                {
                    // Only the skull base pitches. The sign is negated because in Unity a positive
                    // turn about the right axis pitches forward downward, while a positive angle
                    // here means the target is above.
                    currentTrs.RotateAround(currentTrs.position, currentTrs.right, factorTimingV * magnitude * -sign);
                }
            }
        }

        debugString += "\n";
        debugString += "a   = " + angleToTargetHorizontal + "\n";
        debugString += "t   = " + normAngle + "\n";
        debugString += "ftv = " + factorTimingV + "\n";
        debugString += "fth = " + factorTimingH + "\n";
    }

    /// <summary>
    /// Resets both eyes to their rest pitch plus 5.25 degrees, which makes 10.65 degrees above the
    /// captured bind pitch with the default eyeVerticalOffsetAngle. It then runs two
    /// horizontal-then-vertical passes of ApplyBodyLookAt, so the second pass adds a step based on
    /// what the first left, and aims both eyes. It always returns false.
    /// </summary>
    bool EyeLookAt(Vector3 targetPos)
    {
        FindEyeGroupTransform();

        // Toggling doForceMoveCamera either way puts the main camera at a fixed pose once.
        if (doForceMoveCamera != prevDoForceMoveCamera)
        {
            Camera.main.transform.position = new Vector3(4.885794f, 1.964974f, 0.06822346f);
            Camera.main.transform.localEulerAngles = new Vector3(11.149f, 269.2006f, 8.701991e-07f);
            prevDoForceMoveCamera = doForceMoveCamera;
        }

        leftEyeTransform.localEulerAngles = new Vector3(leftEyeStartRotationAngles.x + 5.25f, leftEyeStartRotationAngles.y, leftEyeStartRotationAngles.z);
        rightEyeTransform.localEulerAngles = new Vector3(rightEyeStartRotationAngles.x + 5.25f, rightEyeStartRotationAngles.y, rightEyeStartRotationAngles.z);

        debugString = "DEBUG\n";

        // Local eye positions are saved before the body and eye rotations and written back at the
        // end, so the eye bones end at the positions they had on entry.
        Vector3 leftEyeOldPos = new Vector3(0, 0, 0);
        Vector3 rightEyeOldPos = new Vector3(0, 0, 0);

        bool leftEyeOldPosEnabled = false;

        if (leftEyeTransform != null)
        {
            leftEyeOldPos = leftEyeTransform.localPosition;
            rightEyeOldPos = rightEyeTransform.localPosition;
            leftEyeOldPosEnabled = true;
        }


        ApplyBodyLookAt(targetPos, EyePlane.HORIZONTAL);
        ApplyBodyLookAt(targetPos, EyePlane.VERTICAL);

        ApplyBodyLookAt(targetPos, EyePlane.HORIZONTAL);
        ApplyBodyLookAt(targetPos, EyePlane.VERTICAL);

        // Both eyes aim from the same midpoint, so they receive the same look direction instead of
        // converging on the target.
        Vector3 averageEyeTransformPos = (leftEyeTransform.position + rightEyeTransform.position) / 2.0f;
        ApplyEyeLookAt(leftEyeTransform, leftEyeStartRotationAngles, averageEyeTransformPos, targetPos);
        ApplyEyeLookAt(rightEyeTransform, rightEyeStartRotationAngles, averageEyeTransformPos, targetPos);

        if (leftEyeOldPosEnabled)
        {
            leftEyeTransform.localPosition = leftEyeOldPos;
            rightEyeTransform.localPosition = rightEyeOldPos;
        }

        return false;
    }

    /// <summary>
    /// Aims an eye by briefly placing it at the shared point, calling LookAt and reading its local
    /// Euler angles, then putting it back. It clamps pitch to EyesVerticalRange and the y and z
    /// angles to EyesHorizontalRange around the rest angles, then adds the saccade offsets.
    /// </summary>
    void ApplyEyeLookAt(Transform eyeTrs, Vector3 startLocalEulerAngles, Vector3 offsettedPos, Vector3 targetPos)
    {
        Vector3 eyePos = eyeTrs.position;
        eyeTrs.position = offsettedPos;
        eyeTrs.LookAt(targetPos);
        Vector3 angles = eyeTrs.localEulerAngles;
        eyeTrs.position = eyePos;

        // Euler angles above 180 are shifted into the negative range before clamping, so the clamp
        // works on -180..180 around the rest angle, which is shifted the same way. For example 350
        // becomes -10 for the clamp and is then restored.
        startLocalEulerAngles = new Vector3(Mathf.DeltaAngle(0, startLocalEulerAngles.x), Mathf.DeltaAngle(0, startLocalEulerAngles.y), Mathf.DeltaAngle(0, startLocalEulerAngles.z));
        float wrapOffset = (angles.x > 180) ? 360 : 0;
        angles.x -= wrapOffset;
        angles.x = Mathf.Clamp(angles.x, startLocalEulerAngles.x - EyesVerticalRange, startLocalEulerAngles.x + EyesVerticalRange);
        angles.x += wrapOffset;

        wrapOffset = (angles.y > 180) ? 360 : 0;
        angles.y -= wrapOffset;
        angles.y = Mathf.Clamp(angles.y, startLocalEulerAngles.y - EyesHorizontalRange, startLocalEulerAngles.y + EyesHorizontalRange);
        angles.y += wrapOffset;

        wrapOffset = (angles.z > 180) ? 360 : 0;
        angles.z -= wrapOffset;
        angles.z = Mathf.Clamp(angles.z, startLocalEulerAngles.z - EyesHorizontalRange, startLocalEulerAngles.z + EyesHorizontalRange);
        angles.z += wrapOffset;

        if (applySaccades)
        {
            angles.x += saccadeVAngle;
            angles.y += saccadeHAngle;
        }

        eyeTrs.localEulerAngles = angles;
    }

    /// <summary>
    /// Computes eye yaw and pitch in root space with asin and wraps them into 0–360. Yaw beyond
    /// EyesHorizontalRange goes to the neck up to NeckHorizontalRange and then to the backbone,
    /// capped at 45. Example: yaw 90 with range 20 gives neck 70, over 50, so backbone 20, neck 50,
    /// eye 20. It always returns false.
    /// </summary>
    bool EyeLookAtOld(string lEyeBone, Vector3 position, bool applyBody)
    {
        Transform eyeGrpTrs = FindEyeGroupTransform();

        if (eyeGrpTrs == null)
        {
            return false;
        }

        Vector3 direction = position - eyeGrpTrs.position;

        // find out the angles
        direction.Normalize();
        Vector3 eyeForward = this.transform.InverseTransformDirection(direction);

        float y_angle = Mathf.Asin(eyeForward.x);
        y_angle *= Mathf.Rad2Deg;

        float x_angle = Mathf.Asin(eyeForward.y);
        // The pitch is negated, so looking up gives a negative value that is wrapped to just below
        // 360.
        x_angle *= -Mathf.Rad2Deg;

        if (eyeForward.z < 0.0f)
        {
            y_angle = 180.0f - y_angle;
        }

        if (y_angle < 0.0f)
        {
            y_angle += 360.0f;
        }

        if (x_angle < 0.0f)
        {
            x_angle += 360.0f;
        }

        // eyball clamping

        float eyeHorizontalRange = EyesHorizontalRange;

        float neckHorizontalRotation = 0.0f;
        float backboneHorizontalRotation = 0.0f;

        if (y_angle >= eyeHorizontalRange)
        {
            if (y_angle < 180.0f)
            {
                neckHorizontalRotation = y_angle - eyeHorizontalRange;

                if (neckHorizontalRotation > NeckHorizontalRange)
                {
                    backboneHorizontalRotation = Math.Min((neckHorizontalRotation - NeckHorizontalRange), 45.0f);
                    neckHorizontalRotation = NeckHorizontalRange;
                }

                y_angle = eyeHorizontalRange;
            }
            else if (y_angle < (360.0f - eyeHorizontalRange))
            {
                // On the other side the values stay wrapped: yaw 300 gives neck 360 - (360 - 300 -
                // 20) = 320, within the 310 limit, and the eye is set to 340.
                neckHorizontalRotation = (360.0f - (360.0f - y_angle - eyeHorizontalRange));

                if (neckHorizontalRotation < (360.0f - NeckHorizontalRange))
                {
                    backboneHorizontalRotation = (360.0f - Math.Min(((360.0f - neckHorizontalRotation) - NeckHorizontalRange), 45.0f));
                    neckHorizontalRotation = (360.0f - NeckHorizontalRange);
                }

                y_angle = 360.0f - eyeHorizontalRange;
            }
        }

        float eyeVerticalRange = EyesVerticalRange;

        float neckVerticalRotation = 0.0f;

        if (x_angle < 180.0f)
        {
            if (x_angle >= eyeVerticalRange)
            {
                neckVerticalRotation = Math.Min(x_angle - eyeVerticalRange, NeckDownRange);
                x_angle = eyeVerticalRange;
            }
        }
        else
        {
            // Upward looks are halved first: looking up 20 degrees gives x_angle 340, offset 10
            // and eye pitch 350. Because 350 is below 352.5, the neck takes 360 - min(20 - 7.5,
            // 35) = 347.5 and the eye stops at 352.5.
            float offset = (360.0f - x_angle) / 2.0f;
            x_angle = 360.0f - offset;

            if (x_angle < (360.0f - eyeVerticalRange / 2.0f))
            {
                neckVerticalRotation = 360.0f - Math.Min(2.0f * offset - (eyeVerticalRange / 2.0f), NeckUpRange);
                x_angle = (360.0f - eyeVerticalRange / 2.0f);
            }
            else
            {
                neckVerticalRotation = (360.0f - Math.Min(offset, NeckUpRange));
            }
        }

        if (applyBody)
        {
            if (neckHorizontalRotation != 0.0f || neckVerticalRotation != 0.0f)
            {
                if (backboneHorizontalRotation != 0.0f)
                {
                    // The backbone turn is applied to the bone named by FaceBlender.bodyBase, and
                    // the neck turns are applied to the eye group's parent, about the root's axes.
                    Transform L5 = this.transform.Find(FaceBlender.bodyBase);
                    L5.RotateAround(L5.position, this.transform.up, backboneHorizontalRotation);
                }

                Transform neckTrs = eyeGrpTrs.parent;
                neckTrs.RotateAround(neckTrs.position, this.transform.right, neckVerticalRotation);
                neckTrs.RotateAround(neckTrs.position, this.transform.up, neckHorizontalRotation);
            }
        }

        leftEyeTransform.localEulerAngles = new Vector3(x_angle + leftEyeStartRotationAngles.x + saccadeVAngle, y_angle + leftEyeStartRotationAngles.y + saccadeHAngle, leftEyeStartRotationAngles.z);
        rightEyeTransform.localEulerAngles = new Vector3(x_angle + leftEyeStartRotationAngles.x + saccadeVAngle, y_angle + leftEyeStartRotationAngles.y + saccadeHAngle, leftEyeStartRotationAngles.z);

        return false;
    }


    // ============================================================================================================
    // EMOTIONAL STATE

    public void ApplyMoodValues(string mood)
    {

        // Blink
        blinkTime = 6.5f;
        blinkDeviation = 4.0f;
        blinkDuration = 0.15f;
        blinkActivation = 0.05f;


        if (mood == "anger" || mood == "fear")
        {
            blinkTime = 2.0f;
            blinkDeviation = 1.0f;
        }
        else if (mood == "surprise")
        {
            blinkTime = 4.5f;
            blinkDeviation = 3.0f;
        }
        else if (mood == "sadness")
        {
            blinkDuration = 0.225f;
            blinkActivation = 0.075f;
        }


        // Saccade
        if (mood == "anger" || mood == "fear" || mood == "surprise")
        {
            saccadeVerticalDeviation = 1.0f;
            saccadeHorizontalDeviation = 6.0f;
            saccadeIntensityDelayFactor = 0.05f;
            saccadeBaseDelayMean = 0.5f;
            saccadeBaseDelayDeviation = 0.25f;
        }
        else
        {
            saccadeVerticalDeviation = 1.0f;
            saccadeHorizontalDeviation = 4.0f;
            saccadeIntensityDelayFactor = 0.1f;
            saccadeBaseDelayMean = 1.0f;
            saccadeBaseDelayDeviation = 0.5f;
        }

        // The blink and saccade timers are restarted so the new timing applies at once instead of
        // after the current delay runs out; a pending look-at re-enable is kept.
        if (blinkCall != null)
        {
            // The cancelled calls are not set to null because EnqueueBlink and RandomizeSaccade
            // overwrite both references right below.
            blinkCall.Cancel();
        }
        if (saccadeCall != null)
        {
            saccadeCall.Cancel();
        }
        EnqueueBlink();
        RandomizeSaccade();
    }
}
