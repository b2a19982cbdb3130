/*
 * Models a single-action percussion revolver with a removable barrel, built on the
 * RevolvingShotgun base. The revolver is in battery only when the barrel is docked and the release
 * latch is locked. The hammer can be cocked, half-cocked or dropped only in that state, while the
 * reload well, the eject trigger and flick-ejection are live only when it is not. FVRUpdate
 * watches load and unload transitions to carry the per-chamber fired flags into the cap visuals.
 * UpdateInteraction reads input and then calls UpdateSAHammerAndTrigger, which moves the hammer
 * flags, animates the folding trigger and fires. FVRFixedUpdate advances the spin around the
 * trigger finger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

/// <summary>
/// Replaces the base cylinder rotation and recocking with its own hammer flags. Each hammer setter
/// (CockHammer, EngageHalfCock, InitiateEaseDown, DropHammer) clears the flags that would conflict
/// with the state it sets.
/// </summary>
public class ColtPatersonRevolver : RevolvingShotgun
{
    [Header("Detachable Barrel Configuration")]
    [Tooltip("Transform socket where the ColtPatersonBarrel mounts.")]
    public Transform BarrelMountPoint;

    [Tooltip("The currently mounted ColtPatersonBarrel assembly.")]
    public ColtPatersonBarrel AttachedBarrel;

    [Tooltip("Dedicated socket listener on the arbor pin that detects the barrel.")]
    public ColtPatersonBarrelSocket BarrelSocket;

    [Tooltip("The interactable release latch/wedge component.")]
    public ColtPatersonReleaseLatch ReleaseLatch;

    [Tooltip("Prefab of the ColtPatersonBarrel assembly to spawn if lost.")]
    public GameObject BarrelAssemblyPrefab;

    [Header("Cylinder Swap Configuration")]
    [Tooltip("The GameObject collider that the player grabs to eject/extract the cylinder.")]
    public GameObject CylinderEjectTrigger;

    [Tooltip("Optional explicit reload well trigger GameObject tagged FVRFireArmReloadTriggerWell.")]
    public GameObject CylinderLoadTrigger;

    [Header("Single Action Hammer Configuration")]
    [Tooltip("Transform representing the hammer component.")]
    public Transform Hammer;

    [Tooltip("Transform used for offhand palm fanning detection.")]
    public Transform HammerFanDir;

    [Tooltip("Pivot transform used when spinning the revolver around the trigger finger.")]
    public Transform PoseSpinHolder;

    [Header("Spinning Audio Configuration")]
    [Tooltip("AudioEvent played once per full revolution while spinning.")]
    public AudioEvent SpinAudioEvent;

    [Header("Percussion Cap Sparks")]
    [Tooltip("Particle system emitted at the hammer/nipple recess when the hammer strikes.")]
    public ParticleSystem PSystem_CapSparks;

    // Internal state
    private Quaternion m_storedSpinHolderRot;
    /// <summary>
    /// Recomputed every interaction frame. It is forced false when the revolver is not held or
    /// CanSpin is off.
    /// </summary>
    private bool m_isSpinning = false;
    /// <summary>
    /// True while the hammer is animating from rest to full cock. The chamber advance happens when
    /// this animation completes.
    /// </summary>
    private bool m_isHammerCocking = false;
    /// <summary>
    /// Full cock. This is the only state from which the trigger can drop the hammer.
    /// </summary>
    private bool m_isHammerCocked = false;
    /// <summary>
    /// Half-cock snaps the hammer straight to Hammer_Rot_Halfcocked and blocks trigger input.
    /// </summary>
    private bool m_isHalfCocked = false;
    /// <summary>
    /// Set while the hammer slides back to rest at DecockEaseSpeed. Spinning, trigger input and
    /// fanning are all ignored during this time.
    /// </summary>
    private bool m_isEasingDown = false;
    /// <summary>
    /// The last angle written to the hammer. The ease-down starts from this value.
    /// </summary>
    private float m_hammerCurrentAngle = 0f;
    /// <summary>
    /// Cocking progress from 0 to 1. It drives the hammer angle, the trigger unfolding and the
    /// cylinder proxy slerp.
    /// </summary>
    private float m_hammerCockLerp = 0f;
    /// <summary>
    /// Time the decock direction has been held while half or fully cocked.
    /// </summary>
    private float m_decockHoldTimer = 0f;
    /// <summary>
    /// Time the trigger has been held past 0.5 while the hammer is at rest.
    /// </summary>
    private float m_triggerSpinHoldTimer = 0f;
    /// <summary>
    /// Trigger input after gating. It reads 0 while spinning, half-cocked, easing down or unheld.
    /// </summary>
    private float m_triggerFloat = 0f;

    /// <summary>
    /// Accumulated spin angle in degrees, written to PoseSpinHolder.x.
    /// </summary>
    private float m_xSpinRot = 0f;
    /// <summary>
    /// Spin rate, clamped to ±500. It is kept after release long enough for EndInteraction to turn
    /// it into toss torque.
    /// </summary>
    private float m_xSpinVel = 0f;
    private float m_debugLogTimer = 0f;

    /// <summary>
    /// Latches so the spin click plays once per pass through the 260–280° window.
    /// </summary>
    private bool m_spinAudioTriggeredThisRev = false;
    private bool m_isTriggerSpinning = false;
    /// <summary>
    /// Previous frame's CylinderLoaded, used to detect eject and load edges.
    /// </summary>
    private bool m_wasCylinderLoaded = false;
    /// <summary>
    /// Previous frame's CanReloadCylinder. It lets EjectDelay drop to 0 only on the frame the
    /// revolver opens.
    /// </summary>
    private bool m_wasCanReload = false;
    /// <summary>
    /// Fired flag per chamber index, sized in Awake. These flags are copied by index onto an
    /// ejected speedloader's caps.
    /// </summary>
    private bool[] m_firedChambers;
    /// <summary>
    /// Fraction of the cock animation gained per second. For example, 5 takes 0.2 s and 12 takes
    /// about 0.083 s.
    /// </summary>
    private float m_hammerCockSpeed = 10f;
    /// <summary>
    /// Starts at 3 so the first drop can discharge. It stops growing once it reaches 3, and a drop
    /// discharge needs more than 2.9.
    /// </summary>
    private float m_timeSinceColFire = 3f;
    private float m_currentTriggerRot = 0f;
    /// <summary>
    /// Keeps the trigger following the finger after a shot until the input falls to 0.1 or below.
    /// </summary>
    private bool m_isTriggerHeldAfterFire = false;
    /// <summary>
    /// Captured in Awake before the first dock, so UndockBarrel can put MuzzlePos back after
    /// DockBarrel has moved it.
    /// </summary>
    private Vector3 m_originalMuzzlePosLocalPos;
    private Quaternion m_originalMuzzlePosLocalRot;
    /// <summary>
    /// Guards the restore in UndockBarrel when MuzzlePos was null at Awake.
    /// </summary>
    private bool m_hasOriginalMuzzlePos = false;

    [Header("Debug Settings")]
    [Tooltip("Enables diagnostic telemetry logging in the Unity console.")]
    public bool EnableDebugLogging = false;

    [Tooltip("If true, allows respawning a missing barrel assembly.")]
    public bool AllowBarrelRespawn = true;

    [Header("Folding Trigger Configuration")]
    [Tooltip("Movement axis for the folding trigger.")]
    public FVRPhysicalObject.Axis FoldingTriggerAxis = FVRPhysicalObject.Axis.X;

    [Tooltip("Euler angle along FoldingTriggerAxis when the trigger is folded flush inside the frame.")]
    public float Trigger_Rot_Folded = 0f;

    [Tooltip("Euler angle along FoldingTriggerAxis when unfolded and ready to fire.")]
    public float Trigger_Rot_Ready = -35f;

    [Tooltip("Euler angle along FoldingTriggerAxis when fully pulled rearward.")]
    public float Trigger_Rot_Pulled = -65f;

    [Tooltip("Speed in degrees per second at which the trigger deploys and folds.")]
    public float TriggerDeploySpeed = 350f;

    [Tooltip("Allows the weapon to be spun around the trigger finger.")]
    public bool CanSpin = true;

    [Tooltip("Time in seconds the trigger must be held while uncocked to initiate a gun spin.")]
    public float TriggerSpinHoldTime = 0.5f;

    [Tooltip("Rotation angle of the hammer when fully uncocked and resting on a chamber.")]
    public float Hammer_Rot_Uncocked = 0f;

    [Tooltip("Rotation angle of the hammer when held at half-cock for safety and loading.")]
    public float Hammer_Rot_Halfcocked = -35f;

    [Tooltip("Rotation angle of the hammer when fully cocked and ready to fire.")]
    public float Hammer_Rot_Cocked = -75f;

    [Tooltip("Trigger pull threshold required to drop the hammer.")]
    public float TriggerThreshold = 0.9f;

    [Tooltip("Time in seconds the decock input must be held to ease the hammer down.")]
    public float DecockHoldTime = 0.4f;

    [Tooltip("Speed in degrees per second at which the hammer visually lowers when eased down.")]
    public float DecockEaseSpeed = 120f;

    [Tooltip("Number of spark particles emitted per cap strike.")]
    public int CapSparksEmitCount = 15;

    [Tooltip("Angular velocity required on controller flick to pop the cylinder out when frame is open.")]
    public float FlickEjectThreshold = 12f;

    [Tooltip("If true, the revolver cannot discharge from being dropped on an uncocked hammer.")]
    public bool HasTransferBarSafety = false;

    // Caching reload well colliders
    private List<Collider> m_cachedReloadWellColliders = new List<Collider>();

    /// <summary>
    /// The order matters here. The muzzle offset is cached before DockBarrel moves MuzzlePos. The
    /// barrel's colliders are removed from m_colliders before docking. The previous-frame flags are
    /// seeded last, so the first FVRUpdate sees no false load or reload transition.
    /// </summary>
    public override void Awake()
    {
        // Base state is overwritten right after base.Awake, so the base's own cylinder rotation
        // and recock paths stay off.
        base.Awake();
        
        // Disable base cylinder rotation and recocking
        DoesCylinderRotate = false;
        m_isHammerLocked = false;
        m_shouldRecock = false;
        DoesFiringRecock = false;

        // Falls back to 5 when NumChambers is zero or negative.
        int numCh = (NumChambers > 0) ? NumChambers : 5;
        m_firedChambers = new bool[numCh];

        // Explicitly set a single fire selector mode
        FireSelectorMode mode = new FireSelectorMode();
        // Safe is the only selector mode. Shots here come from DropHammer calling Fire directly.
        mode.ModeType = FireSelectorModeType.Safe;
        mode.SelectorPosition = 0f;
        FireSelector_Modes = new FireSelectorMode[] { mode };
        m_fireSelectorMode = 0;

        // Cache original local offsets if muzzle exists
        if (MuzzlePos != null)
        {
            // Stored in local space, so the restore in UndockBarrel works wherever the revolver
            // is.
            m_originalMuzzlePosLocalPos = MuzzlePos.localPosition;
            m_originalMuzzlePosLocalRot = MuzzlePos.localRotation;
            m_hasOriginalMuzzlePos = true;
        }

        // Find references if not assigned in inspector
        if (ReleaseLatch == null)
        {
            ReleaseLatch = GetComponentInChildren<ColtPatersonReleaseLatch>();
        }

        if (BarrelSocket == null)
        {
            BarrelSocket = GetComponentInChildren<ColtPatersonBarrelSocket>();
        }

        if (BarrelMountPoint == null)
        {
            BarrelMountPoint = transform;
        }

        if (AttachedBarrel == null)
        {
            AttachedBarrel = GetComponentInChildren<ColtPatersonBarrel>();
        }

        // Exclude barrel colliders from the revolver's collider array to prevent double collision when docked
        if (AttachedBarrel != null)
        {
            if (m_colliders != null)
            {
                // Passing true includes inactive children, so disabled barrel colliders are also
                // removed.
                var childCols = AttachedBarrel.GetComponentsInChildren<Collider>(true);
                var childList = new List<Collider>(childCols);
                var cleanList = new List<Collider>();
                for (int i = 0; i < m_colliders.Length; i++)
                {
                    // Keeps only non-null colliders that do not belong to the barrel, so null
                    // entries are dropped as well.
                    if (m_colliders[i] != null && !childList.Contains(m_colliders[i]))
                    {
                        cleanList.Add(m_colliders[i]);
                    }
                }
                m_colliders = cleanList.ToArray();
            }

            DockBarrel(AttachedBarrel);
        }

        // Cache well triggers
        var colliders = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            // Every tagged collider is cached so FVRUpdate can enable or disable the whole reload
            // well together.
            if (colliders[i].CompareTag("FVRFireArmReloadTriggerWell"))
            {
                m_cachedReloadWellColliders.Add(colliders[i]);
                if (CylinderLoadTrigger == null)
                {
                    // Only the first tagged collider found becomes the default load trigger.
                    CylinderLoadTrigger = colliders[i].gameObject;
                }
            }
        }

        // Store initial rotation pose
        if (PoseSpinHolder != null)
        {
            m_storedSpinHolderRot = PoseSpinHolder.localRotation;
        }

        // The hammer and trigger start at rest and folded, matching the all-false hammer flags.
        m_hammerCurrentAngle = Hammer_Rot_Uncocked;
        m_currentTriggerRot = Trigger_Rot_Folded;
        m_wasCylinderLoaded = CylinderLoaded;
        m_wasCanReload = CanReloadCylinder();
    }

    public override void Start()
    {
        base.Start();
        // Runs after Awake's child search. A barrel is spawned only if none was found.
        if (AttachedBarrel == null && AllowBarrelRespawn && BarrelAssemblyPrefab != null)
        {
            // Spawn a fresh barrel assembly at the mount point
            RespawnBarrelAssembly();
        }

        // Initial trigger visual folding setup
        ApplyTriggerRotation(Trigger_Rot_Folded);
    }

    /// <summary>
    /// Moves a docked barrel's colliders to the NoCol layer while the revolver sits in a quickbelt
    /// slot unheld, and back to Default otherwise. The barrel's collider array is filled from its
    /// children first when it is empty.
    /// </summary>
    public override void SetQuickBeltSlot(FVRQuickBeltSlot slot)
    {
        base.SetQuickBeltSlot(slot);
        if (AttachedBarrel != null && AttachedBarrel.IsDocked)
        {
            // Sync imported colliders
            if (AttachedBarrel.m_colliders == null || AttachedBarrel.m_colliders.Length == 0)
            {
                AttachedBarrel.m_colliders = AttachedBarrel.GetComponentsInChildren<Collider>(true);
            }

            if (slot != null && !IsHeld)
            {
                AttachedBarrel.SetAllCollidersToLayer(false, "NoCol");
            }
            else
            {
                AttachedBarrel.SetAllCollidersToLayer(false, "Default");
            }
        }
    }

    /// <summary>
    /// Does nothing without a prefab. If the spawned object has no ColtPatersonBarrel component, it
    /// stays in the scene undocked.
    /// </summary>
    public void RespawnBarrelAssembly()
    {
        if (BarrelAssemblyPrefab == null)
        {
            return;
        }

        GameObject spawned = GameObject.Instantiate(BarrelAssemblyPrefab, BarrelMountPoint.position, BarrelMountPoint.rotation);
        ColtPatersonBarrel newBarrel = spawned.GetComponent<ColtPatersonBarrel>();
        if (newBarrel != null)
        {
            DockBarrel(newBarrel);
        }
    }

    /// <summary>
    /// Order: set AttachedBarrel, notify the barrel, fill its collider array if empty, pick the
    /// collider layer, then move MuzzlePos onto the barrel's muzzle point and refresh the muzzle. A
    /// null barrel is ignored.
    /// </summary>
    public void DockBarrel(ColtPatersonBarrel barrel)
    {
        if (barrel == null)
        {
            return;
        }

        AttachedBarrel = barrel;
        AttachedBarrel.OnDocked(this, BarrelMountPoint);

        // Sync imported colliders
        if (AttachedBarrel.m_colliders == null || AttachedBarrel.m_colliders.Length == 0)
        {
            AttachedBarrel.m_colliders = AttachedBarrel.GetComponentsInChildren<Collider>(true);
        }

        // Uses the same layer rule as SetQuickBeltSlot: NoCol only when belted and not held.
        if (QuickbeltSlot != null && !IsHeld)
        {
            AttachedBarrel.SetAllCollidersToLayer(false, "NoCol");
        }
        else
        {
            AttachedBarrel.SetAllCollidersToLayer(false, "Default");
        }

        // Map the barrel's defined muzzle point to the revolver's MuzzlePos
        if (MuzzlePos != null && AttachedBarrel.MuzzlePoint != null)
        {
            // Copied in world space, so the muzzle sits at the barrel's muzzle point at the moment
            // of docking.
            MuzzlePos.position = AttachedBarrel.MuzzlePoint.position;
            MuzzlePos.rotation = AttachedBarrel.MuzzlePoint.rotation;
        }

        // Called after MuzzlePos moves, so the base picks up the new muzzle.
        UpdateCurrentMuzzle();

        if (EnableDebugLogging)
        {
            Debug.Log("[ColtPatersonRevolver] Barrel assembly docked. Muzzle updated.");
        }
    }

    /// <summary>
    /// AttachedBarrel is cleared before the barrel is told it is free. From that point IsInBattery
    /// is false and CanReloadCylinder is true. The loose barrel's colliders go back to Default, and
    /// the pre-dock muzzle offset is restored.
    /// </summary>
    public void UndockBarrel(FVRViveHand hand)
    {
        if (AttachedBarrel == null)
        {
            return;
        }

        ColtPatersonBarrel barrel = AttachedBarrel;
        AttachedBarrel = null;

        // Sync colliders before undocking
        if (barrel.m_colliders == null || barrel.m_colliders.Length == 0)
        {
            barrel.m_colliders = barrel.GetComponentsInChildren<Collider>(true);
        }
        barrel.SetAllCollidersToLayer(false, "Default");

        barrel.OnUndocked(hand, BarrelSocket);

        // Restore revolver's default muzzle position
        if (MuzzlePos != null && m_hasOriginalMuzzlePos)
        {
            MuzzlePos.localPosition = m_originalMuzzlePosLocalPos;
            MuzzlePos.localRotation = m_originalMuzzlePosLocalRot;
        }

        UpdateCurrentMuzzle();

        if (EnableDebugLogging)
        {
            Debug.Log("[ColtPatersonRevolver] Barrel assembly removed from frame.");
        }
    }

    /// <summary>
    /// Only logs. The latch state is read directly from ReleaseLatch wherever it is needed.
    /// </summary>
    public void OnLatchStateChanged(bool isLocked)
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[ColtPatersonRevolver] Latch changed. Locked: " + isLocked);
        }
    }

    public bool IsInBattery()
    {
        // For example, with the barrel docked but the latch open, this is false, so the hammer
        // cannot be cocked or dropped.
        return AttachedBarrel != null && AttachedBarrel.IsDocked && ReleaseLatch != null && ReleaseLatch.IsLocked;
    }

    /// <summary>
    /// This is not the exact opposite of IsInBattery. If the barrel is docked and ReleaseLatch is
    /// null, both this and IsInBattery are false.
    /// </summary>
    public bool CanReloadCylinder()
    {
        bool barrelNotAttached = AttachedBarrel == null || !AttachedBarrel.IsDocked;
        bool latchOpen = ReleaseLatch != null && !ReleaseLatch.IsLocked;
        return barrelNotAttached || latchOpen;
    }

    /// <summary>
    /// Runs after base.FVRUpdate. It handles the cylinder load and unload edges, gates EjectDelay
    /// and the reload triggers on CanReloadCylinder, clears chambers while no cylinder is loaded,
    /// and logs throttled diagnostics.
    /// </summary>
    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Detect cylinder ejection (loaded -> unloaded transition)
        if (m_wasCylinderLoaded && !CylinderLoaded)
        {
            if (m_hand != null)
            {
                if (m_hand.OtherHand != null && m_hand.OtherHand.CurrentInteractable is Speedloader)
                {
                    ApplyCapVisualsToEjectedSpeedloader((Speedloader)m_hand.OtherHand.CurrentInteractable);
                }
                else if (m_hand.CurrentInteractable is Speedloader)
                {
                    ApplyCapVisualsToEjectedSpeedloader((Speedloader)m_hand.CurrentInteractable);
                }
            }
        }
        // Detect cylinder loading (unloaded -> loaded transition)
        else if (!m_wasCylinderLoaded && CylinderLoaded)
        {
            // New cylinder mounted, clear fired states and apply incoming state
            for (int i = 0; i < m_firedChambers.Length; i++)
            {
                // A newly loaded cylinder starts with no fired flags. The caps below are set from
                // each chamber's own IsSpent instead.
                m_firedChambers[i] = false;
            }

            // Apply loaded speedloader cap states
            if (Chambers != null)
            {
                // A full live chamber shows the unspent cap, a full spent chamber shows the spent
                // cap, and an empty chamber shows neither.
                for (int i = 0; i < Chambers.Length; i++)
                {
                    if (Chambers[i] != null)
                    {
                        if (Chambers[i].IsFull && !Chambers[i].IsSpent)
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(false);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(true);
                        }
                        else if (Chambers[i].IsFull && Chambers[i].IsSpent)
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(true);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(false);
                        }
                        else
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(false);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(false);
                        }
                    }
                }
            }
        }

        // Updated after both edge checks, so each transition is handled once.
        m_wasCylinderLoaded = CylinderLoaded;

        // Gate cylinder load/eject triggers based on state changes
        bool canReload = CanReloadCylinder();
        // While the revolver is closed, EjectDelay is held at 0.5. On the frame it opens, it drops
        // to 0. While it stays open, the value is left as it is.
        if (!canReload)
        {
            EjectDelay = 0.5f;
        }
        else if (!m_wasCanReload && canReload)
        {
            // Transitioned from locked to unlocked: allow instant unloading
            EjectDelay = 0f;
        }
        m_wasCanReload = canReload;

        // Wipe casing visuals if cylinder swapped out
        if (!CylinderLoaded && Chambers != null)
        {
            // While no cylinder is loaded, any chamber still full is unloaded each frame, so no
            // rounds remain visible in the frame.
            for (int i = 0; i < Chambers.Length; i++)
            {
                if (Chambers[i] != null && Chambers[i].IsFull)
                {
                    Chambers[i].Unload();
                    Chambers[i].UpdateProxyDisplay();
                }
            }
        }

        // Toggle trigger visibility safely
        for (int i = 0; i < m_cachedReloadWellColliders.Count; i++)
        {
            // Toggled only on change, so `enabled` is not rewritten every frame.
            if (m_cachedReloadWellColliders[i] != null)
            {
                if (m_cachedReloadWellColliders[i].enabled != canReload)
                {
                    m_cachedReloadWellColliders[i].enabled = canReload;
                }
            }
        }

        if (CylinderLoadTrigger != null)
        {
            // SetActive is called only when the state differs.
            if (CylinderLoadTrigger.activeSelf != canReload)
            {
                CylinderLoadTrigger.SetActive(canReload);
            }
        }

        if (CylinderEjectTrigger != null)
        {
            if (CylinderEjectTrigger.activeSelf != canReload)
            {
                CylinderEjectTrigger.SetActive(canReload);
            }
        }

        // Throttled debug diagnostics (0.75s interval)
        if (EnableDebugLogging)
        {
            // Logs at most once every 0.75 s while debug logging is on.
            m_debugLogTimer += Time.deltaTime;
            if (m_debugLogTimer >= 0.75f)
            {
                m_debugLogTimer = 0f;
                Debug.Log(string.Format("[ColtPatersonRevolver] Battery:{0} | BarrelAttached:{1} | CanReload:{2} | Suppressed:{3} | AttCount:{4}",
                    IsInBattery(),
                    (AttachedBarrel != null && AttachedBarrel.IsDocked),
                    canReload,
                    IsSuppressed(),
                    Attachments.Count));
            }
        }
    }

    /// <summary>
    /// Spin physics runs on the fixed step, where Time.deltaTime is the fixed delta. The
    /// collision-fire cooldown is advanced here as well.
    /// </summary>
    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();
        // Runs before the cooldown update. It reads m_isSpinning as last set by UpdateInteraction.
        UpdateSpinning();

        if (m_timeSinceColFire < 3f)
        {
            m_timeSinceColFire += Time.deltaTime;
        }
    }

    /// <summary>
    /// Clears the base hammer decision, runs the base interaction, then maps input to spinning,
    /// cocking, half-cock, decock and flick-eject. Last, it updates the hammer, trigger and
    /// cylinder visuals.
    /// </summary>
    public override void UpdateInteraction(FVRViveHand hand)
    {
        // Prevent RevolvingShotgun base method from reading the auto-hammer decision
        m_isHammerLocked = false;
        m_shouldRecock = false;

        // Run base interaction
        base.UpdateInteraction(hand);

        bool handHoldingTouchpad = false;

        // Revolver-specific handling (no AltGrip modifier active)
        if (!IsAltHeld)
        {
            bool cockTouchPadDown = false;
            bool cockTouchPadDownFrame = false;

            // Streamlined mapping: A/X cocks fully, any touchpad press spins, and B/Y handles
            // half-cock and decock.
            if (hand.IsInStreamlinedMode)
            {
                // Streamlined shortcut: cock the hammer to full
                if (hand.Input.AXButtonDown && IsInBattery())
                {
                    // A speed of 5 finishes the cock in about 0.2 s.
                    CockHammer(5f);
                }

                if (hand.Input.TouchpadPressed)
                {
                    handHoldingTouchpad = true;
                }

                cockTouchPadDown = hand.Input.BYButtonPressed;
                cockTouchPadDownFrame = hand.Input.BYButtonDown;
            }
            else
            {
                // Classic mapping uses 45° cones on the touchpad: up spins, down cocks fully, and
                // left handles half-cock and decock.
                if (hand.Input.TouchpadPressed && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.up) < 45f)
                {
                    handHoldingTouchpad = true;
                }

                if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    if (IsInBattery())
                    {
                        CockHammer(5f);
                    }
                }

                cockTouchPadDown = hand.Input.TouchpadPressed && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f;
                cockTouchPadDownFrame = hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f;
            }

            // Hold trigger to spin revolver around trigger finger when the hammer is open/uncocked
            if (!m_isHalfCocked && !m_isHammerCocked && !m_isHammerCocking && !m_isEasingDown)
            {
                // The spin hold timer runs only with the hammer fully at rest. Any other hammer
                // state cancels trigger spinning.
                if (hand.Input.TriggerFloat > 0.5f)
                {
                    m_triggerSpinHoldTimer += Time.deltaTime;
                    if (m_triggerSpinHoldTimer >= TriggerSpinHoldTime)
                    {
                        m_isTriggerSpinning = true;
                    }
                }
                else
                {
                    m_triggerSpinHoldTimer = 0f;
                    m_isTriggerSpinning = false;
                }
            }
            else
            {
                m_triggerSpinHoldTimer = 0f;
                m_isTriggerSpinning = false;
            }

            // CanSpin gates both the touchpad spin and the trigger spin.
            m_isSpinning = (handHoldingTouchpad || m_isTriggerSpinning) && CanSpin;

            // Hide controller model while spinning to avoid visual clipping/occlusion
            if (m_isSpinning)
            {
                // This is called every frame, so the controller model stays hidden for the whole
                // spin.
                SetHandControllerVisibility(hand, false);
            }
            else
            {
                SetHandControllerVisibility(hand, true);
            }

            // Single-action hammer cocking/un-cocking logic
            if (!m_isHalfCocked && !m_isHammerCocked && !m_isEasingDown)
            {
                if (cockTouchPadDownFrame && IsInBattery())
                {
                    EngageHalfCock();
                }
                m_decockHoldTimer = 0f;
            }
            else if (m_isHalfCocked || m_isHammerCocked)
            {
                // Holding the decock direction for DecockHoldTime eases down from half or full
                // cock. For example, 0.4 s is about 36 frames at 90 fps.
                if (cockTouchPadDown)
                {
                    m_decockHoldTimer += Time.deltaTime;
                    if (m_decockHoldTimer >= DecockHoldTime)
                    {
                        InitiateEaseDown();
                    }
                }
                else
                {
                    // Quick-press mode: when the hold time is 0.05 or less, the press frame itself
                    // eases the hammer down.
                    if (DecockHoldTime <= 0.05f)
                    {
                        if (cockTouchPadDownFrame)
                        {
                            InitiateEaseDown();
                        }
                    }
                    m_decockHoldTimer = 0f;
                }
            }

            // Flick wrist to eject cylinder if open
            if (CylinderLoaded && CanReloadCylinder())
            {
                if (hand.Input.VelAngularLocal.magnitude > FlickEjectThreshold)
                {
                    Speedloader ejectedLoader = EjectCylinder();
                    if (ejectedLoader != null)
                    {
                        ApplyCapVisualsToEjectedSpeedloader(ejectedLoader);
                        // Shown on the loose cylinder already, so FVRUpdate leaves a loader held
                        // in a hand alone.
                        m_wasCylinderLoaded = false;
                        if (ejectedLoader.RootRigidbody != null)
                        {
                            // The cylinder inherits the hand's velocity plus 0.5 m/s along the
                            // revolver's right axis.
                            ejectedLoader.RootRigidbody.velocity = hand.Input.VelLinearWorld + (transform.right * 0.5f);
                        }
                    }
                }
            }
        }

        // Runs after the input handling above, so a cock or half-cock started this frame is
        // animated on the same frame.
        UpdateSAHammerAndTrigger();
        UpdateCylinderVisuals();

        // Reset spin flag if released
        if (!IsHeld)
        {
            m_isSpinning = false;
        }
    }

    /// <summary>
    /// Resets the input timers, cancels an unfinished cock so the hammer falls back to rest, and
    /// restores the controller model. After the base release, it tosses the revolver with the spin
    /// that is left.
    /// </summary>
    public override void EndInteraction(FVRViveHand hand)
    {
        m_triggerFloat = 0f;
        m_decockHoldTimer = 0f;
        m_triggerSpinHoldTimer = 0f;
        m_isTriggerSpinning = false;

        // If releasing while hammer is mid-cock, reset visuals
        if (m_isHammerCocking && !m_isHammerCocked)
        {
            // Resetting the lerp sends the hammer back to Hammer_Rot_Uncocked on the next update,
            // with no chamber advance.
            m_isHammerCocking = false;
            m_hammerCockLerp = 0f;
        }

        m_isSpinning = false;
        SetHandControllerVisibility(hand, true);

        base.EndInteraction(hand);

        // Apply angular release spin if freely tossed
        if (QuickbeltSlot == null && RootRigidbody != null && Mathf.Abs(m_xSpinVel) > 0.001f)
        {
            RootRigidbody.AddRelativeTorque(new Vector3(m_xSpinVel, 0f, 0f), ForceMode.Impulse);
        }
    }

    // Single-action hammer cocking (offhand palm fanning detection + trigger pull)
    private void UpdateSAHammerAndTrigger()
    {
        // Fan-cocking detection
        if (IsHeld && !m_isHalfCocked && !m_isHammerCocked && !m_isHammerCocking && !m_isEasingDown)
        {
            // Fanning works only from rest and in battery. A qualifying palm swipe cocks at speed
            // 12, about 0.083 s.
            if (m_hand != null && m_hand.OtherHand != null && HammerFanDir != null && IsInBattery())
            {
                Vector3 offHandVelocity = m_hand.OtherHand.Input.VelLinearWorld;
                // The fan needs the off palm within 0.15 m of HammerFanDir, moving faster than
                // 1 m/s within 60 degrees of its forward axis.
                float palmDistance = Vector3.Distance(m_hand.OtherHand.PalmTransform.position, HammerFanDir.position);

                if (palmDistance < 0.15f && Vector3.Angle(offHandVelocity, HammerFanDir.forward) < 60f && offHandVelocity.magnitude > 1.0f)
                {
                    CockHammer(12f);
                }
            }
        }

        // Lerp animation logic
        if (m_isHammerCocking)
        {
            // For example, at speed 5 and 90 fps, each frame adds about 0.056, so it reaches 1 in
            // about 18 frames. The clamp and state change come on the frame after it passes 1.
            if (m_hammerCockLerp < 1f)
            {
                m_hammerCockLerp += Time.deltaTime * m_hammerCockSpeed;
            }
            else
            {
                m_hammerCockLerp = 1f;
                m_isHammerCocking = false;
                m_isHammerCocked = true;

                // Advance cylinder by exactly 1 chamber after fully applying lerp
                if (IsCylinderRotClockwise)
                {
                    // The chamber advances only when the cock completes. At that moment the proxy
                    // slerp toward the next chamber has already reached it, so the index change
                    // shows no jump.
                    CurChamber += 1;
                }
                else
                {
                    CurChamber -= 1;
                }

            }
        }

        // Update hammer bone rotation
        if (Hammer != null)
        {
            // Easing moves toward rest at DecockEaseSpeed. Within 0.5° it snaps to rest, clears
            // the flag and plays a quieter hammer hit, without firing.
            if (m_isEasingDown)
            {
                m_hammerCurrentAngle = Mathf.MoveTowards(m_hammerCurrentAngle, Hammer_Rot_Uncocked, Time.deltaTime * DecockEaseSpeed);
                Hammer.localEulerAngles = new Vector3(m_hammerCurrentAngle, 0f, 0f);

                if (Mathf.Abs(m_hammerCurrentAngle - Hammer_Rot_Uncocked) < 0.5f)
                {
                    m_hammerCurrentAngle = Hammer_Rot_Uncocked;
                    Hammer.localEulerAngles = new Vector3(Hammer_Rot_Uncocked, 0f, 0f);
                    m_isEasingDown = false;
                    PlayAudioEvent(FirearmAudioEventType.HammerHit, 0.6f);
                }
            }
            else if (m_isHalfCocked)
            {
                m_hammerCurrentAngle = Hammer_Rot_Halfcocked;
                Hammer.localEulerAngles = new Vector3(Hammer_Rot_Halfcocked, 0f, 0f);
            }
            else
            {
                // Covers rest (lerp 0), cocking, and full cock (lerp 1).
                m_hammerCurrentAngle = Mathf.Lerp(Hammer_Rot_Uncocked, Hammer_Rot_Cocked, m_hammerCockLerp);
                Hammer.localEulerAngles = new Vector3(m_hammerCurrentAngle, 0f, 0f);
            }
        }

        // Visual trigger deployment, cocking, and rearward pull
        m_triggerFloat = 0f;
        // Trigger input counts only after the base has seen the trigger released since the grab,
        // and never while spinning, half-cocked or easing down.
        if (m_hasTriggeredUpSinceBegin && !m_isSpinning && !m_isHalfCocked && !m_isEasingDown && m_hand != null)
        {
            m_triggerFloat = m_hand.Input.TriggerFloat;
        }

        // Releasing to 0.1 or below ends the post-shot hold, so the trigger folds away.
        if (m_triggerFloat <= 0.1f)
        {
            m_isTriggerHeldAfterFire = false;
        }

        // The target is chosen in priority order: full cock, cocking, half-cock, held after a
        // shot, then folded.
        float targetTriggerRot = Trigger_Rot_Folded;
        if (m_isHammerCocked)
        {
            // Fully cocked: pull rearward smoothly with trigger finger
            targetTriggerRot = Mathf.Lerp(Trigger_Rot_Ready, Trigger_Rot_Pulled, m_triggerFloat);
        }
        else if (m_isHammerCocking)
        {
            // Cocking via touchpad/palm: trigger tracks cocking lerp
            targetTriggerRot = Mathf.Lerp(Trigger_Rot_Folded, Trigger_Rot_Ready, m_hammerCockLerp);
        }
        else if (m_isHalfCocked)
        {
            // Half-cocked: deployed ready to fire, safe
            targetTriggerRot = Trigger_Rot_Ready;
        }
        else if (m_isTriggerHeldAfterFire)
        {
            // Held down right after shot, wait for release or threshold keep-down
            targetTriggerRot = Mathf.Lerp(Trigger_Rot_Ready, Trigger_Rot_Pulled, m_triggerFloat);
        }
        else
        {
            // Holstered/Un-cocked/Pulled down: fold back inside frame flush
            targetTriggerRot = Trigger_Rot_Folded;
        }

        // Slowly swivel to position
        m_currentTriggerRot = Mathf.MoveTowards(m_currentTriggerRot, targetTriggerRot, Time.deltaTime * TriggerDeploySpeed);
        // Moves at TriggerDeploySpeed rather than snapping. For example, 35° at 350°/s takes 0.1
        // s.
        ApplyTriggerRotation(m_currentTriggerRot);

        // Trigger Threshold Firing check
        if (m_triggerFloat > TriggerThreshold && m_isHammerCocked)
        {
            // DropHammer also checks IsInBattery, so opening the latch while cocked blocks firing.
            DropHammer();
        }
    }

    /// <summary>
    /// Reads the current local Euler angles and replaces only the folding axis. A null Trigger is
    /// ignored.
    /// </summary>
    private void ApplyTriggerRotation(float angle)
    {
        if (Trigger == null)
        {
            return;
        }

        Vector3 eulers = Trigger.localEulerAngles;
        if (FoldingTriggerAxis == FVRPhysicalObject.Axis.X)
        {
            eulers.x = angle;
        }
        else if (FoldingTriggerAxis == FVRPhysicalObject.Axis.Y)
        {
            eulers.y = angle;
        }
        else
        {
            eulers.z = angle;
        }
        Trigger.localEulerAngles = eulers;
    }

    /// <summary>
    /// Requires full cock and battery. The hammer resets and the trigger is marked as held even
    /// when the chamber is empty or does not fire.
    /// </summary>
    public void DropHammer()
    {
        if (m_isHammerCocked && IsInBattery())
        {
            m_isHammerCocked = false;
            m_isHammerCocking = false;
            m_hammerCockLerp = 0f;
            m_isTriggerHeldAfterFire = true;

            // Play drop sound
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1.0f);

            // Fire the inline chamber
            if (CylinderLoaded && Chambers != null && CurChamber >= 0 && CurChamber < Chambers.Length)
            {
                // Sparks, fired flags, projectile, recoil and sound all follow only when the
                // chamber's Fire succeeds.
                if (Chambers[CurChamber].Fire())
                {
                    // Percussion cap sparks
                    if (PSystem_CapSparks != null && CapSparksEmitCount > 0)
                    {
                        PSystem_CapSparks.Emit(CapSparksEmitCount);
                    }

                    // Skips the flag when the cylinder has more chambers than m_firedChambers.
                    if (CurChamber < m_firedChambers.Length)
                    {
                        m_firedChambers[CurChamber] = true;
                    }

                    FVRFireArmChamber roundChamber = Chambers[CurChamber];
                    // Falls back to the barrel's muzzle point when GetMuzzle returns null.
                    Transform muzzleTransform = GetMuzzle();
                    if (muzzleTransform == null && AttachedBarrel != null)
                    {
                        muzzleTransform = AttachedBarrel.MuzzlePoint;
                    }

                    base.Fire(roundChamber, muzzleTransform, true, 1f, -1f);
                    FireMuzzleSmoke();

                    bool twoHandStabilized = IsTwoHandStabilized();
                    // The presence of AltGrip is passed as the stock flag to Recoil.
                    bool hasStock = AltGrip != null;
                    bool shoulderStabilized = IsShoulderStabilized();
                    Recoil(twoHandStabilized, hasStock, shoulderStabilized, null, 1f);

                    PlayAudioGunShot(roundChamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

                    // Clear cartridge if required
                    if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                    {
                        roundChamber.IsSpent = false;
                        roundChamber.UpdateProxyDisplay();
                        if (CurChamber < m_firedChambers.Length)
                        {
                            m_firedChambers[CurChamber] = false;
                        }
                    }
                    else
                    {
                        roundChamber.IsFull = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clamps the speed to at least 0.1, so the cock always completes within 10 s. It also clears
    /// half-cock and ease-down, letting a cock start from half-cock.
    /// </summary>
    public void CockHammer(float speed)
    {
        // Only initiate if not already cocked or in motion
        if (!m_isHammerCocked && !m_isHammerCocking && IsInBattery())
        {
            m_isHalfCocked = false;
            m_isEasingDown = false;
            m_decockHoldTimer = 0f;
            m_hammerCockLerp = 0f;
            m_hammerCockSpeed = Mathf.Max(0.1f, speed);
            m_isHammerCocking = true;
            PlayAudioEvent(FirearmAudioEventType.Prefire, 1.0f);
        }
    }

    /// <summary>
    /// Jumps straight to half-cock without animation, wipes any cock progress and does not advance
    /// the cylinder.
    /// </summary>
    public void EngageHalfCock()
    {
        if (!IsInBattery())
        {
            return;
        }

        m_isHalfCocked = true;
        m_isHammerCocking = false;
        m_isHammerCocked = false;
        m_isEasingDown = false;
        m_hammerCockLerp = 0f;
        m_decockHoldTimer = 0f;

        PlayAudioEvent(FirearmAudioEventType.Prefire, 1.2f);
    }

    /// <summary>
    /// There is no battery check here. The hammer eases from its current angle, and the cylinder
    /// does not advance.
    /// </summary>
    public void InitiateEaseDown()
    {
        m_decockHoldTimer = 0f;
        m_isHalfCocked = false;
        m_isHammerCocked = false;
        m_isHammerCocking = false;
        m_hammerCockLerp = 0f;
        m_isEasingDown = true;
        PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1.0f);
    }

    /// <summary>
    /// Slerps the proxy cylinder from the current chamber toward the next one by the cock progress.
    /// It sits on CurChamber when not cocking.
    /// </summary>
    private void UpdateCylinderVisuals()
    {
        float blendLerp = m_isHammerCocking ? m_hammerCockLerp : 0f;
        int nextCh;
        if (IsCylinderRotClockwise)
        {
            // With 5 chambers, clockwise from 4 gives 0. Counter-clockwise from 0 gives (0-1+5)%5
            // = 4.
            nextCh = (CurChamber + 1) % NumChambers;
        }
        else
        {
            nextCh = (CurChamber - 1 + NumChambers) % NumChambers;
        }

        if (ProxyCylinder != null && CylinderLoaded)
        {
            ProxyCylinder.localRotation = Quaternion.Slerp(GetLocalRotationFromCylinder(CurChamber), GetLocalRotationFromCylinder(nextCh), blendLerp);
        }
    }

    /// <summary>
    /// Matches the loader's chambers to fired flags by index. Entries beyond m_firedChambers are
    /// left alone, and a fired flag shows the spent cap.
    /// </summary>
    private void ApplyCapVisualsToEjectedSpeedloader(Speedloader loader)
    {
        if (loader == null || loader.Chambers == null || Chambers == null)
        {
            return;
        }

        for (int i = 0; i < loader.Chambers.Count; i++)
        {
            if (loader.Chambers[i] != null && i < m_firedChambers.Length)
            {
                if (m_firedChambers[i])
                {
                    if (loader.Chambers[i].ShowOnSpent != null) loader.Chambers[i].ShowOnSpent.SetActive(true);
                    if (loader.Chambers[i].ShowOnUnspent != null) loader.Chambers[i].ShowOnUnspent.SetActive(false);
                }
                else
                {
                    if (loader.Chambers[i].ShowOnSpent != null) loader.Chambers[i].ShowOnSpent.SetActive(false);
                    if (loader.Chambers[i].ShowOnUnspent != null) loader.Chambers[i].ShowOnUnspent.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Hiding turns off each listed controller model. Showing is handed to
    /// hand.UpdateControllerDefinition instead of re-enabling the models one by one.
    /// </summary>
    private void SetHandControllerVisibility(FVRViveHand hand, bool visible)
    {
        if (hand == null)
        {
            return;
        }

        if (!visible)
        {
            if (hand.Display_Controller != null) hand.Display_Controller.SetActive(false);
            if (hand.Display_Controller_Quest2 != null) hand.Display_Controller_Quest2.SetActive(false);
            if (hand.Display_Controller_Quest3 != null) hand.Display_Controller_Quest3.SetActive(false);
            if (hand.Display_Controller_Touch != null) hand.Display_Controller_Touch.SetActive(false);
            if (hand.Display_Controller_Index != null) hand.Display_Controller_Index.SetActive(false);
            if (hand.Display_Controller_Vive != null) hand.Display_Controller_Vive.SetActive(false);
            if (hand.Display_Controller_WMR != null) hand.Display_Controller_WMR.SetActive(false);
            if (hand.Display_Controller_RiftS != null) hand.Display_Controller_RiftS.SetActive(false);
            if (hand.Display_Controller_Cosmos != null) hand.Display_Controller_Cosmos.SetActive(false);
            if (hand.Display_Controller_HPR2 != null) hand.Display_Controller_HPR2.SetActive(false);
        }
        else
        {
            hand.UpdateControllerDefinition();
        }
    }

    /// <summary>
    /// Hand motion along the revolver's up axis feeds the spin rate. A small pull depending on
    /// orientation, a clamp and decay follow. When not spinning, the holder eases back to its
    /// stored pose.
    /// </summary>
    public void UpdateSpinning()
    {
        if (!IsHeld || !CanSpin)
        {
            m_isSpinning = false;
        }

        if (m_isSpinning)
        {
            Vector3 velDir = Vector3.zero;
            if (m_hand != null)
            {
                velDir = m_hand.Input.VelLinearWorld;
            }

            // The direction dot is in -1..1, and the clamp limits it to the hand's speed. For
            // example, at 0.3 m/s it contributes at most 0.3.
            float forwardVel = Vector3.Dot(velDir.normalized, transform.up);
            forwardVel = Mathf.Clamp(forwardVel, -velDir.magnitude, velDir.magnitude);

            // Above 90, only input in the spin's direction adds rate; opposite input does not
            // brake.
            if (Mathf.Abs(m_xSpinVel) < 90f || Mathf.Sign(forwardVel) == Mathf.Sign(m_xSpinVel))
            {
                // For example, hand motion fully along up at 2 m/s gives 1 × 0.02 × 600 = 12 per
                // 0.02 s step.
                m_xSpinVel += forwardVel * Time.deltaTime * 600f;
            }

            // Below 90, a push of 50/s is added depending on whether the revolver's up axis points
            // below or above the horizon, with the sign of the current spin.
            if (Mathf.Abs(m_xSpinVel) < 90f)
            {
                if (Vector3.Dot(transform.up, Vector3.down) >= 0f && Mathf.Sign(m_xSpinVel) >= 0f)
                {
                    m_xSpinVel += Time.deltaTime * 50f;
                }
                if (Vector3.Dot(transform.up, Vector3.down) < 0f && Mathf.Sign(m_xSpinVel) < 0f)
                {
                    m_xSpinVel -= Time.deltaTime * 50f;
                }
            }

            m_xSpinVel = Mathf.Clamp(m_xSpinVel, -500f, 500f);
            // At the 500 cap, the angle advances 2500°/s.
            m_xSpinRot += m_xSpinVel * Time.deltaTime * 5f;

            if (PoseSpinHolder != null)
            {
                PoseSpinHolder.localEulerAngles = new Vector3(m_xSpinRot, 0f, 0f);
            }

            // A click and haptic buzz fire once per pass through 260–280° when the rate exceeds
            // 40. Leaving the window re-arms it.
            float normRot = Mathf.Repeat(m_xSpinRot, 360f);
            if (normRot >= 260f && normRot <= 280f)
            {
                if (!m_spinAudioTriggeredThisRev && Mathf.Abs(m_xSpinVel) > 40f)
                {
                    m_spinAudioTriggeredThisRev = true;

                    // Play SpinAudioEvent
                    if (SpinAudioEvent != null)
                    {
                        SM.PlayGenericSound(SpinAudioEvent, transform.position);
                    }

                    // Play haptics on primary hand
                    if (m_hand != null)
                    {
                        m_hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
                    }
                }
            }
            else
            {
                m_spinAudioTriggeredThisRev = false;
            }

            // Decay: each 0.02 s step keeps about 98.8% of the rate.
            m_xSpinVel = Mathf.Lerp(m_xSpinVel, 0f, Time.deltaTime * 0.6f);
        }
        else
        {
            m_xSpinVel = 0f;
            m_spinAudioTriggeredThisRev = false;

            if (PoseSpinHolder != null)
            {
                // Returns to the stored pose at up to 500°/s. m_xSpinRot follows the holder, so
                // the next spin starts from its current angle.
                PoseSpinHolder.localRotation = Quaternion.RotateTowards(PoseSpinHolder.localRotation, m_storedSpinHolderRot, Time.deltaTime * 500f);
                m_xSpinRot = PoseSpinHolder.localEulerAngles.x;
            }
            else
            {
                m_xSpinRot = 0f;
            }
        }
    }

    /// <summary>
    /// A drop fires only in this case: no transfer bar, impact with a body that has no rigidbody, a
    /// loaded live chamber, the hammer at rest, relative speed above 2 m/s, more than 2.9 s since
    /// the last drop discharge, and in battery.
    /// </summary>
    public override void OnCollisionEnter(Collision col)
    {
        base.OnCollisionEnter(col);

        // Drop hammer on static/high-velocity falls if not in safety
        if (!HasTransferBarSafety && col.collider.attachedRigidbody == null && CylinderLoaded && Chambers != null && CurChamber >= 0 && CurChamber < Chambers.Length)
        {
            if (Chambers[CurChamber].IsFull && !Chambers[CurChamber].IsSpent && !m_isHammerCocked && !m_isHammerCocking && !m_isHalfCocked && !m_isEasingDown)
            {
                if (col.relativeVelocity.magnitude > 2f && m_timeSinceColFire > 2.9f && IsInBattery())
                {
                    m_timeSinceColFire = 0f;
                    // Setting the cocked flag lets DropHammer pass its guard. The current chamber
                    // fires without the cylinder advancing.
                    m_isHammerCocked = true;
                    DropHammer();
                }
            }
        }
    }
}
