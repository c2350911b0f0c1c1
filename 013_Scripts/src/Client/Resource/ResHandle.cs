/*
 * Identifies a resource by name and integer type id, with a priority that can change later. It
 * also defines the shared Empty handle that other handles are compared against. Equality and
 * hashing use only the name and type id, so two handles that differ only in priority match.
 * ResInfo and ResHoldInfo pair a handle with a loaded object and a reference count. ResInfo also
 * records the real time of every count change, so callers can measure how long an entry has been
 * idle.
 */
using UnityEngine;
using System;


namespace Engine.Resource
{
    #region ResHandle
    public class ResHandle : IEquatable<ResHandle>
    {
        /// <summary>
        /// Declared above ms_Empty so it is initialized first. Static field initializers run in
        /// textual order, and swapping them would build Empty with a null name and trigger the
        /// empty-name warning.
        /// </summary>
        static string ms_EmptyHandle = "Empty";
        static ResHandle ms_Empty = CreateResHandle(ms_EmptyHandle, 0, 0);
        public static ResHandle Empty
        {
            get { return ms_Empty; }
        }

        public override int GetHashCode()
        {
            if (Name == null)
            {
                // A null name is hashed as the empty string, so a handle without a name still gets
                // a hash instead of throwing.
                return TypeID + (string.Empty).GetHashCode();
            }
            return TypeID.GetHashCode() + Name.GetHashCode();
        }

        #region Equals
        public bool Equals(ResHandle obj)
        {
            // Priority is ignored here, so a handle whose priority was changed still finds its
            // cached entry.
            return this.Name == obj.Name && this.TypeID == obj.TypeID;
        }
        #endregion
        public bool IsEmpty
        {
            get
            {
                // Any handle with type id 0 counts as empty whatever its name, because Empty is
                // built with type id 0.
                return string.IsNullOrEmpty(Name) || TypeID == ms_Empty.TypeID || Empty.Equals(this);
            }
        }
        #region Get/Set
        private string m_Name;
        public string Name
        {
            get { return m_Name; }
        }

        private int m_TypeID;
        public int TypeID
        {
            get { return m_TypeID; }
        }

        private int m_Priority;
        public int Priority
        {
            get { return m_Priority; }
            // Priority is the only mutable part of a handle. It is left out of Equals and
            // GetHashCode, so changing it does not break list lookups.
            set { m_Priority = value; }
        }
        #endregion

        #region CreateResHandle
        public static ResHandle CreateResHandle(string name, EResType resType, int priority = 0)
        {
            return new ResHandle(name, (int)resType, priority);
        }

        public static ResHandle CreateResHandle(string name, int typeID, int priority = 0)
        {
            return new ResHandle(name, typeID, priority);
        }
        #endregion

        #region Init
        private ResHandle() { }
        public ResHandle(string name, int typeID, int priority)
        {
            m_Name = name;
            m_TypeID = typeID;
            m_Priority = priority;
            // An empty name is still stored; it is only warned about.
            if (string.IsNullOrEmpty(m_Name))
            {
                UnityEngine.Debug.LogWarning("ResHandle name is empty");
            }
        }
        #endregion
    }
    #endregion

    #region ResInfo
    public class ResInfo
    {
        public ResHandle m_Handle = ResHandle.Empty;
        public UnityEngine.Object m_Obj;
        public Action<ResHandle, UnityEngine.Object> m_Callback;

        private int m_Ref;
        private float m_LastTime;
        public int Ref 
        { 
            get { return m_Ref; }
            set 
            {
                m_Ref = value;
                // Every write to Ref, even one that sets it to its current value, resets LastTime
                // to seconds since startup.
                m_LastTime = Time.realtimeSinceStartup;
            }
        }

        public float LastTime
        {
            get { return m_LastTime; }
        }

        public int InstanceID
        {
            get{return m_Obj.GetInstanceID();}
        }
        public bool m_IsLoading;
    }

    public class ResHoldInfo
    {
        public ResHandle m_Handle = ResHandle.Empty;
        public UnityEngine.Object m_Obj;

        private int m_Ref;
        public int Ref 
        { 
            get { return m_Ref; }
            set 
            {
                m_Ref = value;
            }
        }

        public ResHoldInfo(ResHandle handle)
        {
            m_Handle = handle;
            m_Obj = null;
            // A hold record starts out owning one reference. Unlike ResInfo, it records no use
            // time.
            m_Ref = 1;
        }
    }
    #endregion
}
