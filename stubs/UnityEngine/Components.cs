// Stand-in for the Unity engine: the built-in components (physics, audio, animation, sprites, camera,
// UI image, input), with only the members that src/ and the start call. Nothing is rendered or heard:
// what would be is recorded.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;

        /// <summary>With a mass of 1, an impulse adds straight to the velocity.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            linearVelocity = linearVelocity + (mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual Vector2 extent => Vector2.zero;
        internal Vector2 centre => (Vector2)transform.position + offset;

        internal bool Overlaps(Vector2 point, Vector2 size)
        {
            return System.Math.Abs(centre.x - point.x) < (extent.x + size.x) / 2 && System.Math.Abs(centre.y - point.y) < (extent.y + size.y) / 2;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 extent => size;
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    /// <summary>Moves bodies by their velocity and reports new contacts; bodies pass through each other.</summary>
    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Step()
        {
            foreach (Rigidbody2D body in Engine.All<Rigidbody2D>())
            {
                body.transform.position = body.transform.position + (Vector3)(body.linearVelocity * Time.fixedDeltaTime);
            }
            List<Collider2D> colliders = Engine.All<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    if ((a.GetComponent<Rigidbody2D>() || b.GetComponent<Rigidbody2D>()) && a.Overlaps(b.centre, b.extent))
                    {
                        now.Add((a, b));
                        if (!touching.Contains((a, b)))
                        {
                            Touch(a.gameObject, b.gameObject);
                            Touch(b.gameObject, a.gameObject);
                        }
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        private static void Touch(GameObject target, GameObject other)
        {
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList())
            {
                script.Send("OnCollisionEnter2D", new Collision2D { gameObject = other });
            }
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            // The angle is ignored here, so the box is always axis aligned, unlike Unity, which
            // rotates it by that angle.
            return Engine.All<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Overlaps(point, size)).ToArray();
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of the given length.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>What was played, for the start to print.</summary>
        public static readonly List<(string clip, float volume, float pitch)> played = new List<(string, float, float)>();

        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        private bool playing;
        private float startedAt;

        /// <summary>A source that does not loop stops when its clip's length has passed, in real time.</summary>
        public bool isPlaying => playing && (loop || Time.unscaledTime < startedAt + clip.length);

        public void Play()
        {
            playing = true;
            // The end time ignores pitch here, unlike Unity, where pitch changes playback speed
            // and so how long a clip plays.
            startedAt = Time.unscaledTime;
            played.Add((clip.name, volume, pitch));
        }

        public void Stop()
        {
            playing = false;
        }
    }

    /// <summary>Records the states played and the triggers set: there are no clips.</summary>
    public class Animator : Behaviour
    {
        public readonly List<string> played = new List<string>();
        public readonly List<string> triggers = new List<string>();

        public string state => played.LastOrDefault();

        public void Play(string stateName)
        {
            played.Add(stateName);
        }

        public void SetTrigger(string name)
        {
            // A trigger stays in the list for good here; Unity resets a trigger once a transition
            // consumes it.
            triggers.Add(name);
        }
    }

    public class Sprite : Object
    {
        /// <summary>A blank sprite.</summary>
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class SpriteRenderer : Component
    {
        public bool flipX;
        public int sortingOrder;
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
    }

    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        /// <summary>What an action's callback receives; the start makes one as PlayerInput would.</summary>
        public struct CallbackContext
        {
            private readonly InputActionPhase phase;
            private readonly object value;

            public CallbackContext(InputActionPhase phase, object value = null)
            {
                this.phase = phase;
                this.value = value;
            }

            public bool started => phase == InputActionPhase.Started;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct
            {
                // A stored value of another type gives the default here, where Unity throws.
                return value is TValue read ? read : default;
            }
        }
    }
}
