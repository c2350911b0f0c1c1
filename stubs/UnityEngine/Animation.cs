// Stand-in for Unity's legacy Animation (Animation, AnimationState, AnimationClip) and RuntimeAnimatorController: state only, clips run over Time.time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 30;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
    }

    public class RuntimeAnimatorController : Object { }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation owner;
        bool _enabled;
        float baseTime, anchor, _speed = 1, stopAt = float.MaxValue;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float weight { get; set; } = 1;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0;

        WrapMode Wrap => wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode;
        bool Ends => Wrap != WrapMode.Loop && Wrap != WrapMode.PingPong && Wrap != WrapMode.ClampForever;
        float Raw => _enabled ? baseTime + (Time.time - anchor) * _speed : baseTime;

        internal bool Playing
        {
            get
            {
                if (_enabled && (Time.time >= stopAt || Ends && (_speed >= 0 ? Raw >= length : Raw <= 0))) { _enabled = false; baseTime = 0; stopAt = float.MaxValue; }
                return _enabled;
            }
        }
        public bool enabled
        {
            get => Playing;
            set { if (value != Playing) { baseTime = Raw; anchor = Time.time; _enabled = value; stopAt = float.MaxValue; } }
        }
        public float speed { get => _speed; set { baseTime = Raw; anchor = Time.time; _speed = value; } }
        public float time
        {
            get { _ = Playing; return Raw; }
            set { baseTime = value; anchor = Time.time; }
        }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        internal void FadeOut(float fade) { if (Playing) stopAt = Mathf.Min(stopAt, Time.time + fade); }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name] => states.Find(s => s.name == name);
        public bool isPlaying => states.Exists(s => s.Playing);
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
        public int GetClipCount() => states.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            var s = this[newName];
            if (s == null) states.Add(s = new AnimationState { owner = this, name = newName });
            s.clip = clip;
            s.wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }
        public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
        public void RemoveClip(AnimationClip clip) => states.RemoveAll(s => s.clip == clip);

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode)
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name, mode);
        }
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var s = Find(animation);
            if (s == null) return false;
            foreach (var o in states)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) Stop(o);
            if (!s.Playing) s.time = 0;
            s.enabled = true;
            s.weight = 1;
            return true;
        }
        public void CrossFade(string animation) => CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
        public void CrossFade(string animation, float fadeLength) => CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
        /// <summary>
        /// The new state gets full weight at once, and the others keep their weight until
        /// fadeLength has passed, then stop. Unity's CrossFade instead moves the weights gradually
        /// over fadeLength.
        /// </summary>
        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            var s = Find(animation);
            if (s == null) return;
            foreach (var o in states)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.FadeOut(fadeLength);
            if (!s.Playing) s.time = 0;
            s.enabled = true;
            s.weight = 1;
        }
        /// <summary>
        /// targetWeight is set at once and fadeLength is ignored, whereas Unity's Blend moves the
        /// weight toward targetWeight over fadeLength seconds.
        /// </summary>
        public void Blend(string animation, float targetWeight = 1, float fadeLength = 0.3f)
        {
            var s = Find(animation);
            if (s == null) return;
            if (!s.Playing) s.time = 0;
            s.enabled = true;
            s.weight = targetWeight;
        }
        public void Stop() { foreach (var s in states) Stop(s); }
        public void Stop(string name) { var s = this[name]; if (s != null) Stop(s); }
        static void Stop(AnimationState s) { s.enabled = false; s.time = 0; }
        public bool IsPlaying(string name) => this[name]?.Playing == true;
        public void Rewind() { foreach (var s in states) s.time = 0; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0; }
        /// <summary>
        /// Does nothing in this stub; Unity's Sample applies the current state of the enabled clips
        /// to the object right away.
        /// </summary>
        public void Sample() { }

        AnimationState Find(string name)
        {
            var s = this[name];
            if (s == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
            return s;
        }
        void OnEnable() { if (playAutomatically && clip != null) Play(); }
    }
}
