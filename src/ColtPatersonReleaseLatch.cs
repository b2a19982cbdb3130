/*
 * Latch that the user toggles by interacting with it; it decides whether the barrel may be
 * removed. SetLatchState records the state, plays the matching sound and notifies the revolver.
 * Separately, FVRUpdate moves the latch visual toward ValueOpen or ValueClosed at MoveSpeed each
 * frame. The barrel reads IsLocked to block grabbing and docking.
 */
using UnityEngine;
using FistVR;

public class ColtPatersonReleaseLatch : FVRInteractiveObject
{
	[Tooltip("The main ColtPatersonRevolver this latch is attached to.")]
	public ColtPatersonRevolver Revolver;

	[Tooltip("The transform representing the wedge/latch that moves.")]
	public Transform LatchTransform;

	[Tooltip("Audio played when the latch is opened/unlocked.")]
	public AudioEvent LatchOpenAudio;

	[Tooltip("Audio played when the latch is closed/locked.")]
	public AudioEvent LatchCloseAudio;

	private ColtPatersonRevolver m_revolver;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Tooltip("Interpolation style for the latch movement.")]
	public FVRPhysicalObject.InterpStyle InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

	[Tooltip("Movement axis for the latch.")]
	public FVRPhysicalObject.Axis MovementAxis = FVRPhysicalObject.Axis.X;

	[Tooltip("Position or Euler angle value when the latch is locked shut.")]
	public float ValueClosed = 0f;

	[Tooltip("Position or Euler angle value when the latch is unlocked.")]
	public float ValueOpen = 45f;

	[Tooltip("Speed in units/degrees per second at which the latch moves.")]
	public float MoveSpeed = 360f;

	/// <summary>
	/// Starts locked, matching Awake, which places the visual at ValueClosed.
	/// </summary>
	private bool m_isLocked = true;
	private float m_currentInterp = 0f;

	public bool IsLocked { get { return m_isLocked; } }

	public override void Awake()
	{
		base.Awake();
		if (Revolver != null)
		{
			m_revolver = Revolver;
		}
		else
		{
			m_revolver = GetComponentInParent<ColtPatersonRevolver>();
		}

		if (LatchTransform == null)
		{
			LatchTransform = transform;
		}

		m_currentInterp = ValueClosed;
		ApplyLatchTransform(m_currentInterp);
	}

	public override void SimpleInteraction(FVRViveHand hand)
	{
		base.SimpleInteraction(hand);
		ToggleLatch();
	}

	public void ToggleLatch()
	{
		SetLatchState(!m_isLocked);
	}

	/// <summary>
	/// The sound and revolver notification also fire when the state passed in equals the current
	/// one.
	/// </summary>
	public void SetLatchState(bool locked)
	{
		m_isLocked = locked;

		if (m_isLocked)
		{
			if (LatchCloseAudio != null)
			{
				SM.PlayGenericSound(LatchCloseAudio, transform.position);
			}
			if (EnableDebugLogging) Debug.Log("[ColtPatersonReleaseLatch] Latch locked shut.");
		}
		else
		{
			if (LatchOpenAudio != null)
			{
				SM.PlayGenericSound(LatchOpenAudio, transform.position);
			}
			if (EnableDebugLogging) Debug.Log("[ColtPatersonReleaseLatch] Latch unlocked open.");
		}

		if (m_revolver != null)
		{
			m_revolver.OnLatchStateChanged(m_isLocked);
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		// The latch targets ValueOpen when unlocked and ValueClosed when locked.
		float target = !m_isLocked ? ValueOpen : ValueClosed;

		if (Mathf.Abs(m_currentInterp - target) > 0.001f)
		{
			// Example: with MoveSpeed 360 at 90 frames per second, each step is 4 units, so going
			// from 0 to 45 takes about 12 frames. MoveTowards never passes the target, and the
			// 0.001 tolerance stops updates once it is reached.
			m_currentInterp = Mathf.MoveTowards(m_currentInterp, target, Time.deltaTime * MoveSpeed);
			ApplyLatchTransform(m_currentInterp);
		}
	}

	/// <summary>
	/// Writes val into a single axis of the local Euler angles or local position and keeps the
	/// other two axes as they are.
	/// </summary>
	private void ApplyLatchTransform(float val)
	{
		if (LatchTransform == null) return;

		if (InterpStyle == FVRPhysicalObject.InterpStyle.Rotation)
		{
			Vector3 localRot = LatchTransform.localEulerAngles;
			if (MovementAxis == FVRPhysicalObject.Axis.X)
				localRot.x = val;
			else if (MovementAxis == FVRPhysicalObject.Axis.Y)
				localRot.y = val;
			else
				localRot.z = val;

			LatchTransform.localEulerAngles = localRot;
		}
		else
		{
			Vector3 localPos = LatchTransform.localPosition;
			if (MovementAxis == FVRPhysicalObject.Axis.X)
				localPos.x = val;
			else if (MovementAxis == FVRPhysicalObject.Axis.Y)
				localPos.y = val;
			else
				localPos.z = val;

			LatchTransform.localPosition = localPos;
		}
	}
}
