/*
 * Lets a detachable barrel assembly work as a loose physics object or as part of a revolver frame.
 * OnDocked and OnUndocked move the barrel's attachment tree between the two: mount owners,
 * attachment registration and muzzle-device locks are switched to the revolver on docking and back
 * on undocking. While the barrel is loose, trigger callbacks record which socket it is hovering,
 * and FVRFixedUpdate snaps it in once distance and angle limits are met. After an undock, a short
 * delay and an exit check stop it from re-docking at once into the socket it just left.
 */
using UnityEngine;
using FistVR;
using System.Collections.Generic;

public class ColtPatersonBarrel : FVRPhysicalObject
{
	[Tooltip("The forward muzzle point where shots emerge.")]
	public Transform MuzzlePoint;

	[Tooltip("Sound played when this barrel assembly snaps into the revolver frame.")]
	public AudioEvent DockSound;

	[Tooltip("Sound played when this barrel assembly is unlatched and detached from the frame.")]
	public AudioEvent DetachSound;

	/// <summary>
	/// Valid only while m_isDocked is true; cleared in OnUndocked.
	/// </summary>
	private ColtPatersonRevolver m_currentRevolver;
	private ColtPatersonBarrelSocket m_hoveredSocket;
	private ColtPatersonBarrelSocket m_lastUndockedSocket;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	private bool m_isDocked = false;
	/// <summary>
	/// Seconds left before a re-dock is allowed; counted down in FVRFixedUpdate.
	/// </summary>
	private float m_undockDelay = 0f;
	/// <summary>
	/// Set on undock; stays true until the barrel leaves the trigger of m_lastUndockedSocket or
	/// moves past its ExitResetDistance.
	/// </summary>
	private bool m_waitForExitAfterUndock = false;

	private bool m_mountsInitialized = false;

	/// <summary>
	/// Muzzle devices locked on undock, kept index-aligned with m_lockedPrevPickupStates so
	/// OnDocked can restore each one's own earlier pickup-lock value.
	/// </summary>
	private List<FVRFireArmAttachment> m_lockedMuzzleAttachments = new List<FVRFireArmAttachment>();
	private List<bool> m_lockedPrevPickupStates = new List<bool>();

	public bool IsDocked { get { return m_isDocked; } }
	public ColtPatersonRevolver CurrentRevolver { get { return m_currentRevolver; } }

	public override void Awake()
	{
		base.Awake();
		InitMountsIfNeeded();
	}

	/// <summary>
	/// Idempotent setup, also run from OnDocked and OnUndocked so both can rely on the mount list.
	/// Mounts under an attachment are skipped, because they are reached through SubMounts by
	/// CollectMountTree instead.
	/// </summary>
	private void InitMountsIfNeeded()
	{
		if (m_mountsInitialized) return;
		m_mountsInitialized = true;

		if (AttachmentMounts == null)
		{
			AttachmentMounts = new List<FVRFireArmAttachmentMount>();
		}

		FVRFireArmAttachmentMount[] mounts = GetComponentsInChildren<FVRFireArmAttachmentMount>(true);
		for (int i = 0; i < mounts.Length; i++)
		{
			if (mounts[i] != null && mounts[i].GetComponentInParent<FVRFireArmAttachment>() == null)
			{
				if (!AttachmentMounts.Contains(mounts[i]))
				{
					AttachmentMounts.Add(mounts[i]);
				}
			}
		}

		for (int i = 0; i < AttachmentMounts.Count; i++)
		{
			if (AttachmentMounts[i] != null)
			{
				AttachmentMounts[i].ParentToThis = true;
				if (AttachmentMounts[i].SubMounts == null)
				{
					AttachmentMounts[i].SubMounts = new List<FVRFireArmAttachmentMount>();
				}
			}
		}
	}

	/// <summary>
	/// Depth-first walk over a mount and its SubMounts that fills both lists. The Contains check on
	/// allMounts stops the walk from revisiting a mount, so a loop or a shared sub-mount is handled
	/// once.
	/// </summary>
	private void CollectMountTree(FVRFireArmAttachmentMount mount, List<FVRFireArmAttachmentMount> allMounts, List<FVRFireArmAttachment> allAttachments)
	{
		if (mount == null || allMounts.Contains(mount)) return;

		allMounts.Add(mount);

		if (mount.AttachmentsList != null)
		{
			for (int i = 0; i < mount.AttachmentsList.Count; i++)
			{
				FVRFireArmAttachment att = mount.AttachmentsList[i];
				if (att != null && !allAttachments.Contains(att))
				{
					allAttachments.Add(att);
				}
			}
		}

		if (mount.SubMounts != null)
		{
			for (int i = 0; i < mount.SubMounts.Count; i++)
			{
				if (mount.SubMounts[i] != null)
				{
					CollectMountTree(mount.SubMounts[i], allMounts, allAttachments);
				}
			}
		}
	}

	private void RegisterAttachmentOnFireArm(FVRFireArm fireArm, FVRFireArmAttachment att)
	{
		if (fireArm == null || att == null) return;

		fireArm.RegisterAttachment(att);

		if (att is MuzzleDevice)
		{
			fireArm.RegisterMuzzleDevice((MuzzleDevice)att);
		}
		if (att is Suppressor)
		{
			fireArm.RegisterSuppressor((Suppressor)att);
		}
		if (att is MuzzleBrake)
		{
			fireArm.RegisterMuzzleBrake((MuzzleBrake)att);
		}
		if (att is AttachableMeleeWeapon)
		{
			fireArm.RegisterAttachedMeleeWeapon((AttachableMeleeWeapon)att);
		}
	}

	/// <summary>
	/// The suppressor, brake and melee slots are cleared only if they still point at this
	/// attachment, so a different device already on the firearm is left alone.
	/// </summary>
	private void UnregisterAttachmentFromFireArm(FVRFireArm fireArm, FVRFireArmAttachment att)
	{
		if (fireArm == null || att == null) return;

		fireArm.DeRegisterAttachment(att);

		if (att is MuzzleDevice)
		{
			fireArm.DeRegisterMuzzleDevice((MuzzleDevice)att);
		}
		if (att is Suppressor && fireArm.CurrentSuppressor == att)
		{
			fireArm.RegisterSuppressor(null);
		}
		if (att is MuzzleBrake && fireArm.CurrentMuzzleBrake == att)
		{
			fireArm.RegisterMuzzleBrake(null);
		}
		if (att is AttachableMeleeWeapon && fireArm.CurrentAttachableMeleeWeapon == att)
		{
			fireArm.RegisterAttachedMeleeWeapon(null);
		}
	}

	/// <summary>
	/// A docked barrel can't be grabbed while the revolver's latch is locked; with no latch it
	/// stays grabbable.
	/// </summary>
	public override bool IsInteractable()
	{
		if (m_isDocked && m_currentRevolver != null)
		{
			if (m_currentRevolver.ReleaseLatch != null && m_currentRevolver.ReleaseLatch.IsLocked)
			{
				return false;
			}
		}
		return base.IsInteractable();
	}

	/// <summary>
	/// When docked, grabbing asks the revolver to undock instead of picking up directly; OnUndocked
	/// then starts the real grab.
	/// </summary>
	public override void BeginInteraction(FVRViveHand hand)
	{
		if (m_isDocked && m_currentRevolver != null)
		{
			if (m_currentRevolver.ReleaseLatch != null && m_currentRevolver.ReleaseLatch.IsLocked)
			{
				return;
			}
			m_currentRevolver.UndockBarrel(hand);
		}
		else
		{
			base.BeginInteraction(hand);
		}
	}

	/// <summary>
	/// The stored muzzle locks are undone before the tree is collected, which restores each
	/// device's earlier pickup-lock and turns its trigger back on. Every collected attachment is
	/// then moved from this object's registration to the revolver's.
	/// </summary>
	public void OnDocked(ColtPatersonRevolver revolver, Transform mountPoint)
	{
		InitMountsIfNeeded();

		m_currentRevolver = revolver;
		m_isDocked = true;
		m_hoveredSocket = null;
		m_lastUndockedSocket = null;
		m_waitForExitAfterUndock = false;
		m_undockDelay = 0f;

		if (RootRigidbody == null)
		{
			RootRigidbody = GetComponent<Rigidbody>();
		}
		// The rigidbody is stored and removed, so the barrel moves with mountPoint as a plain
		// child transform.
		StoreAndDestroyRigidbody();

		transform.parent = mountPoint;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		for (int i = 0; i < m_lockedMuzzleAttachments.Count; i++)
		{
			FVRFireArmAttachment att = m_lockedMuzzleAttachments[i];
			if (att != null)
			{
				if (i < m_lockedPrevPickupStates.Count)
				{
					att.IsPickUpLocked = m_lockedPrevPickupStates[i];
				}
				if (att.AttachmentInterface != null)
				{
					att.AttachmentInterface.SetTriggerState(true);
				}
			}
		}
		m_lockedMuzzleAttachments.Clear();
		m_lockedPrevPickupStates.Clear();

		List<FVRFireArmAttachmentMount> allMounts = new List<FVRFireArmAttachmentMount>();
		List<FVRFireArmAttachment> allAttachments = new List<FVRFireArmAttachment>();

		for (int i = 0; i < AttachmentMounts.Count; i++)
		{
			FVRFireArmAttachmentMount mount = AttachmentMounts[i];
			if (mount != null)
			{
				// Undoes OnUndocked, which pointed mounts at the barrel and turned off colliders
				// on muzzle mounts.
				mount.MyObject = revolver;
				Collider mCol = mount.GetComponent<Collider>();
				if (mCol != null)
				{
					mCol.enabled = true;
				}

				CollectMountTree(mount, allMounts, allAttachments);
			}
		}

		for (int i = 0; i < allMounts.Count; i++)
		{
			allMounts[i].Parent = revolver;
		}

		for (int i = 0; i < allAttachments.Count; i++)
		{
			FVRFireArmAttachment att = allAttachments[i];
			DeRegisterAttachment(att);
			RegisterAttachmentOnFireArm(revolver, att);
		}

		if (DockSound != null)
		{
			SM.PlayGenericSound(DockSound, transform.position);
		}

		if (EnableDebugLogging)
		{
			Debug.Log("[ColtPatersonBarrel] Docked onto revolver arbor. Transferred attachments: " + allAttachments.Count);
		}
	}

	/// <summary>
	/// The revolver is read before the field is cleared, so attachments can still be deregistered
	/// from it below.
	/// </summary>
	public void OnUndocked(FVRViveHand hand, ColtPatersonBarrelSocket socket)
	{
		InitMountsIfNeeded();

		ColtPatersonRevolver revolver = m_currentRevolver;
		m_isDocked = false;
		m_currentRevolver = null;
		m_hoveredSocket = null;

		m_lastUndockedSocket = socket;
		m_waitForExitAfterUndock = true;
		// With a 0.02 s fixed step, this delay lasts about 23 physics steps.
		m_undockDelay = 0.45f;

		SetParentage(null);
		RecoverRigidbody();
		if (RootRigidbody != null)
		{
			RootRigidbody.useGravity = UsesGravity;
			RootRigidbody.isKinematic = false;
			RootRigidbody.detectCollisions = true;
		}

		List<FVRFireArmAttachmentMount> allMounts = new List<FVRFireArmAttachmentMount>();
		List<FVRFireArmAttachment> allAttachments = new List<FVRFireArmAttachment>();

		for (int i = 0; i < AttachmentMounts.Count; i++)
		{
			FVRFireArmAttachmentMount mount = AttachmentMounts[i];
			if (mount != null)
			{
				CollectMountTree(mount, allMounts, allAttachments);
			}
		}

		for (int i = 0; i < allAttachments.Count; i++)
		{
			FVRFireArmAttachment att = allAttachments[i];

			// A held attachment is released before its owner changes.
			if (att.AttachmentInterface != null && att.AttachmentInterface.IsHeld)
			{
				att.AttachmentInterface.ForceBreakInteraction();
			}

			if (revolver != null)
			{
				UnregisterAttachmentFromFireArm(revolver, att);
			}

			RegisterAttachment(att);

			// While the barrel is loose, muzzle devices have pickup locked and their triggers off.
			// Each earlier pickup state is saved for OnDocked.
			if (att is MuzzleDevice)
			{
				m_lockedMuzzleAttachments.Add(att);
				m_lockedPrevPickupStates.Add(att.IsPickUpLocked);
				att.IsPickUpLocked = true;
				if (att.AttachmentInterface != null)
				{
					att.AttachmentInterface.SetTriggerState(false);
				}
			}
		}

		for (int i = 0; i < allMounts.Count; i++)
		{
			allMounts[i].Parent = this;
		}

		for (int i = 0; i < AttachmentMounts.Count; i++)
		{
			FVRFireArmAttachmentMount mount = AttachmentMounts[i];
			if (mount != null)
			{
				mount.MyObject = this;
				// Runs after the Parent loop above, so top-level muzzle mounts end up with a null
				// Parent and a disabled collider until the next dock.
				if (mount.Type == FVRFireArmAttachementMountType.Muzzle)
				{
					mount.Parent = null;
					Collider mCol = mount.GetComponent<Collider>();
					if (mCol != null)
					{
						mCol.enabled = false;
					}
				}
			}
		}

		if (DetachSound != null)
		{
			SM.PlayGenericSound(DetachSound, transform.position);
		}

		// m_isDocked is already false here, so BeginInteraction takes the base grab path and the
		// hand that undocked the barrel keeps holding it.
		if (hand != null)
		{
			hand.ForceSetInteractable(this);
			BeginInteraction(hand);
		}

		if (EnableDebugLogging)
		{
			Debug.Log("[ColtPatersonBarrel] Undocked from revolver arbor. Transferred attachments: " + allAttachments.Count);
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (!m_isDocked)
		{
			// Only logs; the barrel's state is not changed.
			if (transform.position.y < -150f)
			{
				if (EnableDebugLogging)
				{
					Debug.LogWarning("[ColtPatersonBarrel] Barrel fell out of world bounds.");
				}
			}
		}
	}

	public override void FVRFixedUpdate()
	{
		base.FVRFixedUpdate();

		if (m_undockDelay > 0f)
		{
			m_undockDelay -= Time.fixedDeltaTime;
		}

		if (m_waitForExitAfterUndock && m_undockDelay <= 0f)
		{
			if (m_lastUndockedSocket == null)
			{
				m_waitForExitAfterUndock = false;
			}
			else
			{
				// Fallback for a missed trigger exit. With ExitResetDistance 0.08, the wait ends
				// once the barrel is more than 8 cm from the dock point.
				float dist = Vector3.Distance(transform.position, m_lastUndockedSocket.GetDockPoint().position);
				if (dist > m_lastUndockedSocket.ExitResetDistance)
				{
					m_waitForExitAfterUndock = false;
					if (EnableDebugLogging)
					{
						Debug.Log("[ColtPatersonBarrel] Exited socket range, ready for re-docking.");
					}
				}
			}
		}

		// Snapping needs all of these: the barrel is loose, not in a quickbelt slot, hovering a
		// socket, past the delay, and out of the exit wait.
		if (!m_isDocked && QuickbeltSlot == null && m_hoveredSocket != null && m_undockDelay <= 0f && !m_waitForExitAfterUndock)
		{
			ColtPatersonRevolver rev = m_hoveredSocket.GetRevolver();
			// Docking is skipped if the revolver already has a docked barrel or its latch is
			// locked.
			if (rev != null && (rev.AttachedBarrel == null || !rev.AttachedBarrel.IsDocked))
			{
				if (rev.ReleaseLatch == null || !rev.ReleaseLatch.IsLocked)
				{
					Transform targetMount = (rev.BarrelMountPoint != null) ? rev.BarrelMountPoint : m_hoveredSocket.GetDockPoint();

					float dist = Vector3.Distance(transform.position, targetMount.position);
					float angle = Vector3.Angle(transform.forward, targetMount.forward);

					// Example with defaults: a distance of 0.05 and an angle of 30 snap (0.05 ≤
					// 0.1, 30 ≤ 45). An angle of 60 fails unless IgnoreAlignmentCheck is set.
					if (dist <= m_hoveredSocket.MaxDockDistance && (m_hoveredSocket.IgnoreAlignmentCheck || angle <= m_hoveredSocket.MaxDockAngle))
					{
						// The socket is kept in a local because the field is cleared before
						// DockBarrel, and its sound still needs it.
						ColtPatersonBarrelSocket snappedSocket = m_hoveredSocket;
						m_hoveredSocket = null;

						if (this.IsHeld)
						{
							this.ForceBreakInteraction();
						}

						rev.DockBarrel(this);

						if (snappedSocket.DockSound != null)
						{
							SM.PlayGenericSound(snappedSocket.DockSound, snappedSocket.GetDockPoint().position);
						}

						if (EnableDebugLogging)
						{
							Debug.Log("[ColtPatersonBarrel] Aligned and snapped into socket. Angle: " + angle + " | Dist: " + dist);
						}
					}
				}
			}
		}
	}

	public void OnTriggerEnter(Collider other)
	{
		// Socket entry is ignored while docked or stored in a quickbelt slot.
		if (m_isDocked || QuickbeltSlot != null) return;

		ColtPatersonBarrelSocket socket = other.GetComponent<ColtPatersonBarrelSocket>();
		if (socket == null)
		{
			socket = other.GetComponentInParent<ColtPatersonBarrelSocket>();
		}

		if (socket != null)
		{
			m_hoveredSocket = socket;
			if (EnableDebugLogging) Debug.Log("[ColtPatersonBarrel] Entered barrel socket trigger.");
		}
	}

	public void OnTriggerExit(Collider other)
	{
		ColtPatersonBarrelSocket socket = other.GetComponent<ColtPatersonBarrelSocket>();
		if (socket == null)
		{
			socket = other.GetComponentInParent<ColtPatersonBarrelSocket>();
		}

		if (socket != null)
		{
			if (m_hoveredSocket == socket)
			{
				m_hoveredSocket = null;
			}
			// Leaving the socket just undocked from ends the exit wait, even if the delay has not
			// run out.
			if (m_lastUndockedSocket == socket)
			{
				m_waitForExitAfterUndock = false;
			}
		}
	}
}
