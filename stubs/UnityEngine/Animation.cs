// Stand-in for the Unity engine's animation components: Animator keeps its parameters; the legacy
// Animation plays named clips on scaled time (forwards or backwards by speed) and sends each clip
// event's message when play passes it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public string currentState { get; private set; }

        public void SetBool(string name, bool value) => _parameters[name] = value;
        /// <summary>
        /// A trigger is stored as true and stays set until overwritten; nothing consumes it, unlike
        /// Unity, where a transition resets it.
        /// </summary>
        public void SetTrigger(string name) => _parameters[name] = true;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) && v is float f ? f : 0;
        /// <summary>
        /// Only records the state name; no state machine runs and nothing animates, unlike Unity.
        /// </summary>
        public void Play(string stateName) => currentState = stateName;
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float floatParameter;
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length;

        public AnimationEvent[] events
        {
            get => _events.ToArray();
            set
            {
                _events.Clear();
                _events.AddRange(value);
            }
        }

        public void AddEvent(AnimationEvent e) => _events.Add(e);
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed = 1;
        public float length => clip.length;
        internal bool playing;
        // Set when play starts or time is moved, so an event right at that time fires too.
        internal bool fresh;
        float _time;

        public float time
        {
            get => _time;
            set
            {
                _time = value;
                fresh = true;
            }
        }

        internal void Rewind() => _time = 0;
        internal void Advance(float to) => _time = to;
    }

    public class Animation : Behaviour
    {
        [SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] List<string> m_Names = new List<string>();
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        static Animation()
        {
            Engine.Updated += StepAll;
        }

        public AnimationClip clip => m_Clips.FirstOrDefault();

        public AnimationState this[string name] => State(name);

        public bool isPlaying => m_Names.Any(IsPlaying);

        public void AddClip(AnimationClip clip, string newName)
        {
            int at = m_Names.IndexOf(newName);
            if (at >= 0)
            {
                m_Clips[at] = clip;
                _states.Remove(newName);
            }
            else
            {
                m_Clips.Add(clip);
                m_Names.Add(newName);
            }
        }

        public AnimationClip GetClip(string name)
        {
            int at = m_Names.IndexOf(name);
            return at >= 0 ? m_Clips[at] : null;
        }

        AnimationState State(string name)
        {
            if (_states.TryGetValue(name, out AnimationState s)) return s;
            AnimationClip c = GetClip(name);
            if (c == null) return null;
            s = new AnimationState { name = name, clip = c };
            _states[name] = s;
            return s;
        }

        /// <summary>
        /// Stops every other clip; a clip already playing goes on from where it is.
        /// </summary>
        public bool Play(string name)
        {
            AnimationState s = State(name);
            if (s == null) return false;
            foreach (string other in m_Names.Where(n => n != name))
            {
                Stop(other);
            }
            if (!s.playing)
            {
                s.playing = true;
                s.fresh = true;
            }
            return true;
        }

        public bool Play() => m_Names.Count > 0 && Play(m_Names[0]);

        /// <summary>
        /// Stopping rewinds the clip to its start.
        /// </summary>
        public void Stop(string name)
        {
            AnimationState s = _states.TryGetValue(name, out AnimationState found) ? found : null;
            if (s == null) return;
            s.playing = false;
            s.Rewind();
        }

        public void Stop()
        {
            foreach (string name in m_Names)
            {
                Stop(name);
            }
        }

        public bool IsPlaying(string name) => _states.TryGetValue(name, out AnimationState s) && s.playing;

        static void StepAll(float dt)
        {
            foreach (GameObject g in Engine.Objects)
            {
                if (!g.activeInHierarchy) continue;
                foreach (Animation a in g.GetComponents<Animation>())
                {
                    if (a.isActiveAndEnabled) a.Step(dt);
                }
            }
        }

        void Step(float dt)
        {
            foreach (AnimationState s in _states.Values.Where(x => x.playing).ToList())
            {
                if (!s.playing || !isActiveAndEnabled) continue;
                float from = s.time, length = s.length;
                float to = from + s.speed * dt;
                // Wrap modes are not modelled: every clip stops and rewinds when it reaches its
                // end, where Unity would loop or hold a clip whose wrap mode says so.
                bool ended = s.speed >= 0 ? to >= length : to <= 0;
                if (ended) to = s.speed >= 0 ? length : 0;
                bool inclusive = s.fresh;
                List<AnimationEvent> passed = s.speed >= 0
                    ? s.clip.events.Where(e => (e.time > from || inclusive && e.time == from) && e.time <= to).OrderBy(e => e.time).ToList()
                    : s.clip.events.Where(e => (e.time < from || inclusive && e.time == from) && e.time >= to).OrderByDescending(e => e.time).ToList();

                // The state is settled before the messages, so a message may play the clip again.
                s.fresh = false;
                s.Advance(to);
                if (ended)
                {
                    s.playing = false;
                    s.Rewind();
                }
                foreach (AnimationEvent e in passed)
                {
                    if (!gameObject.activeInHierarchy) break;
                    gameObject.SendMessage(e.functionName, Parameter(e));
                }
            }
        }

        /// <summary>
        /// Passes at most one argument, the first non-default of the string, int and float
        /// parameters, whatever the receiver takes; Unity picks the parameter by the receiving
        /// method's signature.
        /// </summary>
        static object Parameter(AnimationEvent e)
        {
            if (e.stringParameter != null) return e.stringParameter;
            if (e.intParameter != 0) return e.intParameter;
            if (e.floatParameter != 0) return e.floatParameter;
            return null;
        }
    }
}
