// Stands in for the game's own assembly (namespace FistVR): interactive and physical objects, the
// player's hands and quickbelt slots, doing the game's part around the scripts.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    /// <summary>
    /// The layer number is this name's place in a list of names in the order first seen here, so
    /// the first new name gets 1. In Unity a layer's number is fixed by the project's layer
    /// settings instead.
    /// </summary>
    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool IsHeld;
        public FVRViveHand m_hand;

        public virtual void Awake()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void FVRUpdate()
        {
        }

        public virtual void FVRFixedUpdate()
        {
        }

        public virtual void UpdateInteraction(FVRViveHand hand)
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            IsHeld = true;
            m_hand = hand;
            hand.CurrentInteractable = this;
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            IsHeld = false;
            m_hand = null;
            if (hand.CurrentInteractable == this)
            {
                hand.CurrentInteractable = null;
            }
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }

        public virtual bool IsInteractable()
        {
            return true;
        }

        public void ForceBreakInteraction()
        {
            if (IsHeld && m_hand != null)
            {
                EndInteraction(m_hand);
            }
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis
        {
            X,
            Y,
            Z
        }

        public enum InterpStyle
        {
            Translate,
            Rotation
        }

        public class MovementParams
        {
            public bool IsLongThrowable;
        }

        // Layer numbers in order of first use; Default is 0.
        private static readonly List<string> s_layers = new List<string> { "Default" };

        public Rigidbody RootRigidbody;
        public Collider[] m_colliders;
        public bool UsesGravity = true;
        public FVRQuickBeltSlot QuickbeltSlot;
        public bool IsAltHeld;
        public FVRInteractiveObject AltGrip;
        public MovementParams MP = new MovementParams();
        public List<FVRFireArmAttachmentMount> AttachmentMounts = new List<FVRFireArmAttachmentMount>();
        public List<FVRFireArmAttachment> Attachments = new List<FVRFireArmAttachment>();

        public override void Awake()
        {
            base.Awake();
            m_colliders = GetComponentsInChildren<Collider>(true);
            RootRigidbody = GetComponent<Rigidbody>();
        }

        public void SetAllCollidersToLayer(bool triggersToo, string layerName)
        {
            if (!s_layers.Contains(layerName))
            {
                s_layers.Add(layerName);
            }
            foreach (Collider c in m_colliders)
            {
                if (c != null && (triggersToo || !c.isTrigger))
                {
                    // The number given is this name's place in s_layers. For example, "Default" is
                    // 0 and the first other name asked for becomes 1, whatever layer that name has
                    // in Unity's layer settings.
                    c.gameObject.layer = s_layers.IndexOf(layerName);
                }
            }
        }

        public virtual void SetQuickBeltSlot(FVRQuickBeltSlot slot)
        {
            QuickbeltSlot = slot;
        }

        public void RegisterAttachment(FVRFireArmAttachment attachment)
        {
            if (!Attachments.Contains(attachment))
            {
                Attachments.Add(attachment);
            }
        }

        public void DeRegisterAttachment(FVRFireArmAttachment attachment)
        {
            Attachments.Remove(attachment);
        }

        public void StoreAndDestroyRigidbody()
        {
            if (RootRigidbody != null)
            {
                Destroy(RootRigidbody);
                RootRigidbody = null;
            }
        }

        public void RecoverRigidbody()
        {
            if (RootRigidbody == null)
            {
                RootRigidbody = gameObject.AddComponent<Rigidbody>();
            }
        }

        /// <summary>
        /// Moves the object under a new parent, or to the scene root, where it stands.
        /// </summary>
        public void SetParentage(Transform newParent)
        {
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            transform.parent = newParent;
            transform.position = position;
            transform.rotation = rotation;
        }

        public virtual void OnCollisionEnter(Collision col)
        {
        }
    }

    /// <summary>
    /// A player's hand. Each frame it works out the Down/Up flags of its input from the change
    /// since the last frame, then drives the object it holds.
    /// </summary>
    public class FVRViveHand : MonoBehaviour
    {
        public class HandInput
        {
            public float TriggerFloat;
            public bool TouchpadPressed;
            public bool TouchpadDown;
            public bool TouchpadTouched;
            public bool TouchpadTouchUp;
            public Vector2 TouchpadAxes;
            public bool AXButtonPressed;
            public bool AXButtonDown;
            public bool BYButtonPressed;
            public bool BYButtonDown;
            public bool IsGrabbing;
            public Vector3 VelLinearWorld;
            public Vector3 VelAngularLocal;
        }

        public class HapticBuzzer
        {
            public string Buzz_BeginInteraction = "begin interaction";
        }

        public HandInput Input = new HandInput();
        public FVRViveHand OtherHand;
        public FVRInteractiveObject CurrentInteractable;
        public bool IsInStreamlinedMode;
        public Transform PalmTransform;
        public bool HasInit;
        public HapticBuzzer Buzzer = new HapticBuzzer();

        public GameObject Display_Controller;
        public GameObject Display_Controller_Quest2;
        public GameObject Display_Controller_Quest3;
        public GameObject Display_Controller_Touch;
        public GameObject Display_Controller_Index;
        public GameObject Display_Controller_Vive;
        public GameObject Display_Controller_WMR;
        public GameObject Display_Controller_RiftS;
        public GameObject Display_Controller_Cosmos;
        public GameObject Display_Controller_HPR2;

        private bool m_wasTouchpadPressed;
        private bool m_wasTouchpadTouched;
        private bool m_wasAXPressed;
        private bool m_wasBYPressed;

        private void Awake()
        {
            HasInit = true;
        }

        private void Update()
        {
            Input.TouchpadDown = Input.TouchpadPressed && !m_wasTouchpadPressed;
            Input.TouchpadTouchUp = !Input.TouchpadTouched && m_wasTouchpadTouched;
            Input.AXButtonDown = Input.AXButtonPressed && !m_wasAXPressed;
            Input.BYButtonDown = Input.BYButtonPressed && !m_wasBYPressed;
            m_wasTouchpadPressed = Input.TouchpadPressed;
            m_wasTouchpadTouched = Input.TouchpadTouched;
            m_wasAXPressed = Input.AXButtonPressed;
            m_wasBYPressed = Input.BYButtonPressed;

            if (CurrentInteractable != null && CurrentInteractable.m_hand == this)
            {
                CurrentInteractable.UpdateInteraction(this);
            }
        }

        /// <summary>
        /// Takes the object when it allows it, letting go of what the hand held before; the object
        /// leaves the other hand and its quickbelt slot.
        /// </summary>
        public bool Grab(FVRInteractiveObject obj)
        {
            if (!obj.IsInteractable())
            {
                return false;
            }
            Release();
            if (OtherHand != null && OtherHand.CurrentInteractable == obj)
            {
                OtherHand.Release();
            }
            FVRPhysicalObject physical = obj as FVRPhysicalObject;
            if (physical != null && physical.QuickbeltSlot != null)
            {
                physical.SetQuickBeltSlot(null);
            }
            obj.BeginInteraction(this);
            return true;
        }

        /// <summary>
        /// Lets go; a physical object leaves with the hand's velocity.
        /// </summary>
        public void Release()
        {
            FVRInteractiveObject obj = CurrentInteractable;
            if (obj == null)
            {
                return;
            }
            obj.EndInteraction(this);
            FVRPhysicalObject physical = obj as FVRPhysicalObject;
            if (physical != null && physical.RootRigidbody != null)
            {
                physical.RootRigidbody.velocity = Input.VelLinearWorld;
            }
        }

        public void ForceSetInteractable(FVRInteractiveObject obj)
        {
            CurrentInteractable = obj;
        }

        public void Buzz(string profile)
        {
            // Only writes the hand's name and the profile to the console, so no controller
            // vibrates, where the game's hand buzzes the controller.
            System.Console.WriteLine("[" + name + "] buzz (" + profile + ")");
        }

        /// <summary>
        /// Shows the current controller's model again.
        /// </summary>
        public void UpdateControllerDefinition()
        {
            if (Display_Controller != null)
            {
                Display_Controller.SetActive(true);
            }
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
    }
}
