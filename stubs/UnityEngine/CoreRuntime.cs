// Part of the stand-in for the Unity engine: the frame runner, Time, Input, Screen, Cursor, Application, Resources, Debug and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class EngineRunner
    {
        public static bool QuitRequested { get; internal set; }
        public static string ResourcesFolder { get; set; }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int cloning;

        public static void SetPaths(string persistentDataPath, string dataPath)
        {
            Application.persistentDataPath = persistentDataPath;
            Application.dataPath = dataPath;
        }

        public static void RunFrame(IEnumerable<KeyCode> held)
        {
            Time.frameCount++;
            // Each frame advances time by a fixed 1/60 second, so Time.deltaTime and Time.time
            // follow the frame count. Unity measures the real time between frames.
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;
            Input.NextFrame(held);

            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enableCalled && !b.started && !b.destroyed)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine)
                        StartCoroutine(b, routine);
                }
            }
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enableCalled && b.started && !b.destroyed)
                    Call(b, "Update");
            }
            RunCoroutines();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enableCalled && b.started && !b.destroyed)
                    Call(b, "LateUpdate");
            }
            foreach (GameObject go in new List<GameObject>(objects))
            {
                AudioSource source = go.GetComponent<AudioSource>();
                if (go.destroyed || source == null || !source.isActiveAndEnabled)
                    continue;
                // OnAudioFilterRead gets a fresh zeroed 1600-float buffer with 2 channels once per
                // game frame on the main thread, and whatever it writes is dropped. Unity calls it
                // on the audio thread with the mixer's samples and plays the result.
                float[] data = new float[800 * 2];
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.enableCalled && !b.destroyed)
                        Call(b, "OnAudioFilterRead", data, 2);
                }
            }
            ProcessDestroys();
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.awoken && b.gameObject.activeInHierarchy)
                    Call(b, "OnApplicationQuit");
            }
            List<GameObject> roots = objects.FindAll(go => go.transform._parent == null);
            DestroyGameObjects(roots);
            coroutines.Clear();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                    c.destroyed = true;
            }
            objects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            QuitRequested = false;
            Time.frameCount = 0;
            Time.deltaTime = 0f;
            Time.time = 0f;
            Input.NextFrame(new KeyCode[0]);
            Input.NextFrame(new KeyCode[0]);
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour b)
                        list.Add(b);
                }
            }
            return list;
        }

        internal static object Call(Component target, string method, params object[] args)
        {
            Type type = target.GetType();
            var key = (type, method, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == method && m.GetParameters().Length == args.Length)
                        {
                            info = m;
                            break;
                        }
                    }
                }
                methods[key] = info;
            }
            if (info == null)
                return null;
            try
            {
                return info.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void UpdateHierarchy(GameObject go)
        {
            if (cloning > 0 || go.destroyed)
                return;
            foreach (Component c in go.components.ToArray())
                UpdateComponent(c);
            foreach (Transform child in go.transform.children.ToArray())
                UpdateHierarchy(child.gameObject);
        }

        internal static void UpdateComponent(Component c)
        {
            if (cloning > 0 || c.destroyed || c._gameObject.destroyed)
                return;
            if (c._gameObject.activeInHierarchy && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            bool enable = !c.destroyed && c._gameObject.activeInHierarchy && (!(c is Behaviour b) || b._enabled);
            if (enable && !c.enableCalled)
            {
                c.enableCalled = true;
                Call(c, "OnEnable");
            }
            else if (!enable && c.enableCalled)
            {
                c.enableCalled = false;
                Call(c, "OnDisable");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, startFrame = Time.frameCount };
            Advance(c);
            if (!c.done)
                coroutines.Add(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
                c.waitFor = c.routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return;
            }
            if (c.waitFor is IEnumerator nested)
                c.waitFor = StartCoroutine(c.owner, nested);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                    c.done = true;
                if (c.done || c.startFrame == Time.frameCount)
                    continue;
                if (c.waitFor is AsyncOperation op && !op.isDone)
                    continue;
                if (c.waitFor is Coroutine inner && !inner.done)
                    continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null && !pendingDestroys.Contains(obj))
                pendingDestroys.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    if (obj.destroyed)
                        continue;
                    if (obj is GameObject go)
                        DestroyGameObjects(new List<GameObject> { go });
                    else if (obj is Component c)
                        DestroyComponent(c);
                    else
                        obj.destroyed = true;
                }
            }
        }

        private static void CollectHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
                CollectHierarchy(child.gameObject, list);
        }

        private static void DestroyGameObjects(List<GameObject> roots)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in roots)
                CollectHierarchy(root, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.enableCalled)
                    {
                        c.enableCalled = false;
                        Call(c, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.awoken && !c.destroyed)
                        Call(c, "OnDestroy");
                }
            }
            foreach (GameObject root in roots)
            {
                if (root.transform._parent != null)
                    root.transform._parent.children.Remove(root.transform);
            }
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components)
                    c.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
            }
        }

        private static void DestroyComponent(Component c)
        {
            // Destroying a Transform is silently ignored here. Unity also refuses, but it logs an
            // error saying to destroy the GameObject instead.
            if (c is Transform)
                return;
            if (c.enableCalled)
            {
                c.enableCalled = false;
                Call(c, "OnDisable");
            }
            if (c.awoken)
                Call(c, "OnDestroy");
            c._gameObject.components.Remove(c);
            c.destroyed = true;
        }

        // Copies the object's hierarchy; a clone without a parent keeps the original's place and size in the world.
        internal static Object Clone(Object original, Transform parent)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            GameObject clone;
            cloning++;
            try
            {
                clone = CloneTree(source, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component from)
                        CopyComponent(from, (Component)pair.Value, map);
                }
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent != null)
                {
                    t._parent = parent;
                    parent.children.Add(t);
                }
                else
                {
                    t.position = source.transform.position;
                    t._localScale = source.transform.lossyScale;
                }
            }
            finally
            {
                cloning--;
            }
            UpdateHierarchy(clone);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            Transform t = source.transform is RectTransform ? new RectTransform() : new Transform();
            GameObject go = new GameObject(source.name, t, source._activeSelf);
            map[source] = go;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform._parent = t;
                t.children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Transform ft)
            {
                Transform tt = (Transform)to;
                tt._localPosition = ft._localPosition;
                tt._localScale = ft._localScale;
                if (ft is RectTransform fr)
                {
                    RectTransform tr = (RectTransform)tt;
                    tr._anchorMin = fr._anchorMin;
                    tr._anchorMax = fr._anchorMax;
                    tr._pivot = fr._pivot;
                    tr._sizeDelta = fr._sizeDelta;
                    tr._anchoredPosition = fr._anchoredPosition;
                }
                return;
            }
            if (from is Behaviour fb)
                ((Behaviour)to)._enabled = fb._enabled;
            CopyFields(from, to, map);
        }

        private static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object) && Array.IndexOf(engineBases, t) < 0; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsCopied(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static bool IsCopied(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            bool engineField = f.DeclaringType.Assembly == typeof(Object).Assembly;
            if (!engineField && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            return IsSerializableType(f.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (typeof(Delegate).IsAssignableFrom(t))
                return false;
            // Arrays of arrays and lists of lists pass this check and get copied, whereas Unity
            // serializes neither, so Unity's Instantiate leaves such fields uncopied.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the clone. For a field of a serializable class type,
            // Unity's serializer does not keep null and writes a new default instance instead.
            if (value == null)
                return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
                return value;
            if (value is Object obj)
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (!t.GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.IsValueType)
            {
                CopyFields(value, value, map);
                return value;
            }
            if (!IsSerializableType(t))
                return value;
            // An object reached through several fields is copied once and stays shared in the
            // clone. Unity serializes plain serializable classes inline, so each field would get
            // its own copy unless it uses SerializeReference.
            if (map.TryGetValue(value, out object done))
                return done;
            object instance;
            try
            {
                instance = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                instance = RuntimeHelpers.GetUninitializedObject(t);
            }
            map[value] = instance;
            CopyFields(value, instance, map);
            return instance;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        internal static void NextFrame(IEnumerable<KeyCode> keys)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !previous.Contains(key);
        }

        // There is no mouse.
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Delete = 127,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightMeta = 309,
        RightCommand = 309,
        RightApple = 309,
        LeftMeta = 310,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton2 = 332,
        JoystickButton3 = 333,
        JoystickButton4 = 334,
        JoystickButton5 = 335,
        JoystickButton6 = 336,
        JoystickButton7 = 337,
        JoystickButton8 = 338,
        JoystickButton9 = 339,
        JoystickButton10 = 340,
        JoystickButton11 = 341,
        JoystickButton12 = 342,
        JoystickButton13 = 343,
        JoystickButton14 = 344,
        JoystickButton15 = 345,
        JoystickButton16 = 346,
        JoystickButton17 = 347,
        JoystickButton18 = 348,
        JoystickButton19 = 349,
        Joystick1Button0 = 350,
        Joystick1Button1 = 351,
        Joystick1Button2 = 352,
        Joystick1Button3 = 353,
        Joystick1Button4 = 354,
        Joystick1Button5 = 355,
        Joystick1Button6 = 356,
        Joystick1Button7 = 357,
        Joystick1Button8 = 358,
        Joystick1Button9 = 359,
        Joystick1Button10 = 360,
        Joystick1Button11 = 361,
        Joystick1Button12 = 362,
        Joystick1Button13 = 363,
        Joystick1Button14 = 364,
        Joystick1Button15 = 365,
        Joystick1Button16 = 366,
        Joystick1Button17 = 367,
        Joystick1Button18 = 368,
        Joystick1Button19 = 369,
        Joystick2Button0 = 370,
        Joystick2Button1 = 371,
        Joystick2Button2 = 372,
        Joystick2Button3 = 373,
        Joystick2Button4 = 374,
        Joystick2Button5 = 375,
        Joystick2Button6 = 376,
        Joystick2Button7 = 377,
        Joystick2Button8 = 378,
        Joystick2Button9 = 379,
        Joystick2Button10 = 380,
        Joystick2Button11 = 381,
        Joystick2Button12 = 382,
        Joystick2Button13 = 383,
        Joystick2Button14 = 384,
        Joystick2Button15 = 385,
        Joystick2Button16 = 386,
        Joystick2Button17 = 387,
        Joystick2Button18 = 388,
        Joystick2Button19 = 389,
        Joystick3Button0 = 390,
        Joystick3Button1 = 391,
        Joystick3Button2 = 392,
        Joystick3Button3 = 393,
        Joystick3Button4 = 394,
        Joystick3Button5 = 395,
        Joystick3Button6 = 396,
        Joystick3Button7 = 397,
        Joystick3Button8 = 398,
        Joystick3Button9 = 399,
        Joystick3Button10 = 400,
        Joystick3Button11 = 401,
        Joystick3Button12 = 402,
        Joystick3Button13 = 403,
        Joystick3Button14 = 404,
        Joystick3Button15 = 405,
        Joystick3Button16 = 406,
        Joystick3Button17 = 407,
        Joystick3Button18 = 408,
        Joystick3Button19 = 409,
        Joystick4Button0 = 410,
        Joystick4Button1 = 411,
        Joystick4Button2 = 412,
        Joystick4Button3 = 413,
        Joystick4Button4 = 414,
        Joystick4Button5 = 415,
        Joystick4Button6 = 416,
        Joystick4Button7 = 417,
        Joystick4Button8 = 418,
        Joystick4Button9 = 419,
        Joystick4Button10 = 420,
        Joystick4Button11 = 421,
        Joystick4Button12 = 422,
        Joystick4Button13 = 423,
        Joystick4Button14 = 424,
        Joystick4Button15 = 425,
        Joystick4Button16 = 426,
        Joystick4Button17 = 427,
        Joystick4Button18 = 428,
        Joystick4Button19 = 429,
        Joystick5Button0 = 430,
        Joystick5Button1 = 431,
        Joystick5Button2 = 432,
        Joystick5Button3 = 433,
        Joystick5Button4 = 434,
        Joystick5Button5 = 435,
        Joystick5Button6 = 436,
        Joystick5Button7 = 437,
        Joystick5Button8 = 438,
        Joystick5Button9 = 439,
        Joystick5Button10 = 440,
        Joystick5Button11 = 441,
        Joystick5Button12 = 442,
        Joystick5Button13 = 443,
        Joystick5Button14 = 444,
        Joystick5Button15 = 445,
        Joystick5Button16 = 446,
        Joystick5Button17 = 447,
        Joystick5Button18 = 448,
        Joystick5Button19 = 449,
        Joystick6Button0 = 450,
        Joystick6Button1 = 451,
        Joystick6Button2 = 452,
        Joystick6Button3 = 453,
        Joystick6Button4 = 454,
        Joystick6Button5 = 455,
        Joystick6Button6 = 456,
        Joystick6Button7 = 457,
        Joystick6Button8 = 458,
        Joystick6Button9 = 459,
        Joystick6Button10 = 460,
        Joystick6Button11 = 461,
        Joystick6Button12 = 462,
        Joystick6Button13 = 463,
        Joystick6Button14 = 464,
        Joystick6Button15 = 465,
        Joystick6Button16 = 466,
        Joystick6Button17 = 467,
        Joystick6Button18 = 468,
        Joystick6Button19 = 469,
        Joystick7Button0 = 470,
        Joystick7Button1 = 471,
        Joystick7Button2 = 472,
        Joystick7Button3 = 473,
        Joystick7Button4 = 474,
        Joystick7Button5 = 475,
        Joystick7Button6 = 476,
        Joystick7Button7 = 477,
        Joystick7Button8 = 478,
        Joystick7Button9 = 479,
        Joystick7Button10 = 480,
        Joystick7Button11 = 481,
        Joystick7Button12 = 482,
        Joystick7Button13 = 483,
        Joystick7Button14 = 484,
        Joystick7Button15 = 485,
        Joystick7Button16 = 486,
        Joystick7Button17 = 487,
        Joystick7Button18 = 488,
        Joystick7Button19 = 489,
        Joystick8Button0 = 490,
        Joystick8Button1 = 491,
        Joystick8Button2 = 492,
        Joystick8Button3 = 493,
        Joystick8Button4 = 494,
        Joystick8Button5 = 495,
        Joystick8Button6 = 496,
        Joystick8Button7 = 497,
        Joystick8Button8 = 498,
        Joystick8Button9 = 499,
        Joystick8Button10 = 500,
        Joystick8Button11 = 501,
        Joystick8Button12 = 502,
        Joystick8Button13 = 503,
        Joystick8Button14 = 504,
        Joystick8Button15 = 505,
        Joystick8Button16 = 506,
        Joystick8Button17 = 507,
        Joystick8Button18 = 508,
        Joystick8Button19 = 509
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Fixed at 96 in this stub, whereas Unity reports the display's actual density, or 0 when
        /// it cannot be found.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
            set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }

        public static Resolution[] resolutions
        {
            get
            {
                // A fixed list of four sizes, whereas Unity lists the modes the monitor supports.
                int[,] sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
                Resolution[] list = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < list.Length; i++)
                    list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1] };
                return list;
            }
        }

        /// <summary>
        /// Width, height and mode change at once here. In Unity the switch takes effect when the
        /// current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullscreen;
        }
    }

    public enum CursorMode
    {
        Auto = 0
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        /// <summary>
        /// Does nothing in this stub, whereas Unity replaces the cursor image with the texture and
        /// uses hotspot as its click point.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static string dataPath { get; internal set; }

        /// <summary>
        /// Only raises EngineRunner.QuitRequested here. Unity shuts the player down and calls
        /// OnApplicationQuit itself, while in this stub that call comes only from
        /// EngineRunner.Quit.
        /// </summary>
        public static void Quit()
        {
            EngineRunner.QuitRequested = true;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(_bytes); }
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (EngineRunner.ResourcesFolder == null)
                return null;
            string full = Path.Combine(EngineRunner.ResourcesFolder, path);
            string file = null;
            if (File.Exists(full))
            {
                file = full;
            }
            else if (Directory.Exists(Path.GetDirectoryName(full)))
            {
                foreach (string candidate in Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*"))
                {
                    if (Path.GetFileNameWithoutExtension(candidate) == Path.GetFileName(full))
                    {
                        file = candidate;
                        break;
                    }
                }
            }
            if (file == null)
                return null;
            Object asset = null;
            // Only TextAsset and Texture2D load, and a request for Object always yields a
            // TextAsset, even for an image file. Unity loads any asset type and returns an Object
            // request as the asset's real type.
            if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(T) == typeof(Texture2D))
            {
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(file)))
                    return null;
                asset = texture;
            }
            if (asset == null)
                return null;
            asset.name = Path.GetFileName(path);
            return (T)asset;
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
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFieldsOnly } }
        };

        private static void SerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();
            info.CreateObject = () => Activator.CreateInstance(info.Type, true);
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields, and fields of types such as Dictionary, are still written
                    // and read here, whereas Unity's JsonUtility skips both.
                    if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))
                        continue;
                    FieldInfo field = f;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    p.Get = obj => field.GetValue(obj);
                    p.Set = (obj, value) => field.SetValue(obj, value);
                    info.Properties.Add(p);
                }
            }
        }

        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            // Any T is accepted here, primitives and arrays included. Unity's JsonUtility does not
            // support those types at the top level.
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class Namespace
    {
    }
}

namespace Unity.Collections
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        /// <summary>
        /// Setting this has no effect in this stub, whereas in Unity it sets how long each
        /// incremental collection step may run.
        /// </summary>
        public static ulong incrementalTimeSliceNanoseconds { get; set; } = 3000000;

        /// <summary>
        /// Runs an optimized generation-0 collection, ignores nanoseconds and always returns false.
        /// Unity's incremental collector works for about the given time slice and returns true
        /// while more incremental work is left.
        /// </summary>
        public static bool CollectIncremental(ulong nanoseconds = 0)
        {
            GC.Collect(0, GCCollectionMode.Optimized, false);
            return false;
        }
    }
}
