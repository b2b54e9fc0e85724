// Stand-in for the Unity engine's player loop: frames, messages, coroutines, Destroy, scene loads and
// Instantiate, with the harness (Engine) that the start and the tests drive it through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static bool QuitRequested;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();
        internal static int sceneToLoad = -1;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frame;
        static bool building;

        public static void Reset(string dataPath)
        {
            foreach (var g in objects.ToArray()) Kill(g, false);
            foreach (var a in assets.Values.SelectMany(l => l)) Kill(a, false);
            objects.Clear();
            behaviours.Clear();
            assets.Clear();
            coroutines.Clear();
            doomed.Clear();
            scenes.Clear();
            sceneToLoad = -1;
            building = false;
            Input.mousePosition = Vector3.zero;
            Input.mouseDown = Input.pendingMouse = false;
            Input.keys.Clear();
            Input.pendingKeys.Clear();
            Time.time = Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Time.clock.Restart();
            Random.InitState(0);
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Load();
            QuitRequested = false;
            AndroidJavaObject.InstalledPackages.Clear();
        }

        public static void RegisterScene(int index, Action build) => scenes[index] = build;

        public static void RegisterAsset(string path, params Object[] assets)
        {
            foreach (var g in assets.OfType<GameObject>())
            {
                g.transform.SetParent(null);
                Unscene(g);
            }
            if (!Engine.assets.TryGetValue(path, out var list)) Engine.assets[path] = list = new List<Object>();
            list.AddRange(assets);
        }

        public static void Mouse(Vector2 screenPos, bool press)
        {
            Input.mousePosition = screenPos;
            if (press) Input.pendingMouse = true;
        }

        public static void Key(KeyCode key) => Input.pendingKeys.Add(key);

        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (b.awoken && Live(b)) Call(b, "OnApplicationPause", paused);
        }

        /// <summary>
        /// Unlike Unity, no OnEnable, OnDisable, LateUpdate or FixedUpdate is ever sent; a step
        /// runs Start, Update, coroutines, end-of-frame coroutines, timed destroys and then a
        /// pending scene load, in that order.
        /// </summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.mouseDown = Input.pendingMouse;
            Input.pendingMouse = false;
            Input.keys = Input.pendingKeys;
            Input.pendingKeys = new HashSet<KeyCode>();

            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !Live(b)) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.ToArray())
                if (b.started && Live(b)) Call(b, "Update");
            foreach (var c in coroutines.ToArray())
            {
                // A coroutine stops only when its owner is destroyed, whereas Unity also stops it
                // when the owner's GameObject is deactivated.
                if (c.owner.destroyed) c.done = true;
                else if (!c.done && Ready(c)) Advance(c);
            }
            foreach (var c in coroutines.ToArray())
                if (!c.done && !c.owner.destroyed && c.wait is WaitForEndOfFrame) Advance(c);
            coroutines.RemoveAll(c => c.done);
            for (var i = 0; i < doomed.Count; i++)
            {
                if (doomed[i].time > Time.time) continue;
                var obj = doomed[i].obj;
                doomed.RemoveAt(i--);
                Kill(obj, true);
            }
            if (sceneToLoad >= 0) LoadScene();
            Prune();
        }

        static void LoadScene()
        {
            var index = sceneToLoad;
            sceneToLoad = -1;
            foreach (var g in objects.ToArray())
                if (g.transform.parentT is null && !g.kept) Kill(g, true);
            Prune();
            building = true;
            try
            {
                scenes[index]();
            }
            finally
            {
                building = false;
            }
            WakeAll();
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        internal static void WakeAll()
        {
            if (building) return;
            for (var i = 0; i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.awoken || !Live(b)) continue;
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        // Calls a message (private too) the way Unity does: a missing method is skipped, an exception is
        // logged and the frame goes on, and a method returning IEnumerator runs as a coroutine.
        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            var type = b.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[(type, name)] = m;
            }
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                c.done = !c.routine.MoveNext();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                c.done = true;
            }
            if (c.done) return;
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds;
        }

        static bool Ready(Coroutine c) => c.frame < frame && c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.until,
            WaitForEndOfFrame _ => false,
            WWW www => www.isDone,
            _ => true
        };

        internal static void Destroy(Object obj, float t)
        {
            if (obj) doomed.Add((obj, Time.time + t));
        }

        /// <summary>
        /// Only OnDestroy is sent, and only to awoken behaviours; Unity sends OnDisable before it.
        /// </summary>
        static void Kill(Object o, bool messages)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var t in g.transform.children.ToArray()) Kill(t.gameObject, messages);
                foreach (var c in g.components.ToArray()) Kill(c, messages);
                g.transform.parentT?.children.Remove(g.transform);
            }
            else if (o is MonoBehaviour b && messages && b.awoken) Call(b, "OnDestroy");
            if (o is Component k && !(o is Transform)) k.gameObject.components.Remove(k);
            o.destroyed = true;
        }

        static void Prune()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Unscene(GameObject g)
        {
            g.asset = true;
            objects.Remove(g);
            behaviours.RemoveAll(b => ReferenceEquals(b.gameObject, g));
            foreach (var t in g.transform.children) Unscene(t.gameObject);
        }

        // Copies the hierarchy, then points every field of the copies that names an object of the
        // original hierarchy at its copy.
        internal static Object Clone(Object original, Transform parent, Vector3? position)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(original as GameObject ?? ((Component)original).gameObject, parent, map);
            if (position.HasValue) root.transform.position = position.Value;
            foreach (var c in map.Values.OfType<Component>())
            {
                for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var copy)) f.SetValue(c, copy);
                c.OnCloned();
            }
            WakeAll();
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject g, Transform parent, Dictionary<object, object> map)
        {
            var copy = (GameObject)g.Copy();
            copy.kept = copy.asset = false;
            copy.components = new List<Component>();
            map[g] = copy;
            objects.Add(copy);
            foreach (var c in g.components)
            {
                var cc = (Component)c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Transform t)
                {
                    copy.transform = t;
                    t.children = new List<Transform>();
                    t.parentT = null;
                    t.SetParent(parent);
                }
                if (cc is MonoBehaviour b)
                {
                    b.awoken = b.started = false;
                    behaviours.Add(b);
                }
            }
            foreach (var child in g.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }
    }
}
