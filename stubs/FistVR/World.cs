// Stands in for the game's own assembly (namespace FistVR): the game manager that drives the
// interactive objects, the player's body and scene settings, sounds, ammo names and materials.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    /// <summary>
    /// The game manager: every live interactive object gets FVRFixedUpdate each fixed step and
    /// FVRUpdate each frame.
    /// </summary>
    public class GM : MonoBehaviour
    {
        public static FVRPlayerBody CurrentPlayerBody { get; set; }
        public static FVRSceneSettings CurrentSceneSettings { get; set; }

        private static List<FVRInteractiveObject> LiveInteractives()
        {
            List<FVRInteractiveObject> found = new List<FVRInteractiveObject>();
            foreach (GameObject go in FrameLoop.Objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (FVRInteractiveObject obj in go.GetComponents<FVRInteractiveObject>())
                    {
                        if (obj.enabled)
                        {
                            found.Add(obj);
                        }
                    }
                }
            }
            return found;
        }

        private void FixedUpdate()
        {
            foreach (FVRInteractiveObject obj in LiveInteractives())
            {
                obj.FVRFixedUpdate();
            }
        }

        private void Update()
        {
            foreach (FVRInteractiveObject obj in LiveInteractives())
            {
                obj.FVRUpdate();
            }
        }
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        public bool IsInfiniteAmmo;
        public FVRSoundEnvironment SoundEnvironment;
        public int IFF;

        public FVRSoundEnvironment GetCurrentSoundEnvironment()
        {
            return SoundEnvironment;
        }

        public int GetPlayerIFF()
        {
            return IFF;
        }
    }

    public class FVRSceneSettings : MonoBehaviour
    {
        public bool IsAmmoInfinite;
        public float MaxImpactSoundEventDistance = 50f;

        public void OnPerceiveableSound(float loudness, float range, Vector3 position, int iff, object source)
        {
            Console.WriteLine("sonic event: loudness " + loudness.ToString("0.##") + ", range " + range.ToString("0.##") + " at " + position + ", iff " + iff);
        }
    }

    public class AudioEvent
    {
        public string Name;
    }

    public static class SM
    {
        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 position)
        {
            // Only writes the event's name and position to the console, so no audio is played,
            // where the game's sound manager plays the sound.
            Console.WriteLine("sound " + audioEvent.Name + " at " + position);
        }

        public static float GetImpactSoundVolumeMultFromMaterial(MatSoundType soundType)
        {
            switch (soundType)
            {
                case MatSoundType.Grass:
                    return 0.5f;
                case MatSoundType.Metal:
                    return 1.5f;
                default:
                    return 1f;
            }
        }
    }

    public static class AM
    {
        /// <summary>
        /// "a45_Colt" and FMJ give "45 Colt FMJ".
        /// </summary>
        public static string GetFullRoundName(FireArmRoundType roundType, FireArmRoundClass roundClass)
        {
            return roundType.ToString().TrimStart('a').Replace('_', ' ') + " " + roundClass;
        }
    }

    public enum FirearmAudioEventType
    {
        HammerHit,
        Prefire,
        TriggerReset
    }

    public enum FVRSoundEnvironment
    {
        Forest
    }

    public enum FireArmRoundType
    {
        a36_Ball,
        a45_Colt
    }

    public enum FireArmRoundClass
    {
        FMJ
    }

    public enum MatSoundType
    {
        None,
        Concrete,
        Grass,
        Metal
    }

    public class MatDef
    {
        public MatSoundType SoundType;
    }

    public class PMat : MonoBehaviour
    {
        public MatDef MatDef;
    }
}
