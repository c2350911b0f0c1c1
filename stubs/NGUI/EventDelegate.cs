// Stand-in for NGUI's EventDelegate (Tasharen's NGUI add-on, which cannot be had): a callback, or a method found by name
// on a target (private too) whose arguments are read at call time from named fields/properties of objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        public Parameter() { }
        public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }

        public object value
        {
            get
            {
                if (obj == null || string.IsNullOrEmpty(field)) return obj;
                PropertyInfo p = obj.GetType().GetProperty(field, Flags);
                if (p != null) return p.GetValue(obj, null);
                FieldInfo f = obj.GetType().GetField(field, Flags);
                return f != null ? f.GetValue(obj) : null;
            }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    [NonSerialized] Callback mCachedCallback;
    [NonSerialized] MethodInfo mMethod;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCachedCallback = call; mTarget = call.Target as MonoBehaviour; mMethodName = call.Method.Name; }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; Cache(); }

    public Parameter[] parameters { get { Cache(); return mParameters; } }

    void Cache()
    {
        if (mMethod != null || mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
        for (Type t = mTarget.GetType(); mMethod == null && t != null; t = t.BaseType)
            mMethod = t.GetMethod(mMethodName, Flags | BindingFlags.DeclaredOnly);
        if (mMethod == null) return;
        int n = mMethod.GetParameters().Length;
        if (mParameters == null || mParameters.Length != n)
        {
            mParameters = new Parameter[n];
            for (int i = 0; i < n; ++i) mParameters[i] = new Parameter();
        }
    }

    bool Matches(Callback call) { return mCachedCallback == call || (call.Target != null && ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName); }

    public bool Execute()
    {
        if (ReferenceEquals(mTarget, null) ? mCachedCallback == null : mTarget == null) return false;
        if (mCachedCallback != null) { mCachedCallback(); return true; }
        Cache();
        if (mMethod == null) return false;
        object[] args = new object[mParameters.Length];
        for (int i = 0; i < args.Length; ++i) args[i] = mParameters[i].value;
        mMethod.Invoke(mTarget, args);
        return true;
    }

    /// <summary>
    /// An exception thrown by one delegate ends this loop here and reaches the caller. NGUI's
    /// version logs it and goes on with the rest of the list, and it also removes one-shot
    /// delegates once they have run.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; ++i)
            if (list[i] != null) list[i].Execute();
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        if (callback == null) return null;
        EventDelegate d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (callback == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.Matches(callback)) return d;
        EventDelegate n = new EventDelegate(callback);
        list.Add(n);
        return n;
    }

    /// <summary>
    /// Contains finds only this same instance, because this stub does not override Equals. NGUI's
    /// EventDelegate treats one with the same target and method as equal, so it would not be added
    /// twice.
    /// </summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev) { if (ev != null && !list.Contains(ev)) list.Add(ev); }
}
