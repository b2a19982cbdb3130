// Stands in for the Unity engine's physics, audio, particle and rendering components. There is no
// physics engine or renderer: they hold state, and sounds and particles print what a player would
// hear or see.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// The Rigidbody on this object or the nearest parent.
        /// </summary>
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; private set; }
        public Vector3 relativeVelocity { get; private set; }
    }

    public enum ForceMode
    {
        Impulse
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;

        /// <summary>
        /// An impulse about the body's own axes, for a body of unit inertia.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            angularVelocity = angularVelocity + transform.TransformDirection(torque);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("[" + name + "] plays " + clip.name);
        }

        public void Stop()
        {
            Console.WriteLine("[" + name + "] stops");
        }
    }

    public class ParticleSystem : Component
    {
        public void Emit(int count)
        {
            Console.WriteLine("[" + name + "] emits " + count + " particles");
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();

        public Material()
        {
        }

        internal Material(Material source)
        {
            m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            m_offsets[propertyName] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 offset;
            return m_offsets.TryGetValue(propertyName, out offset) ? offset : Vector2.zero;
        }
    }

    public class MeshRenderer : Component
    {
        private Material m_instance;

        public Material sharedMaterial { get; set; }

        /// <summary>
        /// The first read gives this renderer its own copy of the shared material.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_instance == null || sharedMaterial != m_instance)
                {
                    m_instance = new Material(sharedMaterial);
                    m_instance.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }
}
