// Stand-in for Unity's Mathf, Random (repeatable xorshift128), AnimationCurve/Keyframe and WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public const float PI = MathF.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Tan(float f) => MathF.Tan(f);
        public static float Acos(float f) => MathF.Acos(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Exp(float p) => MathF.Exp(p);
        public static float Log(float f) => MathF.Log(f);
        public static float Log(float f, float p) => MathF.Log(f, p);
        public static float Sign(float f) => f >= 0 ? 1 : -1;
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Floor(float f) => MathF.Floor(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(params float[] v) { if (v.Length == 0) return 0; float m = v[0]; foreach (var f in v) if (f < m) m = f; return m; }
        public static int Min(params int[] v) { if (v.Length == 0) return 0; int m = v[0]; foreach (var f in v) if (f < m) m = f; return m; }
        public static float Max(params float[] v) { if (v.Length == 0) return 0; float m = v[0]; foreach (var f in v) if (f > m) m = f; return m; }
        public static int Max(params int[] v) { if (v.Length == 0) return 0; int m = v[0]; foreach (var f in v) if (f > m) m = f; return m; }
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float LerpAngle(float a, float b, float t) { float d = Repeat(b - a, 360); if (d > 180) d -= 360; return a + d * Clamp01(t); }
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;
        public static float MoveTowards(float c, float t, float d) => Abs(t - c) <= d ? t : c + Sign(t - c) * d;
        public static bool Approximately(float a, float b) => Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8);
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0, length);
        public static float PingPong(float t, float length) { t = Repeat(t, length * 2); return length - Abs(t - length); }
        public static float DeltaAngle(float c, float t) { float d = Repeat(t - c, 360); if (d > 180) d -= 360; return d; }
        public static float SmoothDamp(float c, float t, ref float vel, float smoothTime) => SmoothDamp(c, t, ref vel, smoothTime, Infinity, Time.deltaTime);
        public static float SmoothDamp(float c, float t, ref float vel, float smoothTime, float maxSpeed) => SmoothDamp(c, t, ref vel, smoothTime, maxSpeed, Time.deltaTime);
        public static float SmoothDamp(float c, float t, ref float vel, float smoothTime, float maxSpeed, float dt)
        {
            smoothTime = Max(0.0001f, smoothTime);
            float o = 2 / smoothTime, x = o * dt, e = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x), ch = c - t, orig = t, maxCh = maxSpeed * smoothTime;
            ch = Clamp(ch, -maxCh, maxCh); t = c - ch;
            float tmp = (vel + o * ch) * dt; vel = (vel - o * tmp) * e;
            float r = t + (ch + tmp) * e;
            if (orig - c > 0 == r > orig) { r = orig; vel = (r - orig) / dt; }
            return r;
        }
    }

    public static partial class Random
    {
        static uint s_x, s_y, s_z, s_w;
        static int s_seed;
        static Random() { InitState(0); }
        public static void InitState(int seed)
        {
            s_seed = seed; s_x = (uint)seed; s_y = s_x * 1812433253u + 1; s_z = s_y * 1812433253u + 1; s_w = s_z * 1812433253u + 1;
        }
        public static int seed { get => s_seed; set => InitState(value); }
        static uint Next()
        {
            uint t = s_x ^ (s_x << 11); s_x = s_y; s_y = s_z; s_z = s_w;
            return s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
        }
        public static float value => (Next() & 0x7FFFFF) / 8388607f;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? min + (int)(Next() % (uint)(max - min)) : min - (int)(Next() % (uint)(min - max));
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also carries inWeight, outWeight and weightedMode; this one has none of
        /// them, so Evaluate here draws each segment as a plain cubic Hermite from the two tangents
        /// only.
        /// </summary>
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_keys = new List<Keyframe>();
        public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => m_keys.ToArray(); set { m_keys = new List<Keyframe>(value ?? new Keyframe[0]); m_keys.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public int length => m_keys.Count;
        public Keyframe this[int i] => m_keys[i];
        public int AddKey(Keyframe k)
        {
            int i = 0;
            while (i < m_keys.Count && m_keys[i].time < k.time) i++;
            if (i < m_keys.Count && m_keys[i].time == k.time) return -1;
            m_keys.Insert(i, k);
            return i;
        }
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0 && m_keys.Count > 1)
            {
                var p = m_keys[Math.Max(i - 1, 0)]; var n = m_keys[Math.Min(i + 1, m_keys.Count - 1)];
                float s = n.time != p.time ? (n.value - p.value) / (n.time - p.time) : 0;
                m_keys[i] = new Keyframe(time, value, s, s);
            }
            return i;
        }
        public void RemoveKey(int i) => m_keys.RemoveAt(i);
        public int MoveKey(int i, Keyframe k) { m_keys.RemoveAt(i); return AddKey(k); }
        public float Evaluate(float t)
        {
            int n = m_keys.Count;
            if (n == 0) return 0;
            if (n == 1) return m_keys[0].value;
            float t0 = m_keys[0].time, t1 = m_keys[n - 1].time, len = t1 - t0;
            if (t < t0 || t > t1)
            {
                var mode = t < t0 ? preWrapMode : postWrapMode;
                if (mode == WrapMode.Loop && len > 0) t = t0 + Mathf.Repeat(t - t0, len);
                else if (mode == WrapMode.PingPong && len > 0) t = t0 + Mathf.PingPong(t - t0, len);
                else return t < t0 ? m_keys[0].value : m_keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && t > m_keys[i + 1].time) i++;
            var a = m_keys[i]; var b = m_keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
        /// <summary>
        /// When the start and end times are equal, Unity's Linear and EaseInOut return a curve with
        /// one key; this stub still builds two keys at the same time.
        /// </summary>
        public static AnimationCurve Linear(float ts, float vs, float te, float ve)
        {
            float s = te != ts ? (ve - vs) / (te - ts) : 0;
            return new AnimationCurve(new Keyframe(ts, vs, 0, s), new Keyframe(te, ve, s, 0));
        }
        public static AnimationCurve EaseInOut(float ts, float vs, float te, float ve) => new AnimationCurve(new Keyframe(ts, vs, 0, 0), new Keyframe(te, ve, 0, 0));
    }
}
