// Stand-in for the Unity engine's player loop, which is not rebuilt here: the host builds the scene,
// sets each frame's input and runs frames of 1/30 s through this class. Components are called by
// name, as Unity calls its messages.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private sealed class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        private sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float time;
            public bool endOfFrame;
        }

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<Routine> routines = new List<Routine>();
        // Behaviours before this index have had Awake and Start.
        private static int started = 0;
        private static int frame = 0;

        internal static void Add(MonoBehaviour _behaviour)
        {
            behaviours.Add(_behaviour);
        }

        internal static void Invoke(MonoBehaviour _target, string _method, float _delay)
        {
            invocations.Add(new Invocation { target = _target, method = _method, time = Time.time + _delay });
        }

        internal static void StartCoroutine(MonoBehaviour _owner, IEnumerator _body)
        {
            var routine = new Routine { owner = _owner, body = _body };
            routines.Add(routine);
            Advance(routine);
        }

        internal static void StopAllCoroutines(MonoBehaviour _owner)
        {
            routines.RemoveAll(routine => routine.owner == _owner);
        }

        /// <summary>
        /// Calls the method of that name that takes at most the arguments given, private ones too;
        /// a method that returns an IEnumerator runs as a coroutine. False when there is none.
        /// </summary>
        internal static bool Send(MonoBehaviour _target, string _method, params object[] _arguments)
        {
            foreach (var method in _target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.Name == _method && method.GetParameters().Length <= _arguments.Length)
                {
                    var parameters = new object[method.GetParameters().Length];
                    System.Array.Copy(_arguments, parameters, parameters.Length);
                    if (method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, parameters, null) is IEnumerator body)
                        StartCoroutine(_target, body);
                    return true;
                }
            return false;
        }

        private static void Advance(Routine _routine)
        {
            if (!_routine.body.MoveNext())
            {
                routines.Remove(_routine);
                return;
            }
            _routine.frame = frame + 1;
            _routine.endOfFrame = _routine.body.Current is WaitForEndOfFrame;
            _routine.time = _routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        /// <summary>
        /// The next frame sees this key pressed down.
        /// </summary>
        public static void Press(KeyCode _key)
        {
            Input.keyDown = _key;
        }

        /// <summary>
        /// The next frame sees this mouse button released at that position.
        /// </summary>
        public static void Release(int _button, Vector2 _position)
        {
            Input.buttonUp = _button;
            Input.mousePosition = _position;
        }

        public static void Step()
        {
            var fresh = behaviours.GetRange(started, behaviours.Count - started);
            started = behaviours.Count;
            foreach (var behaviour in fresh)
                Send(behaviour, "Awake");
            foreach (var behaviour in fresh)
                Send(behaviour, "OnApplicationFocus", true);
            foreach (var behaviour in fresh)
                Send(behaviour, "Start");

            foreach (var behaviour in behaviours.GetRange(0, started))
                Send(behaviour, "Update");

            // Due invocations by due time; OrderBy is stable, so equal times keep the order asked.
            var due = invocations.FindAll(invocation => invocation.time <= Time.time);
            invocations.RemoveAll(invocation => invocation.time <= Time.time);
            foreach (var invocation in System.Linq.Enumerable.OrderBy(due, invocation => invocation.time))
                Send(invocation.target, invocation.method);

            foreach (var routine in routines.FindAll(routine => !routine.endOfFrame && routine.frame <= frame && routine.time <= Time.time))
                if (routines.Contains(routine))
                    Advance(routine);
            foreach (var routine in routines.FindAll(routine => routine.endOfFrame))
                if (routines.Contains(routine))
                    Advance(routine);

            Input.buttonUp = -1;
            Input.keyDown = KeyCode.None;
            frame++;
            Time.time = frame * Time.deltaTime;
        }

        public static void Run(float _seconds)
        {
            for (int i = 0; i < System.Math.Round(_seconds / Time.deltaTime); i++)
                Step();
        }

        public static void Pause()
        {
            foreach (var behaviour in behaviours)
                Send(behaviour, "OnApplicationPause", true);
        }

        public static void Quit()
        {
            foreach (var behaviour in behaviours)
                Send(behaviour, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// As a new launch of the program: no scene, time zero, and PlayerPrefs read again from its
        /// file.
        /// </summary>
        public static void Relaunch()
        {
            behaviours.Clear();
            invocations.Clear();
            routines.Clear();
            started = 0;
            frame = 0;
            Time.time = 0;
            Input.buttonUp = -1;
            Input.keyDown = KeyCode.None;
            PlayerPrefs.Load();
        }
    }
}
