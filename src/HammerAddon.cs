/*
 * Drives a hammer transform from a trigger transform's rotation each frame for single-action style
 * firing. LateUpdate reads the trigger's angle on one local axis and turns it into a 0–1 pull.
 * While the sear is set, the hammer is cocked back in step with that pull. Crossing FireThreshold
 * latches _hasStruck and drives the hammer toward HammerRest; the latch clears only once the pull
 * falls to ResetThreshold. GetAngle and SetAngle read and write one Euler component, and
 * NormalizeAngle keeps angles in the -180 to 180 range.
 */
using UnityEngine;

public class HammerAddon : MonoBehaviour
{
    public enum Axis { X, Y, Z }

    [Header("Trigger Settings")]
    [Tooltip("The transform representing the trigger.")]
    public Transform Trigger;
    [Header("Hammer Settings")]
    [Tooltip("The transform representing the hammer.")]
    public Transform Hammer;
    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("The local rotation axis of the trigger.")]
    public Axis TriggerAxis = Axis.X;
    [Tooltip("The resting unpulled angle of the trigger.")]
    public float TriggerRest = 0f;
    [Tooltip("The fully pulled angle of the trigger.")]
    public float TriggerPulled = 15f;
    [Tooltip("Normalized trigger pull (0 to 1) at which the hammer drops to strike.")]
    [Range(0.5f, 1.0f)]
    public float FireThreshold = 0.95f;
    [Tooltip("Normalized trigger pull (0 to 1) below which the sear resets for the next shot.")]
    [Range(0f, 0.5f)]
    public float ResetThreshold = 0.1f;

    [Tooltip("The local rotation axis of the hammer.")]
    public Axis HammerAxis = Axis.X;
    [Tooltip("The resting forward or struck angle of the hammer.")]
    public float HammerRest = 0f;
    [Tooltip("The cocked rearward angle of the hammer.")]
    public float HammerCocked = 45f;
    [Tooltip("Speed at which the hammer snaps forward to strike.")]
    public float StrikeSpeed = 80f;

    /// <summary>
    /// Latched at FireThreshold and cleared at ResetThreshold. The ranges keep FireThreshold at 0.5
    /// or above and ResetThreshold at 0.5 or below, so a pull hovering near full cannot relatch
    /// without a release.
    /// </summary>
    private bool _hasStruck = false;
    /// <summary>
    /// Hammer position as a fraction, where 0 is HammerRest and 1 is HammerCocked. It persists
    /// between frames so MoveTowards can step it toward 0 over several frames.
    /// </summary>
    private float _currentHammerT = 0f;

    public void LateUpdate()
    {
        if (Trigger == null || Hammer == null)
            return;

        // Normalize trigger angle between rest and pulled limits
        float currentAngle = NormalizeAngle(GetAngle(Trigger, TriggerAxis));
        // localEulerAngles gives 0 to 360, so a trigger tipped 5 degrees back reads 355.
        // Normalizing both it and the limits makes it -5, which the clamp then turns into a pull
        // of 0.
        float rest = NormalizeAngle(TriggerRest);
        float pulled = NormalizeAngle(TriggerPulled);

        // Avoid division by zero if rest and pulled angles are identical
        float normalizedPull = 0f;
        if (Mathf.Abs(pulled - rest) > 0.001f)
        {
            // Example with rest 0 and pulled 15: a trigger at 12 degrees gives 0.8, which is below
            // FireThreshold and so cocks the hammer to Lerp(0, 45, 0.8) = 36 degrees.
            normalizedPull = Mathf.Clamp01(Mathf.InverseLerp(rest, pulled, currentAngle));
        }

        if (_hasStruck)
        {
            // Smoothly interpolate the hammer back to rest
            _currentHammerT = Mathf.MoveTowards(_currentHammerT, 0f, StrikeSpeed * Time.deltaTime);

            // Reset firing lock once trigger is released past the reset threshold
            if (normalizedPull <= ResetThreshold)
            {
                _hasStruck = false;
                if (EnableDebugLogging)
                    Debug.Log("[HammerAddon] Sear reset.");
            }
        }
        else
        {
            // Revolvers/SA pistols strike on commit point
            if (normalizedPull >= FireThreshold)
            {
                _hasStruck = true;
                // The hammer starts its strike toward HammerRest at StrikeSpeed and sits there until
                // the sear resets. After the reset it follows the current pull again.
                _currentHammerT = Mathf.MoveTowards(_currentHammerT, 0f, StrikeSpeed * Time.deltaTime);

                if (EnableDebugLogging)
                    Debug.Log("[HammerAddon] Hammer struck forward.");
            }
            else
            {
                // Synchronize hammer cocked position with trigger pull
                _currentHammerT = normalizedPull;
            }
        }

        // StrikeSpeed is in units of t per second. At 80 and a 0.011 s frame the hammer covers
        // 0.88 of its travel per frame, so from full cock it reaches rest in two frames.
        float hammerAngle = Mathf.Lerp(HammerRest, HammerCocked, _currentHammerT);
        SetAngle(Hammer, hammerAngle, HammerAxis);
    }

    private float GetAngle(Transform target, Axis axis)
    {
        Vector3 euler = target.localEulerAngles;
        return axis == Axis.X ? euler.x : (axis == Axis.Y ? euler.y : euler.z);
    }

    private void SetAngle(Transform target, float angle, Axis axis)
    {
        // Only the chosen component is replaced; the other two are read back and written
        // unchanged.
        Vector3 euler = target.localEulerAngles;
        if (axis == Axis.X) euler.x = angle;
        else if (axis == Axis.Y) euler.y = angle;
        else if (axis == Axis.Z) euler.z = angle;
        target.localEulerAngles = euler;
    }

    /// <summary>
    /// Example: 355 becomes -5 and 540 becomes 180; values already within -180 to 180 pass through
    /// untouched.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        while (angle > 180f) angle -= 360f;
        while (angle < -180f) angle += 360f;
        return angle;
    }
}
