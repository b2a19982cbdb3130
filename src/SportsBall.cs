/*
 * Gives a held and thrown physics object ball-like behaviour: each physics step compares the
 * current held state with the previous one, and on release it can start a football spiral. While
 * spiraling, each step keeps only the spin about the ball's long axis and turns that axis toward
 * the flight direction. Fast hands entering the trigger reflect the ball along the hand's motion.
 * Solid collisions can end the spiral and then go through shared audio gating: a per-frame flag
 * and a cooldown timer, both handled in Update. A loud enough impact can also raise an
 * AI-perceivable sound.
 */
using FistVR;
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Adds realistic sports ball physics and impact audio to an FVRPhysicalObject.
/// Attach this script directly to the ball's root GameObject alongside its FVRPhysicalObject and Rigidbody.
/// </summary>
public class SportsBall : MonoBehaviour
{
    [Header("Impact Audio")]
    [Tooltip("H3VR AudioEvent played when this ball impacts a surface or is slapped by a hand.")]
    public AudioEvent ImpactAudioEvent;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Minimum collision relative velocity (m/s) required to trigger impact audio.")]
    public float MinImpactVelocity = 0.35f;

    [Tooltip("Minimum delay in seconds between impact sound triggers.")]
    public float AudioCooldown = 0.08f;

    [Tooltip("Maximum distance from the player's head in meters at which impact sounds will play.")]
    public float DistLimit = 25f;

    [Tooltip("If true, plays impact audio when colliding with dynamic Rigidbodies.")]
    public bool SoundOnRB = true;

    [Tooltip("If true, plays impact audio when colliding with static environment colliders.")]
    public bool SoundOnNonRb = true;

    [Tooltip("Rigidbodies to ignore for impact audio.")]
    public List<Rigidbody> IgnoreRBs = new List<Rigidbody>();

    [Header("Sonic Event (AI Hearing)")]
    [Tooltip("If true, alerts nearby Sosigs when the ball makes a loud impact.")]
    public bool CausesSonicEventOnSoundPlay = false;

    [Tooltip("Base loudness value used when emitting an AI-perceivable sound.")]
    public float BaseLoudness = 1f;

    [Tooltip("Multiplier applied to collision speed when calculating AI-perceivable loudness.")]
    public float LoudnessVelocityMult = 1f;

    [Tooltip("Maximum loudness cap for AI-perceivable impact sounds.")]
    public float MaxLoudness = 10f;

    [Header("Football Spiral Aerodynamics")]
    [Tooltip("Enable for oblong balls such as an American football to spin in a tight spiral and align nose-first in flight.")]
    public bool EnableSpiralThrow = false;

    [Tooltip("Local-space axis pointing from tip to tip along the football's length (e.g. 0,0,1 for +Z or 0,1,0 for +Y).")]
    public Vector3 LocalSpiralAxis = Vector3.forward;

    [Tooltip("Reverses the axial spin direction (left-handed vs right-handed spiral).")]
    public bool InvertSpinDirection = false;

    [Tooltip("Minimum linear throw speed (m/s) required on release to engage spiral stabilization.")]
    public float MinSpiralSpeed = 3.5f;

    [Tooltip("Minimum flight speed (m/s) below which aerodynamic alignment disengages.")]
    public float MinAeroAlignSpeed = 1.5f;

    [Tooltip("Axial spin speed in radians/sec per m/s of release velocity.")]
    public float SpiralSpinMultiplier = 3.5f;

    [Tooltip("Strength of aerodynamic torque steering the nose toward the flight trajectory.")]
    public float AeroAlignmentStrength = 10f;

    [Tooltip("Grace period in seconds after release before collisions cancel spiral stabilization.")]
    public float SpiralReleaseGraceTime = 0.08f;

    [Header("Hand Bounce / Dribbling")]
    [Tooltip("If true, fast hand movements entering the ball's collider bounce the ball away in the hand's velocity direction.")]
    public bool AllowHandBounce = true;

    [Tooltip("If true, only hands not currently holding another object can bounce this ball.")]
    public bool RequireEmptyHandForBounce = true;

    [Tooltip("If true, suppresses hand bouncing while the player is holding the grab input so catching works normally.")]
    public bool IgnoreBounceWhenGrabbing = true;

    [Tooltip("Minimum hand linear speed (m/s) required to slap or dribble the ball.")]
    public float MinHandBounceSpeed = 1.25f;

    [Tooltip("Elasticity of the hand slap (0 = matches hand speed, 0.85 = lively dribble rebound).")]
    public float HandBounceRestitution = 0.85f;

    [Tooltip("Multiplier applied to the hand bounce impulse.")]
    public float HandBounceVelocityMult = 1f;

    [Tooltip("Maximum resulting ball speed (m/s) allowed from a hand bounce.")]
    public float MaxHandBounceSpeed = 18f;

    [Tooltip("Minimum delay in seconds between consecutive hand bounces.")]
    public float HandBounceCooldown = 0.12f;

    [Tooltip("Grace period in seconds after releasing the ball before the same hand can bounce it again.")]
    public float HandBounceReleaseGraceTime = 0.18f;

    [Tooltip("If true, plays ImpactAudioEvent when slapped or dribbled by a hand.")]
    public bool PlayAudioOnHandBounce = true;

    /// <summary>
    /// Set in Awake. While it is null, FixedUpdate and every physics callback return early, so the
    /// ball does nothing.
    /// </summary>
    private FVRPhysicalObject m_physObj;
    private Rigidbody m_rb;
    /// <summary>
    /// Held state from the previous FixedUpdate; a change from true to false is how a release is
    /// detected.
    /// </summary>
    private bool m_wasHeld = false;
    private float m_audioCooldownTimer = 0f;
    private float m_handBounceCooldownTimer = 0f;
    /// <summary>
    /// Shared by hand-bounce audio and collision audio. It is cleared in Update, so it limits
    /// sounds per rendered frame, not per physics step.
    /// </summary>
    private bool m_hasPlayedAudioThisFrame = false;

    private bool m_isSpiraling = false;
    /// <summary>
    /// Either +1 or -1: which tip of the spiral axis leads the flight, chosen at release.
    /// </summary>
    private float m_spiralSign = 1f;
    private Vector3 m_normalizedSpiralAxis = Vector3.forward;
    /// <summary>
    /// Written on release and read by two grace windows: spiral cancellation on collision and hand
    /// bounce by the releasing hand.
    /// </summary>
    private float m_releaseTime = 0f;
    private FVRViveHand m_lastHeldHand = null;

    /// <summary>
    /// Keeps its initial value until the ball has been held with a player body present; after that
    /// it holds the player's IFF, which sonic events report.
    /// </summary>
    private int m_iffForSonicEvent = -3;

    private void Awake()
    {
        m_physObj = GetComponent<FVRPhysicalObject>();
        if (m_physObj == null)
        {
            Debug.LogError("[SportsBall] Missing FVRPhysicalObject component on " + gameObject.name);
        }

        // A near-zero axis has no usable direction, so +Z is used instead. HandleThrowRelease
        // repeats this so that edits made at runtime take effect.
        m_normalizedSpiralAxis = LocalSpiralAxis.sqrMagnitude > 0.0001f ? LocalSpiralAxis.normalized : Vector3.forward;
    }

    private void Start()
    {
        if (m_physObj != null)
        {
            m_rb = m_physObj.RootRigidbody;

            // Checked only once, in Start, and only when spiral throwing is enabled.
            if (EnableSpiralThrow && m_physObj.MP != null && m_physObj.MP.IsLongThrowable)
            {
                m_physObj.MP.IsLongThrowable = false;
                if (EnableDebugLogging)
                {
                    Debug.LogWarning("[SportsBall] Disabled MP.IsLongThrowable on " + gameObject.name + " because it overrides spiral spin and flips orientation.");
                }
            }
        }

        // Falls back to a Rigidbody on this GameObject when the physical object reports no root
        // rigidbody.
        if (m_rb == null)
        {
            m_rb = GetComponent<Rigidbody>();
        }

        if (m_rb == null)
        {
            Debug.LogError("[SportsBall] Missing Rigidbody component on " + gameObject.name);
        }
    }

    private void Update()
    {
        // The timers may go slightly below zero. The checks use > 0 and <= 0, so that is harmless.
        if (m_audioCooldownTimer > 0f)
        {
            m_audioCooldownTimer -= Time.deltaTime;
        }

        if (m_handBounceCooldownTimer > 0f)
        {
            m_handBounceCooldownTimer -= Time.deltaTime;
        }

        m_hasPlayedAudioThisFrame = false;
    }

    private void FixedUpdate()
    {
        if (m_physObj == null)
        {
            return;
        }

        if (m_rb == null)
        {
            // Retries the lookup on every physics step until a rigidbody is found.
            m_rb = m_physObj.RootRigidbody;
            if (m_rb == null) m_rb = GetComponent<Rigidbody>();
            if (m_rb == null) return;
        }

        bool isHeld = m_physObj.IsHeld;

        if (isHeld)
        {
            // Holding always cancels a spiral. The holding hand is remembered so the hand-bounce
            // grace window can recognise it after release.
            m_isSpiraling = false;
            m_lastHeldHand = m_physObj.m_hand;

            if (GM.CurrentPlayerBody != null)
            {
                // Captured while held, so impacts after a throw are attributed to the player who
                // threw the ball.
                m_iffForSonicEvent = GM.CurrentPlayerBody.GetPlayerIFF();
            }
        }
        else if (m_wasHeld)
        {
            // Runs only on the single step where the held state changes from true to false.
            m_releaseTime = Time.time;
            HandleThrowRelease();
        }

        m_wasHeld = isHeld;

        if (m_isSpiraling)
        {
            UpdateSpiralFlight();
        }
    }

    private void HandleThrowRelease()
    {
        // A ball stored in a quickbelt slot or made kinematic is not a throw, so it gets no spin.
        if (!EnableSpiralThrow || m_physObj.QuickbeltSlot != null || m_rb.isKinematic)
        {
            return;
        }

        float speed = m_rb.velocity.magnitude;
        if (speed < MinSpiralSpeed)
        {
            return;
        }

        m_normalizedSpiralAxis = LocalSpiralAxis.sqrMagnitude > 0.0001f ? LocalSpiralAxis.normalized : Vector3.forward;
        Vector3 worldSpiralAxis = transform.TransformDirection(m_normalizedSpiralAxis);
        Vector3 velDir = m_rb.velocity.normalized;

        // Chooses the tip that already points along the velocity. If the local axis points
        // backward, the dot product is below zero, the sign is -1, and the rear tip becomes the
        // nose without rotating the ball.
        m_spiralSign = Vector3.Dot(worldSpiralAxis, velDir) >= 0f ? 1f : -1f;

        Vector3 signedWorldSpiralAxis = worldSpiralAxis * m_spiralSign;
        float directionMult = InvertSpinDirection ? -1f : 1f;
        // Replaces the angular velocity from the throw entirely. For example, 10 m/s × 3.5 gives
        // 35 rad/s about the leading axis, or the reverse direction if inverted.
        m_rb.angularVelocity = signedWorldSpiralAxis * (speed * SpiralSpinMultiplier * directionMult);

        m_isSpiraling = true;

        if (EnableDebugLogging)
        {
            Debug.Log("[SportsBall] Spiral throw engaged on " + gameObject.name + " at speed " + speed.ToString("F2"));
        }
    }

    private void UpdateSpiralFlight()
    {
        // Once any of these conditions fails, the spiral ends for good; only a new release can
        // start it again.
        if (m_physObj.QuickbeltSlot != null || m_rb.isKinematic || m_rb.velocity.magnitude < MinAeroAlignSpeed)
        {
            m_isSpiraling = false;
            return;
        }

        Vector3 velDir = m_rb.velocity.normalized;
        Vector3 worldSpiralAxis = transform.TransformDirection(m_normalizedSpiralAxis * m_spiralSign);

        Quaternion alignmentRotQ = Quaternion.FromToRotation(worldSpiralAxis, velDir);
        float angle;
        Vector3 axis;
        alignmentRotQ.ToAngleAxis(out angle, out axis);

        // ToAngleAxis returns 0–360 degrees, so the angle is folded into the range -180 to 180 so
        // the correction takes the shorter way round.
        if (angle > 180f)
        {
            angle -= 360f;
        }

        Vector3 aeroTorque = Vector3.zero;
        if (Mathf.Abs(angle) > 0.05f && axis.sqrMagnitude > 0.0001f)
        {
            // Added directly as angular velocity, not applied as a force, in proportion to the
            // misalignment. For example, 30° is 0.524 rad, and × 10 gives 5.24 rad/s about the
            // correction axis.
            aeroTorque = axis.normalized * (angle * Mathf.Deg2Rad * AeroAlignmentStrength);
        }

        // Keeps only the spin along the nose axis and drops every other component each step, which
        // damps wobble. The alignment term is then added on top.
        float spinOnAxis = Vector3.Dot(m_rb.angularVelocity, worldSpiralAxis);
        m_rb.angularVelocity = worldSpiralAxis * spinOnAxis + aeroTorque;
    }

    private void OnTriggerEnter(Collider other)
    {
        TryHandBounce(other);
    }

    private void OnTriggerStay(Collider other)
    {
        // Also handled on stay, so a hand already inside the trigger can bounce the ball as soon
        // as the cooldown ends.
        TryHandBounce(other);
    }

    private void TryHandBounce(Collider other)
    {
        if (!AllowHandBounce || m_handBounceCooldownTimer > 0f)
        {
            return;
        }

        if (m_physObj == null || m_rb == null || m_physObj.IsHeld || m_physObj.QuickbeltSlot != null || m_rb.isKinematic)
        {
            return;
        }

        if (other == null)
        {
            return;
        }

        FVRViveHand hand = other.GetComponent<FVRViveHand>();
        if (hand == null)
        {
            // The hand component may sit on a parent of the collider that was touched.
            hand = other.GetComponentInParent<FVRViveHand>();
        }

        if (hand == null || !hand.HasInit)
        {
            return;
        }

        // Avoid accidentally self-bouncing against the hand that just released the ball.
        if (hand == m_lastHeldHand && (Time.time - m_releaseTime) < HandBounceReleaseGraceTime)
        {
            return;
        }

        if (RequireEmptyHandForBounce && hand.CurrentInteractable != null)
        {
            return;
        }

        // Do not auto-bounce while the player is trying to grab the ball normally.
        if (IgnoreBounceWhenGrabbing && hand.Input.IsGrabbing)
        {
            return;
        }

        Vector3 handVel = hand.Input.VelLinearWorld;
        float handSpeed = handVel.magnitude;
        if (handSpeed < MinHandBounceSpeed)
        {
            return;
        }

        // Unit direction of the hand's motion; handSpeed is at least MinHandBounceSpeed, so it is
        // never zero.
        Vector3 hitDir = handVel / handSpeed;

        // Relative velocity of ball with respect to hand in the hit direction.
        Vector3 relVel = m_rb.velocity - handVel;
        // A negative value means the ball moves slower than the hand along that direction, so the
        // hand is catching up with it.
        float normalRelVel = Vector3.Dot(relVel, hitDir);

        // Only respond if the hand is actually driving the ball away.
        if (normalRelVel >= 0f)
        {
            return;
        }

        // Elastic collision response against hand mass.
        Vector3 newBallVel = m_rb.velocity - hitDir * ((1f + HandBounceRestitution) * normalRelVel * HandBounceVelocityMult);

        if (newBallVel.magnitude > MaxHandBounceSpeed)
        {
            // Keeps the direction but limits the speed, so 25 m/s becomes 18 m/s at the default
            // limit.
            newBallVel = newBallVel.normalized * MaxHandBounceSpeed;
        }

        m_rb.velocity = newBallVel;

        m_handBounceCooldownTimer = HandBounceCooldown;
        // A slap always ends any spiral in progress.
        m_isSpiraling = false;

        if (hand.Buzzer != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }

        // Shares the per-frame flag and the audio cooldown with collision audio, but skips the
        // distance and speed checks.
        if (PlayAudioOnHandBounce && !m_hasPlayedAudioThisFrame && m_audioCooldownTimer <= 0f)
        {
            m_hasPlayedAudioThisFrame = true;
            m_audioCooldownTimer = AudioCooldown;

            if (ImpactAudioEvent != null)
            {
                SM.PlayGenericSound(ImpactAudioEvent, transform.position);
            }
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[SportsBall] Hand bounce on " + gameObject.name + " from hand speed " + handSpeed.ToString("F2") + ", new ball speed " + newBallVel.magnitude.ToString("F2"));
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (m_physObj == null || m_rb == null || m_rb.isKinematic || col.collider == null)
        {
            return;
        }

        bool hasRB = col.collider.attachedRigidbody != null;
        // Contacts with ignored bodies neither end the spiral nor make a sound.
        if (hasRB && IgnoreRBs.Contains(col.collider.attachedRigidbody))
        {
            return;
        }

        // The grace period lets contacts at the moment of release, such as the hand or nearby
        // geometry, pass without ending the spiral.
        if (m_isSpiraling && !m_physObj.IsHeld && (Time.time - m_releaseTime) > SpiralReleaseGraceTime)
        {
            m_isSpiraling = false;

            if (EnableDebugLogging)
            {
                Debug.Log("[SportsBall] Spiral ended on collision for " + gameObject.name);
            }
        }

        // Relative speed, so a moving object hitting a ball at rest still counts.
        float impactSpeed = col.relativeVelocity.magnitude;
        ProcessImpactAudio(col, hasRB, impactSpeed);
    }

    private void ProcessImpactAudio(Collision col, bool hasRB, float impactSpeed)
    {
        // The cheapest checks run first. Any check that fails leaves the cooldown untouched, so a
        // quiet contact does not block a loud one that follows.
        if (m_hasPlayedAudioThisFrame || m_audioCooldownTimer > 0f)
        {
            return;
        }

        if (hasRB && !SoundOnRB)
        {
            return;
        }
        if (!hasRB && !SoundOnNonRb)
        {
            return;
        }

        if (impactSpeed < MinImpactVelocity)
        {
            return;
        }

        // With no player body or head, the distance limit is skipped.
        if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
        {
            float dist = Vector3.Distance(transform.position, GM.CurrentPlayerBody.Head.position);
            if (dist > DistLimit)
            {
                return;
            }
        }

        // Set even when no audio event is assigned, so throttling and the sonic event still work
        // without a sound.
        m_hasPlayedAudioThisFrame = true;
        m_audioCooldownTimer = AudioCooldown;

        if (ImpactAudioEvent != null)
        {
            SM.PlayGenericSound(ImpactAudioEvent, transform.position);

            if (EnableDebugLogging)
            {
                Debug.Log("[SportsBall] Played impact audio on " + gameObject.name + " at speed " + impactSpeed.ToString("F2"));
            }
        }

        if (CausesSonicEventOnSoundPlay && GM.CurrentSceneSettings != null)
        {
            // Used when neither the collider nor its rigidbody carries a PMat with a definition.
            MatSoundType matSoundType = default(MatSoundType);

            // Check if the collider or its rigidbody has a PMat (Physical Material) component
            PMat mat = col.collider.transform.GetComponent<PMat>();
            if (mat == null && hasRB)
            {
                mat = col.collider.attachedRigidbody.transform.GetComponent<PMat>();
            }

            if (mat != null && mat.MatDef != null)
            {
                matSoundType = mat.MatDef.SoundType;
            }

            // With the defaults, an impact at 6 m/s gives 1 + 6 = 7, which is under the cap of 10;
            // the result is then scaled by the struck material's multiplier.
            float loudness = Mathf.Clamp(BaseLoudness + (impactSpeed * LoudnessVelocityMult), 0f, MaxLoudness);
            loudness *= SM.GetImpactSoundVolumeMultFromMaterial(matSoundType);

            // The propagation distance equals the loudness, limited to the scene's maximum impact
            // sound distance.
            float propogation = Mathf.Clamp(loudness, 0f, GM.CurrentSceneSettings.MaxImpactSoundEventDistance);

            GM.CurrentSceneSettings.OnPerceiveableSound(loudness, propogation, transform.position, m_iffForSonicEvent, null);
        }
    }
}
