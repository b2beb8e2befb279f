// Host side of the Unity stand-in, not Unity API: runs one frame at a time and calls the
// behaviours' messages by name, as the Unity player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Steps;
            public int Frame;
            public float Until;
        }

        private static readonly List<Routine> Routines = new List<Routine>();
        private static int frame;
        private static float time;
        private static bool ended;

        /// <summary>
        /// Starts a new, empty scene.
        /// </summary>
        public static void Reset()
        {
            GameObject.All.Clear();
            Object.Destroyed.Clear();
            Routines.Clear();
            frame = 0;
            time = 0f;
            ended = Application.QuitAsked = false;
        }

        /// <summary>
        /// Runs one frame with the keys pressed and text typed in it; false once the app has quit.
        /// </summary>
        public static bool Frame(float deltaTime, string typed = "", params KeyCode[] keys)
        {
            if (ended)
            {
                return false;
            }
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Input.Keys = keys;
            Input.inputString = typed;

            List<MonoBehaviour> behaviours = Behaviours(true);
            // Awake waits for the next frame here, while Unity calls it as soon as an active
            // object gets the component; Start still comes before the first Update.
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.Awoken))
            {
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.Started))
            {
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "Update");
            }
            foreach (Routine routine in Routines.ToList())
            {
                bool waited = routine.Frame < frame && time >= routine.Until;
                if (waited && Routines.Contains(routine))
                {
                    Step(routine);
                }
            }
            // Only the listed object is deactivated, unparented and dropped here; no OnDestroy is
            // sent and its children stay in GameObject.All, whereas Unity destroys the children
            // with their parent and calls OnDestroy.
            foreach (GameObject destroyed in Object.Destroyed)
            {
                destroyed.SetActive(false);
                destroyed.transform.SetParent(null);
                GameObject.All.Remove(destroyed);
            }
            Object.Destroyed.Clear();

            if (Application.QuitAsked)
            {
                Application.QuitAsked = Application.QuitCancelled = false;
                foreach (MonoBehaviour behaviour in Behaviours(false))
                {
                    Send(behaviour, "OnApplicationQuit");
                }
                ended = !Application.QuitCancelled;
            }
            return !ended;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine routine = new Routine { Owner = owner, Steps = steps };
            Routines.Add(routine);
            Step(routine);
        }

        internal static void StopCoroutines(MonoBehaviour owner) => Routines.RemoveAll(r => r.Owner == owner);

        private static List<MonoBehaviour> Behaviours(bool activeOnly) => GameObject.All
            .Where(g => !activeOnly || g.ActiveInHierarchy)
            .SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList();

        /// <summary>
        /// Runs a coroutine to its next yield: null waits a frame, WaitForSeconds game time, and a
        /// WWW is already done.
        /// </summary>
        private static void Step(Routine routine)
        {
            try
            {
                if (!routine.Steps.MoveNext())
                {
                    Routines.Remove(routine);
                    return;
                }
                routine.Frame = frame;
                routine.Until = time + ((routine.Steps.Current as WaitForSeconds)?.Seconds ?? 0f);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                Routines.Remove(routine);
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
