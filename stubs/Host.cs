// The stand-in for Unity's player loop: it keeps the scene's objects, sends their lifecycle
// messages, runs frames on simulated time (coroutines, Invokes, tweens), loads scenes from
// registered builders, copies hierarchies for Instantiate, and takes the presses and clicks that
// example/ and the tests send. It reports what sounded, which URLs were opened and whether the game quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        private static int frameCount;

        /// <summary>
        /// Every live GameObject, in creation order.
        /// </summary>
        public static readonly List<GameObject> Objects = new List<GameObject>();

        /// <summary>
        /// The scene builders by build index; SceneManager.LoadScene runs one again.
        /// </summary>
        public static readonly List<Action> Scenes = new List<Action>();

        /// <summary>
        /// Each AudioSource.Play, as the source's name, marked " (muted)" when muted.
        /// </summary>
        public static readonly List<string> Sounds = new List<string>();

        public static readonly List<string> OpenedUrls = new List<string>();

        public static bool HasQuit;

        public static string PlayerPrefsPath = "PlayerPrefs.txt";

        private static double Time;

        public static int ActiveScene { get; private set; }

        internal static int PendingScene = -1;

        #region Player
        /// <summary>
        /// Destroys every object and builds the scene at once.
        /// </summary>
        public static void LoadScene(int buildIndex)
        {
            // Every root object is destroyed, whereas Unity keeps objects marked with
            // DontDestroyOnLoad across a scene load.
            foreach (GameObject root in Objects.Where(o => o.transform.parent == null).ToArray())
            {
                Destroy(root);
            }
            coroutines.Clear();
            invokes.Clear();
            PendingScene = -1;
            ActiveScene = buildIndex;
            Scenes[buildIndex]();
        }

        public static void Run(float seconds)
        {
            // Every frame here lasts exactly FrameTime, so Run(0.5f) rounds to 30 frames; Unity's
            // frame times vary.
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0 && !HasQuit; i--)
            {
                Frame();
            }
        }

        /// <summary>
        /// One frame: a pending scene load, Starts, Updates, coroutines, Invokes, tweens.
        /// </summary>
        private static void Frame()
        {
            if (PendingScene >= 0)
            {
                int scene = PendingScene;
                PendingScene = -1;
                LoadScene(scene);
            }
            frameCount++;
            Time += FrameTime;
            MonoBehaviour[] running = Running().ToArray();
            foreach (MonoBehaviour behaviour in running.Where(b => !b.started && IsRunning(b)))
            {
                behaviour.started = true;
                // Send drops what the method returns. Calling an iterator runs none of its body,
                // so a Start written as an IEnumerator does nothing here, while Unity runs it as a
                // coroutine.
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in running.Where(b => b.started && IsRunning(b)))
            {
                Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!IsRunning(coroutine.owner, false))
                {
                    coroutine.stopped = true;
                }
                else if (!coroutine.stopped && frameCount > coroutine.startFrame && Time >= coroutine.resumeAt - 1e-6)
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.stopped);
            foreach (var due in invokes.Where(i => Time >= i.at - 1e-6).ToArray())
            {
                invokes.Remove(due);
                if (due.owner != null)
                {
                    Call(due.owner, due.method);
                }
            }
            DOTween.Update(FrameTime);
        }

        public static void Press(string control) => InputAction.Press(control);

        public static void Release(string control) => InputAction.Release(control);

        /// <summary>
        /// Clicks the active, interactable Button whose object has that name or whose label shows that
        /// text, line breaks removed as the screen prints it.
        /// </summary>
        public static bool Click(string nameOrLabel)
        {
            Button button = Buttons().FirstOrDefault(b => b.name == nameOrLabel || Label(b)?.Replace("\n", "") == nameOrLabel);
            button?.onClick.Invoke();
            return button != null;
        }

        public static IEnumerable<Button> Buttons()
            => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Button>().Where(b => b.interactable);

        public static string Label(Button button)
            => button.transform.children.Select(c => c.GetComponent<TMP_Text>()).FirstOrDefault(t => t != null)?.text;
        #endregion

        #region Lifecycle
        internal static Component AddComponent(GameObject gameObject, Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = gameObject;
            gameObject.components.Add(component);
            if (gameObject.activeInHierarchy)
            {
                Wake(component);
            }
            return component;
        }

        internal static void SetActive(GameObject gameObject, bool value)
        {
            bool wasActive = gameObject.activeInHierarchy;
            gameObject.activeSelf = value;
            ActiveChanged(gameObject, wasActive);
        }

        /// <summary>
        /// Wakes or puts to sleep the hierarchy below an object whose active state in the hierarchy changed.
        /// </summary>
        internal static void ActiveChanged(GameObject gameObject, bool wasActive)
        {
            bool active = gameObject.activeInHierarchy;
            if (active == wasActive || gameObject.destroyed)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                if (gameObject.activeInHierarchy == active)
                {
                    Wake(component, active);
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    ActiveChanged(child.gameObject, wasActive);
                }
            }
        }

        /// <summary>
        /// Awake once, then OnEnable or OnDisable where the behaviour's running state changes.
        /// </summary>
        internal static void Wake(Component component, bool active = true)
        {
            if (component is not Behaviour behaviour || component.destroyed)
            {
                return;
            }
            if (active && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool running = active && behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
            if (behaviour.awoken && running != behaviour.enableSent)
            {
                behaviour.enableSent = running;
                Send(behaviour, running ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// Destroys a GameObject at once: OnDisable and OnDestroy through its hierarchy.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Unity's Object.Destroy waits until the end of the frame and also accepts a
            // Component, removing just that one. Here the whole object goes at once, and a
            // Component fails the cast to GameObject and throws.
            var gameObject = (GameObject)obj;
            SetActive(gameObject, false);
            foreach (GameObject dying in Hierarchy(gameObject).ToArray())
            {
                foreach (Component part in dying.components)
                {
                    if (part is Behaviour { awoken: true } behaviour)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                    part.destroyed = true;
                }
                dying.destroyed = true;
                Objects.Remove(dying);
            }
            gameObject.transform.parent?.children.Remove(gameObject.transform);
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
            => new[] { root }.Concat(root.transform.children.SelectMany(c => Hierarchy(c.gameObject)));

        private static IEnumerable<MonoBehaviour> Running()
            => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.enabled);

        private static bool IsRunning(MonoBehaviour behaviour, bool needsEnabled = true)
            => !behaviour.destroyed && behaviour.gameObject.activeInHierarchy && (behaviour.enabled || !needsEnabled);

        /// <summary>
        /// Sends a lifecycle message, found by name, private ones too, if the behaviour has it.
        /// </summary>
        internal static void Send(Behaviour behaviour, string message)
        {
            if (Find(behaviour.GetType(), message) != null)
            {
                Call(behaviour, message);
            }
        }

        internal static object Call(Behaviour behaviour, string methodName)
        {
            MethodInfo method = Find(behaviour.GetType(), methodName);
            object result = null;
            Run(() => result = method.Invoke(behaviour, null));
            return result;
        }

        private static MethodInfo Find(Type type, string methodName)
        {
            for (; type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(AnyInstance).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == 0);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// As in Unity, an exception in a script is logged and the frame goes on.
        /// </summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
        }
        #endregion

        #region Coroutines and Invoke
        internal static void Invoke(MonoBehaviour owner, string methodName, float time) => invokes.Add((owner, methodName, Time + time));

        /// <summary>
        /// Runs to the first yield at once; null waits a frame, WaitForSeconds its time.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.owner == owner && c.methodName == methodName))
            {
                coroutine.stopped = true;
            }
        }

        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Run(() => more = coroutine.routine.MoveNext());
            coroutine.stopped |= !more;
            coroutine.startFrame = frameCount;
            // Any yielded value other than WaitForSeconds, such as a nested Coroutine, an
            // IEnumerator or WaitForEndOfFrame, just resumes next frame, whereas Unity waits for a
            // nested coroutine to finish.
            coroutine.resumeAt = Time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
        #endregion

        #region Instantiate
        /// <summary>
        /// Copies the original's whole hierarchy: public and [SerializeField] fields are copied, with
        /// references into the hierarchy pointed at the copies. The copy is named "name(Clone)".
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, copies);
            }
            if (position.HasValue)
            {
                copy.transform.localPosition = position.Value;
            }
            SetParentAndWake(copy, parent);
            return (T)copies[original];
        }

        private static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            Objects.Remove(copy);
            copy.activeSelf = source.activeSelf;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
            {
                var part = (Component)Activator.CreateInstance(component.GetType());
                part.gameObject = copy;
                copy.components.Add(part);
                copies[component] = part;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyObjects(child.gameObject, copies);
                childCopy.transform.parent = copy.transform;
            }
            return copy;
        }

        private static void SetParentAndWake(GameObject copy, Transform parent)
        {
            foreach (GameObject part in Hierarchy(copy))
            {
                Objects.Add(part);
            }
            bool activeSelf = copy.activeSelf;
            copy.activeSelf = false;
            copy.transform.parent = parent;
            SetActive(copy, activeSelf);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(AnyInstance))
                {
                    // [NonSerialized] is not checked, so a public field marked with it is copied,
                    // where Unity would leave the copy's field at its initial value.
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (serialized && !field.IsInitOnly)
                    {
                        if (TryCopy(field.GetValue(source), copies, out object value))
                        {
                            field.SetValue(target, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values, strings, structs and outside Objects stay; Objects of the hierarchy become their
        /// copies; arrays, lists, dictionaries, [Serializable] classes and delegates are copied through.
        /// </summary>
        private static bool TryCopy(object value, Dictionary<Object, Object> copies, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string:
                case ValueType:
                    return true;
                case Object obj:
                    copy = copies.TryGetValue(obj, out Object mapped) ? mapped : obj;
                    return true;
                // Unity does not serialize plain delegate fields, so its copy would hold no calls
                // there. Here the calls are copied, and those aimed at objects of the hierarchy
                // are rebound to their copies.
                case Delegate call:
                    copy = Delegate.Combine(call.GetInvocationList().Select(d => d.Target is Object t && copies.TryGetValue(t, out Object to)
                        ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : d).ToArray());
                    return true;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        TryCopy(array.GetValue(i), copies, out object element);
                        newArray.SetValue(element, i);
                    }
                    copy = newArray;
                    return true;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        TryCopy(item, copies, out object element);
                        newList.Add(element);
                    }
                    copy = newList;
                    return true;
                // Unity does not serialize dictionaries, so its copy keeps its own initial value.
                // Here the entries are copied, with values mapped and keys kept as they are.
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        TryCopy(entry.Value, copies, out object element);
                        newDictionary[entry.Key] = element;
                    }
                    copy = newDictionary;
                    return true;
                default:
                    if (!value.GetType().Attributes.HasFlag(TypeAttributes.Serializable))
                    {
                        return false;
                    }
                    copy = Activator.CreateInstance(value.GetType());
                    CopyFields(value, copy, copies);
                    return true;
            }
        }
        #endregion
    }
}
