// Stand-in for the Unity engine: the player loop, time, scenes, logging and attributes, with only
// the members that src/ and the start call. Engine is the host's part: it runs frames of 0.02 s and
// begins a fresh play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float wakeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(float due, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static string sceneToLoad;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static bool loading;

        /// <summary>Registers the code that builds a scene, in place of the scene file.</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Drops every object, kept ones included, resets time and loads the scene.</summary>
        public static void NewPlay(string scene)
        {
            foreach (GameObject go in objects.ToList())
            {
                Destroy(go);
            }
            invokes.Clear();
            routines.Clear();
            destroyQueue.Clear();
            Time.time = 0;
            Time.unscaledTime = 0;
            Time.timeScale = 1;
            Physics2D.touching.Clear();
            Load(scene);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        private static void Frame()
        {
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.frameLength;
            foreach (MonoBehaviour script in Scripts())
            {
                if (!script.started)
                {
                    script.started = true;
                    script.Send("Start");
                }
            }
            // Each frame runs exactly one FixedUpdate and physics step, or none at a time scale of
            // zero; Unity runs as many fixed steps as the elapsed time needs.
            if (Time.timeScale > 0)
            {
                SendAll("FixedUpdate");
                Physics2D.Step();
            }
            SendAll("Update");
            foreach (var call in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.target)
                {
                    call.target.Send(call.method);
                }
            }
            foreach (Routine routine in routines.Where(r => r.wakeAt <= Time.time).ToList())
            {
                routines.Remove(routine);
                if (routine.owner && routine.owner.gameObject.activeInHierarchy)
                {
                    Resume(routine);
                }
            }
            SendAll("LateUpdate");
            if (sceneToLoad != null)
            {
                foreach (GameObject go in objects.Where(o => !o.transform.root.gameObject.keep).ToList())
                {
                    Destroy(go);
                }
                Load(sceneToLoad);
            }
            DestroyQueued();
        }

        private static void Load(string scene)
        {
            DestroyQueued();
            sceneToLoad = null;
            Time.levelLoadTime = Time.time;
            loading = true;
            scenes[scene]();
            loading = false;
            foreach (GameObject go in objects.ToList())
            {
                Awaken(go);
            }
        }

        private static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject go = (GameObject)obj;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
            go.transform.SetParent(null);
            foreach (Transform child in go.transform.children.ToList())
            {
                Destroy(child.gameObject);
            }
        }

        private static void DestroyQueued()
        {
            foreach (Object obj in destroyQueue.ToList())
            {
                Destroy(obj);
            }
            destroyQueue.Clear();
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.steps.MoveNext())
            {
                return;
            }
            routine.wakeAt = Time.time + ((routine.steps.Current as WaitForSeconds)?.seconds ?? 0);
            routines.Add(routine);
        }

        /// <summary>Awake for each script of an active object in the scene that has not had it.</summary>
        internal static void Awaken(GameObject go)
        {
            if (loading || !go.inScene || !go.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour script in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!script.awoken)
                {
                    script.awoken = true;
                    script.Send("Awake");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Awaken(child.gameObject);
            }
        }

        internal static IEnumerable<T> All<T>()
        {
            return objects.Where(o => o.inScene && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
        }

        private static IEnumerable<MonoBehaviour> Scripts()
        {
            return All<MonoBehaviour>().Where(s => s.enabled && s.awoken);
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour script in Scripts())
            {
                if (script && script.gameObject.activeInHierarchy)
                {
                    script.Send(message);
                }
            }
        }

        /// <summary>Marks an object kept out of the scene: it gets no messages and serves Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        /// <summary>
        /// Copies the hierarchy with the public and [SerializeField] fields of its components;
        /// references to parts of the original point at the clone's parts.
        /// </summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(original, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly)
                        {
                            object value = field.GetValue(pair.Key);
                            // Lists and arrays are shared with the original here, and engine
                            // objects inside them keep pointing at the original's parts; Unity
                            // gives the clone its own copies of serialized lists and arrays.
                            field.SetValue(pair.Value, value is Object part && map.TryGetValue(part, out Object mapped) ? mapped : value);
                        }
                    }
                }
            }
            Awaken(clone);
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name + (parent is null ? "(Clone)" : "")) { tag = original.tag, layer = original.layer };
            go.SetActive(original.activeSelf);
            go.transform.SetParent(parent);
            go.transform.localPosition = original.transform.localPosition;
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                go.Attach(copy);
                map[component] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }
    }

    public static class Time
    {
        internal const float frameLength = 0.02f;
        internal static float levelLoadTime;
        public static float timeScale = 1;
        public static float time;
        public static float unscaledTime;
        public static float deltaTime => frameLength * timeScale;
        public static float fixedDeltaTime => frameLength * timeScale;
        public static float timeSinceLevelLoad => time - levelLoadTime;
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            // Only the quitting event is raised here and nothing stops running, unlike a Unity
            // player, which also closes.
            quitting?.Invoke();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// AddComponent here never reads this attribute, so nothing required is added, unlike
        /// Unity, which adds the required component.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}
