// Stand-in for the Unity engine: Animator (clips by name in place of a controller asset) and audio.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>Each state is a clip; the first clip is the one it rests in ("Idle").</summary>
    public class Animator : Behaviour
    {
        internal static readonly List<Animator> s_Animators = new List<Animator>();

        public List<AnimationClip> clips = new List<AnimationClip>();
        /// <summary>Per clip name, the parts (sword colliders) that the clip switches on while it plays.</summary>
        public Dictionary<string, Behaviour[]> clipParts = new Dictionary<string, Behaviour[]>();
        [NonSerialized] readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> m_Triggers = new HashSet<string>();
        [NonSerialized] AnimationClip m_Current;
        [NonSerialized] float m_Time;

        /// <summary>Host side: gives the animator a clip, its length and the parts it switches on.</summary>
        public Animator AddClip(string name, float length, params Behaviour[] parts)
        {
            clips.Add(new AnimationClip { name = name, length = length });
            if (parts.Length > 0) clipParts[name] = parts;
            return this;
        }

        AnimationClip Current
        {
            get
            {
                if (m_Current == null && clips.Count > 0) Switch(clips[0]);
                return m_Current;
            }
        }

        public void SetFloat(string name, float value) { m_Parameters[name] = value; }
        public void SetBool(string name, bool value) { m_Parameters[name] = value; }
        public void SetInteger(string name, int value) { m_Parameters[name] = value; }
        public float GetFloat(string name) { return m_Parameters.TryGetValue(name, out var v) && v is float f ? f : 0; }
        public bool GetBool(string name) { return m_Parameters.TryGetValue(name, out var v) && v is bool b && b; }
        public int GetInteger(string name) { return m_Parameters.TryGetValue(name, out var v) && v is int i ? i : 0; }

        public void SetTrigger(string name) { m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }

        public void Play(string stateName)
        {
            var clip = clips.Find(c => c.name == stateName);
            if (clip == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found: " + stateName);
                return;
            }
            Switch(clip);
        }

        /// <summary>
        /// Always false in this stub, because a state change takes effect at once. Unity returns
        /// true while a transition is blending between states.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var c = Current;
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = c } };
        }

        void Switch(AnimationClip clip)
        {
            if (m_Current != null) SetParts(m_Current.name, false);
            m_Current = clip;
            m_Time = 0;
            SetParts(clip.name, true);
        }

        void SetParts(string clip, bool on)
        {
            if (clipParts.TryGetValue(clip, out var parts))
                foreach (var p in parts)
                    if (p != null) p.enabled = on;
        }

        internal override void OnAttached() { s_Animators.Add(this); }

        /// <summary>Pending triggers that name a clip start it; a clip that has run its length
        /// gives way to the first clip.</summary>
        internal void Step(float dt)
        {
            var current = Current;
            if (current == null) return;
            foreach (var clip in clips)
                if (m_Triggers.Remove(clip.name))
                {
                    Switch(clip);
                    return;
                }
            // Triggers that name no clip are dropped at the end of every step, and a trigger that
            // names a clip jumps straight to that clip. In Unity a trigger stays set until a
            // transition consumes it or ResetTrigger clears it, and the controller's transitions
            // decide what plays.
            m_Triggers.Clear();
            m_Time += dt;
            if (m_Current != clips[0] && m_Time >= m_Current.length) Switch(clips[0]);
        }

        internal static void StepAll(float dt)
        {
            s_Animators.RemoveAll(a => a.m_Destroyed);
            foreach (var a in s_Animators.ToArray())
                if (a.isActiveAndEnabled) a.Step(dt);
        }
    }

    public class AudioClip : Object
    {
        public float length = 1;

        /// <summary>Host side: a silent clip of the given length.</summary>
        public static AudioClip Create(string name, float length)
        {
            return new AudioClip { name = name, length = length };
        }
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> s_Sources = new List<AudioSource>();

        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Time;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public float time { get { return m_Time; } }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Time = 0;
            Engine.Log("[audio] " + clip.name);
        }

        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }

        internal override void OnAttached() { s_Sources.Add(this); }

        internal override void OnActiveChanged(bool active)
        {
            if (active && playOnAwake && enabled && !m_Playing) Play();
            if (!active) Stop();
        }

        /// <summary>Sound runs in real time: a clip ends after its length, or starts over when it loops.</summary>
        internal static void StepAll()
        {
            s_Sources.RemoveAll(s => s.m_Destroyed);
            foreach (var s in s_Sources)
            {
                if (!s.isPlaying || !s.enabled) continue;
                // Playback time advances at rate 1 whatever the pitch. In Unity, a pitch of 2
                // plays a clip through in half its length.
                s.m_Time += Time.unscaledDeltaTime;
                if (s.m_Time < s.clip.length) continue;
                if (s.loop) s.m_Time -= s.clip.length;
                else s.m_Playing = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned here. Unity returns false unless the mixer
        /// exposes a parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
