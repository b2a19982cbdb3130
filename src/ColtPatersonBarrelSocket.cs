/*
 * Marks the point where a barrel can dock and holds that socket's docking limits. The barrel reads
 * them through GetRevolver and GetDockPoint. In Awake, the revolver comes from the Revolver field,
 * or else from a parent lookup, and DockPoint falls back to this object's transform.
 */
using UnityEngine;
using FistVR;

public class ColtPatersonBarrelSocket : MonoBehaviour
{
	[Tooltip("The main ColtPatersonRevolver this socket belongs to.")]
	public ColtPatersonRevolver Revolver;

	[Tooltip("The exact transform on the arbor pin used as the socket reference position.")]
	public Transform DockPoint;

	[Tooltip("Sound played when the barrel snaps into this socket.")]
	public AudioEvent DockSound;

	private ColtPatersonRevolver m_revolver;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Tooltip("If true, skips the alignment angle check when inserting the barrel.")]
	public bool IgnoreAlignmentCheck = false;

	[Tooltip("Maximum allowed angle in degrees between barrel forward and BarrelMountPoint forward to allow docking.")]
	public float MaxDockAngle = 45f;

	[Tooltip("Maximum distance in meters between the barrel origin and BarrelMountPoint to allow docking (prevents long suppressors from triggering early).")]
	public float MaxDockDistance = 0.1f;

	[Tooltip("Distance in meters the barrel must move away after undocking before it can re-dock if trigger exit is missed.")]
	public float ExitResetDistance = 0.08f;

	private void Awake()
	{
		if (Revolver != null)
		{
			m_revolver = Revolver;
		}
		else
		{
			m_revolver = GetComponentInParent<ColtPatersonRevolver>();
		}

		if (DockPoint == null)
		{
			DockPoint = transform;
		}
	}

	/// <summary>
	/// Returns the revolver found in Awake; this may be null if none was assigned or found.
	/// </summary>
	public ColtPatersonRevolver GetRevolver()
	{
		return m_revolver;
	}

	/// <summary>
	/// Falls back to this transform if DockPoint was cleared or destroyed after Awake.
	/// </summary>
	public Transform GetDockPoint()
	{
		if (DockPoint != null)
		{
			return DockPoint;
		}
		return transform;
	}
}
