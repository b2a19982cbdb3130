// Stands in for the game's own assembly (namespace FistVR): firearms, chambers, cylinders and
// attachments. Shots, recoil and gun sounds print one line each.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRFireArm : FVRPhysicalObject
    {
        public Transform MuzzlePos;
        public FireArmRoundType RoundType;
        public bool m_hasTriggeredUpSinceBegin;
        public Suppressor CurrentSuppressor;
        public MuzzleBrake CurrentMuzzleBrake;
        public AttachableMeleeWeapon CurrentAttachableMeleeWeapon;
        private readonly List<MuzzleDevice> m_muzzleDevices = new List<MuzzleDevice>();
        private Transform m_currentMuzzle;

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            m_hasTriggeredUpSinceBegin = false;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            if (hand.Input.TriggerFloat < 0.15f)
            {
                m_hasTriggeredUpSinceBegin = true;
            }
        }

        public Transform GetMuzzle()
        {
            return m_currentMuzzle;
        }

        /// <summary>
        /// This stub always takes MuzzlePos and ignores the registered muzzle devices, while the
        /// game sets an attached muzzle device's muzzle as the current one.
        /// </summary>
        public void UpdateCurrentMuzzle()
        {
            m_currentMuzzle = MuzzlePos;
        }

        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, float velocityMult, float rangeOverride)
        {
            Console.WriteLine("[" + name + "] shot fired from " + muzzle.position + " toward " + muzzle.forward + ", suppressed: " + IsSuppressed());
        }

        public void FireMuzzleSmoke()
        {
            Console.WriteLine("[" + name + "] muzzle smoke");
        }

        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, object profile, float mult)
        {
            Console.WriteLine("[" + name + "] recoil (two-hand: " + twoHandStabilized + ", stock: " + foregripStabilized + ", shoulder: " + shoulderStabilized + ")");
        }

        /// <summary>
        /// The other hand is empty and its palm within 0.15 m of the gun.
        /// </summary>
        public bool IsTwoHandStabilized()
        {
            FVRViveHand other = m_hand != null ? m_hand.OtherHand : null;
            return other != null && other.CurrentInteractable == null && other.PalmTransform != null
                && Vector3.Distance(other.PalmTransform.position, transform.position) < 0.15f;
        }

        /// <summary>
        /// These guns have no stock to put to a shoulder.
        /// </summary>
        public bool IsShoulderStabilized()
        {
            return false;
        }

        public void PlayAudioEvent(FirearmAudioEventType eventType, float pitch)
        {
            Console.WriteLine("[" + name + "] sound " + eventType + " (pitch " + pitch + ")");
        }

        public void PlayAudioGunShot(FireArmRoundClass round, FVRSoundEnvironment environment, float pitch)
        {
            Console.WriteLine("[" + name + "] gunshot " + round + " in " + environment + (IsSuppressed() ? ", suppressed" : ""));
        }

        public bool IsSuppressed()
        {
            return CurrentSuppressor != null;
        }

        public void RegisterMuzzleDevice(MuzzleDevice device)
        {
            if (!m_muzzleDevices.Contains(device))
            {
                m_muzzleDevices.Add(device);
            }
        }

        public void DeRegisterMuzzleDevice(MuzzleDevice device)
        {
            m_muzzleDevices.Remove(device);
        }

        public void RegisterSuppressor(Suppressor suppressor)
        {
            CurrentSuppressor = suppressor;
        }

        public void RegisterMuzzleBrake(MuzzleBrake brake)
        {
            CurrentMuzzleBrake = brake;
        }

        public void RegisterAttachedMeleeWeapon(AttachableMeleeWeapon weapon)
        {
            CurrentAttachableMeleeWeapon = weapon;
        }
    }

    /// <summary>
    /// A gun with a removable cylinder. The cylinder comes out as a loose Speedloader and goes back
    /// in when a Speedloader meets the gun's reload well.
    /// </summary>
    public class RevolvingShotgun : FVRFireArm
    {
        public enum FireSelectorModeType
        {
            Safe
        }

        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
            public float SelectorPosition;
        }

        private static int s_ejectedCount;

        public bool DoesCylinderRotate = true;
        public bool m_isHammerLocked;
        public bool m_shouldRecock;
        public bool DoesFiringRecock = true;
        public int NumChambers;
        public FVRFireArmChamber[] Chambers;
        public bool IsCylinderRotClockwise = true;
        public Transform ProxyCylinder;
        public bool CylinderLoaded;
        public float EjectDelay;
        public Transform Trigger;
        public FireSelectorMode[] FireSelector_Modes;
        public int m_fireSelectorMode;
        private int m_curChamber;
        private float m_loadTime;

        /// <summary>
        /// Wraps into 0..NumChambers-1 both ways.
        /// </summary>
        public int CurChamber
        {
            get { return m_curChamber; }
            set { m_curChamber = NumChambers > 0 ? ((value % NumChambers) + NumChambers) % NumChambers : 0; }
        }

        public Quaternion GetLocalRotationFromCylinder(int chamber)
        {
            return Quaternion.Euler(0f, 0f, chamber * 360f / NumChambers);
        }

        internal void LoadCylinder(Speedloader loader)
        {
            for (int i = 0; i < Chambers.Length && i < loader.Chambers.Count; i++)
            {
                Chambers[i].IsFull = loader.Chambers[i].IsLoaded;
                Chambers[i].IsSpent = loader.Chambers[i].IsSpent;
                Chambers[i].RoundClass = loader.Chambers[i].LoadedClass;
            }
            CylinderLoaded = true;
            m_loadTime = Time.time;
            Console.WriteLine("[" + name + "] loads " + loader.name);
            loader.ForceBreakInteraction();
            Destroy(loader.gameObject);
        }

        /// <summary>
        /// Gives the cylinder back as a loose Speedloader holding the chambers' rounds, or null
        /// while EjectDelay seconds have not passed since loading.
        /// </summary>
        public Speedloader EjectCylinder()
        {
            if (!CylinderLoaded || Time.time - m_loadTime < EjectDelay)
            {
                return null;
            }
            GameObject go = new GameObject("cylinder" + (++s_ejectedCount));
            Transform from = ProxyCylinder != null ? ProxyCylinder : transform;
            go.transform.position = from.position;
            go.transform.rotation = from.rotation;
            go.AddComponent<Rigidbody>();
            go.AddComponent<Collider>();
            Speedloader loader = go.AddComponent<Speedloader>();
            for (int i = 0; i < Chambers.Length; i++)
            {
                SpeedloaderChamber chamber = new GameObject("Chamber" + i).AddComponent<SpeedloaderChamber>();
                chamber.transform.parent = go.transform;
                chamber.IsLoaded = Chambers[i].IsFull;
                chamber.IsSpent = Chambers[i].IsSpent;
                chamber.LoadedClass = Chambers[i].RoundClass;
                chamber.ShowOnSpent = new GameObject("Spent");
                chamber.ShowOnUnspent = new GameObject("Unspent");
                chamber.ShowOnSpent.transform.parent = chamber.transform;
                chamber.ShowOnUnspent.transform.parent = chamber.transform;
                chamber.ShowOnSpent.SetActive(false);
                chamber.ShowOnUnspent.SetActive(false);
                loader.Chambers.Add(chamber);
                Chambers[i].Unload();
                Chambers[i].UpdateProxyDisplay();
            }
            CylinderLoaded = false;
            FrameLoop.Awaken(go);
            Console.WriteLine("[" + name + "] ejects " + go.name);
            return loader;
        }
    }

    public class Revolver : FVRFireArm
    {
        public FVRFireArmChamber[] Chambers;
        public bool IsDoubleActionTrigger;

        /// <summary>
        /// The classes of the loaded rounds, spent or not; none without a chamber array.
        /// </summary>
        public List<FireArmRoundClass> GetChamberRoundList()
        {
            List<FireArmRoundClass> rounds = new List<FireArmRoundClass>();
            foreach (FVRFireArmChamber chamber in Chambers ?? new FVRFireArmChamber[0])
            {
                if (chamber.IsFull)
                {
                    rounds.Add(chamber.RoundClass);
                }
            }
            return rounds;
        }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public bool IsFull;
        public bool IsSpent;
        public FireArmRoundClass RoundClass;
        public GameObject ShowOnSpent;
        public GameObject ShowOnUnspent;

        /// <summary>
        /// True for a full, unspent chamber, which is then spent and shows its spent cap.
        /// </summary>
        public bool Fire()
        {
            if (!IsFull || IsSpent)
            {
                return false;
            }
            IsSpent = true;
            UpdateProxyDisplay();
            return true;
        }

        public void Unload()
        {
            IsFull = false;
            IsSpent = false;
        }

        /// <summary>
        /// Shows the cap that the chamber holds: spent, unspent or none.
        /// </summary>
        public void UpdateProxyDisplay()
        {
            if (ShowOnSpent != null)
            {
                ShowOnSpent.SetActive(IsFull && IsSpent);
            }
            if (ShowOnUnspent != null)
            {
                ShowOnUnspent.SetActive(IsFull && !IsSpent);
            }
        }

        public FireArmRoundClass GetRound()
        {
            return RoundClass;
        }
    }

    /// <summary>
    /// A loose cylinder. It loads into a gun with no cylinder when it meets an enabled, active
    /// collider tagged FVRFireArmReloadTriggerWell.
    /// </summary>
    public class Speedloader : FVRPhysicalObject
    {
        public List<SpeedloaderChamber> Chambers = new List<SpeedloaderChamber>();

        private void OnTriggerEnter(Collider other)
        {
            if (!other.enabled || !other.gameObject.activeInHierarchy || !other.CompareTag("FVRFireArmReloadTriggerWell"))
            {
                return;
            }
            RevolvingShotgun gun = other.GetComponentInParent<RevolvingShotgun>();
            if (gun != null && !gun.CylinderLoaded)
            {
                gun.LoadCylinder(this);
            }
        }
    }

    public class SpeedloaderChamber : MonoBehaviour
    {
        public bool IsLoaded;
        public bool IsSpent;
        public FireArmRoundClass LoadedClass;
        public GameObject ShowOnSpent;
        public GameObject ShowOnUnspent;
    }

    public enum FVRFireArmAttachementMountType
    {
        Muzzle
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public bool ParentToThis;
        public List<FVRFireArmAttachmentMount> SubMounts;
        public List<FVRFireArmAttachment> AttachmentsList = new List<FVRFireArmAttachment>();
        public FVRPhysicalObject MyObject;
        public FVRPhysicalObject Parent;
        public FVRFireArmAttachementMountType Type;
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        public bool IsPickUpLocked;
        public FVRFireArmAttachmentInterface AttachmentInterface;
    }

    /// <summary>
    /// The part of an attachment that a hand grabs; its trigger collider can be switched off.
    /// </summary>
    public class FVRFireArmAttachmentInterface : FVRInteractiveObject
    {
        public void SetTriggerState(bool on)
        {
            Collider trigger = GetComponent<Collider>();
            if (trigger != null)
            {
                trigger.enabled = on;
            }
        }
    }

    public class MuzzleDevice : FVRFireArmAttachment
    {
    }

    public class Suppressor : MuzzleDevice
    {
    }

    public class MuzzleBrake : MuzzleDevice
    {
    }

    public class AttachableMeleeWeapon : FVRFireArmAttachment
    {
    }
}
