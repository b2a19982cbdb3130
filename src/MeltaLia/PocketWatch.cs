/*
 * Pocket watch object whose three hands show the system's local time and whose lid opens and
 * closes on hand input. Update sets each hand's rotation about local X from DateTime.Now and eases
 * WatchLid toward the open or closed angles. UpdateInteraction calls ToggleLid on a face-button
 * press in streamlined mode, or on a vertical touchpad swipe otherwise. ToggleLid flips isOpen,
 * plays the matching clip, and starts or stops a coroutine that ticks every second while open.
 */
using System.Collections;
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class PocketWatch : FVRPhysicalObject
    {
        [SerializeField]
        private GameObject secondsHandle;
        [SerializeField]
        private GameObject minutesHandle;
        [SerializeField]
        private GameObject hoursHandle;

        public Transform WatchLid;

        [SerializeField]
        private AudioSource openCloseAudioSource;
        [SerializeField]
        private AudioClip openClip;
        [SerializeField]
        private AudioClip closeClip;

        [SerializeField]
        private AudioSource tickingAudioSource;
        [SerializeField]
        private AudioClip tickingClip;
        private Coroutine tickingCoroutine;

        private float secondsMultiplier = 1f;

        public float openRotationX = 90f;
        public float openRotationY = 0f;
        public float openRotationZ = 0f;

        public float closeRotationX = 0f;
        public float closeRotationY = 0f;
        public float closeRotationZ = 0f;

        /// <summary>
        /// Each frame covers deltaTime * rotationSpeed of the remaining rotation. At 5 and 60 fps
        /// that is about 8% per frame, so the lid eases out.
        /// </summary>
        public float rotationSpeed = 5f;

        private bool isOpen = false;
        /// <summary>
        /// True between a recorded touch start and the touch-up that ends the swipe.
        /// </summary>
        private bool isTouching = false;

        private Vector2 initTouch = Vector2.zero;
        private Vector2 LastTouchPoint = Vector2.zero;

        private void Update()
        {
            System.DateTime now = System.DateTime.Now;

            int seconds = now.Second;
            int minutes = now.Minute;
            int hours = now.Hour;

            // Six degrees per second or minute, 30 per hour plus 0.5 per minute. At 3:30 the hour
            // hand sits at 105 degrees, and hour 15 gives 465, the same position.
            float secondsAngle = seconds * 6f;
            float minutesAngle = minutes * 6f + (seconds * 0.1f);
            float hoursAngle = (hours * 30f) + (minutes * 0.5f);

            // Angles are negated, so the hands turn in the negative direction about their local X
            // axes.
            secondsHandle.transform.localRotation = Quaternion.Euler(-secondsAngle, 0f, 0f);
            minutesHandle.transform.localRotation = Quaternion.Euler(-minutesAngle, 0f, 0f);
            hoursHandle.transform.localRotation = Quaternion.Euler(-hoursAngle, 0f, 0f);

            Quaternion targetWatchRotation = isOpen
                ? Quaternion.Euler(openRotationX, openRotationY, openRotationZ)
                : Quaternion.Euler(closeRotationX, closeRotationY, closeRotationZ);

            WatchLid.localRotation = Quaternion.Lerp(WatchLid.localRotation, targetWatchRotation, Time.deltaTime * rotationSpeed);
        }

        public void ToggleLid()
        {
            isOpen = !isOpen;
            if (isOpen)
            {
                openCloseAudioSource.PlayOneShot(openClip);
                // The null check stops a second ticking loop from starting.
                if (tickingCoroutine == null)
                {
                    tickingCoroutine = StartCoroutine(PlayTickingSound());
                }
            }
            else
            {
                openCloseAudioSource.PlayOneShot(closeClip);
                if (tickingCoroutine != null)
                {
                    StopCoroutine(tickingCoroutine);
                    tickingCoroutine = null;
                }
                // Stopping the source also cuts off a tick that PlayOneShot has already started.
                tickingAudioSource.Stop();
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown || hand.Input.AXButtonDown)
                {
                    ToggleLid();
                }
            }
            else
            {
                // A zero axis reading is not taken as a start point; only the first nonzero
                // position of a touch is recorded.
                if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
                {
                    isTouching = true;
                    initTouch = hand.Input.TouchpadAxes;
                }

                if (hand.Input.TouchpadTouchUp && isTouching)
                {
                    isTouching = false;
                    // LastTouchPoint still holds the previous frame's axes here. Example: a start
                    // at y 0.6 and a last reading at -0.2 gives -0.8, past the 0.5 limit, so the
                    // lid toggles.
                    Vector2 diff = LastTouchPoint - initTouch;
                    if (diff.y > 0.5f || diff.y < -0.5f)
                    {
                        ToggleLid();
                    }
                    initTouch = Vector2.zero;
                    LastTouchPoint = Vector2.zero;
                }

                LastTouchPoint = hand.Input.TouchpadAxes;
            }
        }

        IEnumerator PlayTickingSound()
        {
            while (true)
            {
                tickingAudioSource.PlayOneShot(tickingClip);
                // WaitForSeconds follows scaled game time, so the ticks need not line up with the
                // hands' clock seconds.
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
