/*
 * Lets Lua scripts address a UI widget's children by name or path and change their text, sprites,
 * colors, depth, position, visibility, clicks, tweens and asynchronous loading. Each static Lua_
 * handler reads the owning widget from stack slot 1 and a child name from slot 2. It resolves the
 * child through a name-keyed component cache that falls back to a transform search, then acts on
 * the child and returns the count of values it pushed. Lua function arguments are pinned as
 * registry references and kept per child name in a second dictionary, and they are released when
 * they run once, when the child is removed or when the functions are unregistered. A list of
 * helper objects keyed by relative path is created on demand and driven through the widget's
 * enable, disable, update and destroy overrides.
 */
#region using

using System;
using System.Collections.Generic;
using Engine.Resource;
using UnityEngine;
using Component = UnityEngine.Component;

#endregion

namespace Engine.CALTENO
{
    public class CALTENOAdvancedWidget : CALTENOWidget
    {
        /// <summary>
        /// Pseudo-index of the Lua registry. Every L_Ref, L_Unref and RawGetI call here passes it,
        /// so callback references are entries in the registry table and keep their functions alive
        /// until unreferenced.
        /// </summary>
        private const int LUA_REGISTRYINDEX = -10000;

        // 基础组件
        private Dictionary<string, Component> m_BasicComponents = null;
        // 基础函数
        private Dictionary<string, int> m_BasicFunctions = null;
        // 高级组件
        private List<AdvancedWidget> m_AdvancedComponents = null;

        // Clone孩子的索引
        private int m_ChildCountSeed = 0;
        /// <summary>
        /// Returns the current seed and then increments it, so successive reads give 0, 1, 2 and so
        /// on for the life of this widget. Lua_SubCloneAsChild appends the value to clone names,
        /// and this one counter is shared by every template that gets cloned.
        /// </summary>
        private int NewChildIndex
        {
            get
            {
                return m_ChildCountSeed++;
            }
        }
        #region basic

        /// <summary>
        /// Creates the cache dictionary on first use and stores or overwrites the entry for the
        /// name. The key is only the child name, not the component type, so one name holds one
        /// cached component at a time.
        /// </summary>
        private void AddBasicComponent(string name, Component component)
        {
            if (null == m_BasicComponents)
            {
                m_BasicComponents = new Dictionary<string, Component>();
            }
            m_BasicComponents[name] = component;
        }

        /// <summary>
        /// Drops only the cached reference and leaves the child object untouched. Empty names and a
        /// cache that was never created are ignored.
        /// </summary>
        private void RemoveBasicComponent(string name)
        {
            if (string.IsNullOrEmpty(name)) return;

            if (null == m_BasicComponents) return;

            m_BasicComponents.Remove(name);
        }

        /// <summary>
        /// Looks only in the cache. The stored Component is cast with as, so an entry of another
        /// type yields null instead of throwing, and TryGetBasicComponent then moves on to a
        /// hierarchy search.
        /// </summary>
        private T GetBasicCacheComponent<T>(string name) where T : Component
        {
            if (string.IsNullOrEmpty(name)) return null;

            if (null == m_BasicComponents) return null;

            Component component = null;
            if (m_BasicComponents.TryGetValue(name, out component))
            {
                return component as T;
            }
            return null;
        }

        /// <summary>
        /// Searches the hierarchy on every call. The name may be a direct child name or a
        /// slash-separated path below this widget's transform, and the first component of type T on
        /// that child is returned. A missing child, or a child without a T, gives null.
        /// </summary>
        private T GetBasicComponent<T>(string name) where T : Component
        {
            if (string.IsNullOrEmpty(name)) return null;

            Transform childTrans = CachedTrans.FindChild(name);
            if (null == childTrans)
            {
                return null;
            }

            return childTrans.GetComponent<T>();
        }

        /// <summary>
        /// Cache-first lookup used by every Lua handler. A hit returns at once; a miss searches the
        /// hierarchy and caches any component it finds under the name, replacing an entry of
        /// another type. For example, SubSetDepth asks for a UIWidget and then a UIPanel under one
        /// name: if a UIPanel is found it evicts the UIWidget, so the next UIWidget request
        /// searches again. Null results are not cached, so a missing child is searched for on every
        /// call.
        /// </summary>
        private T TryGetBasicComponent<T>(string name) where T : Component
        {
            T component = GetBasicCacheComponent<T>(name);
            // The comparison goes through Unity's overloaded null test. A cached component whose
            // object has been destroyed therefore counts as absent and is looked up again in the
            // hierarchy.
            if (null != component)
            {
                return component;
            }

            component = GetBasicComponent<T>(name);
            if (null != component)
            {
                AddBasicComponent(name, component);
            }
            return component;
        }
        #endregion

        #region Function
        /// <summary>
        /// Keeps a Lua registry reference under a child name; empty names and negative references
        /// are ignored, and a second call for the same name replaces the stored value. SubSetClick
        /// and SubPlayFix share this one slot per name, so registering through one replaces what
        /// the other stored.
        /// </summary>
        private void AddChildFunciton(string name, int pfn)
        {
            if (string.IsNullOrEmpty(name)) return;

            if (pfn < 0) return;

            if (null == m_BasicFunctions)
            {
                m_BasicFunctions = new Dictionary<string, int>();
            }
            m_BasicFunctions[name] = pfn;
        }

        /// <summary>
        /// Releases the stored registry reference when it is positive and a Lua state exists, then
        /// drops the dictionary entry. Dictionary.Remove simply returns false when the name was
        /// never present.
        /// </summary>
        private void RemoveChildFunction(string name)
        {
            if (string.IsNullOrEmpty(name)) return;

            if (null == m_BasicFunctions) return;

            int pfn = 0;
            if (m_BasicFunctions.TryGetValue(name, out pfn))
            {
                if (null != LuaObject._Lua
                   && pfn > 0)
                {
                    LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, pfn);
                }
            }

            m_BasicFunctions.Remove(name);
        }

        /// <summary>
        /// Returns false for an empty name or before any function was stored. Otherwise pfn
        /// receives the stored reference; TryGetValue writes the default 0 into it when the name is
        /// missing.
        /// </summary>
        private bool TryGetChildFunction(string name, ref int pfn)
        {
            if (string.IsNullOrEmpty(name)) return false;

            if (null == m_BasicFunctions) return false;

            return m_BasicFunctions.TryGetValue(name, out pfn);
        }

        #endregion

        #region Advanced

        /// <summary>
        /// Appends a helper unless that same instance is already listed; identity, not
        /// RelativePath, decides duplicates. The list keeps insertion order, and that is the order
        /// OnEnable, OnDisable, OnUpdate and OnDestroy visit the helpers.
        /// </summary>
        private void AddAdvancedComponent(AdvancedWidget widget)
        {
            if (null == widget)
            {
                return;
            }

            if (null == m_AdvancedComponents)
            {
                m_AdvancedComponents = new List<AdvancedWidget>();
            }

            for (int i = 0; i < m_AdvancedComponents.Count; ++i)
            {
                if (ReferenceEquals(m_AdvancedComponents[i], widget))
                {
                    return;
                }
            }

            m_AdvancedComponents.Add(widget);
        }

        /// <summary>
        /// Scans from the end and removes only the last helper whose RelativePath equals the given
        /// string, then stops, so other helpers with the same path stay. A null path or a list
        /// never created does nothing.
        /// </summary>
        private void RemoveAdvancedComponent(string relativePath)
        {
            if (null == relativePath)
            {
                return;
            }

            if (null == m_AdvancedComponents)
            {
                return;
            }

            for (int i = m_AdvancedComponents.Count - 1; i >= 0; --i)
            {
                if (m_AdvancedComponents[i].RelativePath == relativePath)
                {
                    m_AdvancedComponents.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Same backward scan as the path overload but matched by reference, so at most one entry
        /// is removed.
        /// </summary>
        private void RemoveAdvancedComponent(AdvancedWidget widget)
        {
            if (null == widget)
            {
                return;
            }

            if (null == m_AdvancedComponents)
            {
                return;
            }

            for (int i = m_AdvancedComponents.Count - 1; i >= 0; --i)
            {
                if (ReferenceEquals(m_AdvancedComponents[i], widget))
                {
                    m_AdvancedComponents.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the first helper, in insertion order, whose RelativePath matches exactly. If
        /// that helper is not a T, the as cast gives null even when a later entry of type T has the
        /// same path, because the loop returns on the first path match.
        /// </summary>
        private T GetAdvanceComponent<T>(string relativePath) where T : AdvancedWidget
        {
            if (null == relativePath)
            {
                return null;
            }

            if (null == m_AdvancedComponents)
            {
                return null;
            }

            for (int i = 0; i < m_AdvancedComponents.Count; ++i)
            {
                if (m_AdvancedComponents[i].RelativePath == relativePath)
                {
                    return m_AdvancedComponents[i] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Get-or-create for helpers; a null or empty path gives null. On a miss a new T is made,
        /// bound through Awake to the child found by the path, and added to the list. For example,
        /// the first SubSetPercent on a bar creates its AdvancedProgressBar, and later calls with
        /// that path reuse it.
        /// </summary>
        private T TryGetAdvanceComponent<T>(string relativePath) where T : AdvancedWidget,new()
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }

            T widget = GetAdvanceComponent<T>(relativePath);
            if (null == widget)
            {
                widget = new T();
                var child = CachedTrans.FindChild(relativePath);
                widget.Awake(child, relativePath);
                AddAdvancedComponent(widget);
            }

            return widget;
        }
        #endregion

        #region Override

        /// <summary>
        /// Clears the cached component and releases the stored callback for the child name before
        /// the base class removes the child, so neither a cache entry nor a registry reference for
        /// that name outlives it. Advanced helpers registered for the name are not touched here.
        /// </summary>
        public override void RemoveChild(string name)
        {
            if (string.IsNullOrEmpty(name)) return;

            if (m_BasicComponents != null)
            {
                m_BasicComponents.Remove(name);
            }

            if (m_BasicFunctions != null)
            {
                RemoveChildFunction(name);
            }

            base.RemoveChild(name);
        }

        /// <summary>
        /// Disables helpers before the base disable, the reverse of OnEnable, which enables them
        /// after the base. Null slots are skipped.
        /// </summary>
        protected override void OnDisable()
        {
            if (m_AdvancedComponents != null)
            {
                for (int i = 0; i < m_AdvancedComponents.Count; ++i)
                {
                    var component = m_AdvancedComponents[i];
                    if (null == component)
                    {
                        continue;
                    }
                    component.Disable();
                }
            }
            base.OnDisable();
        }

        /// <summary>
        /// The base enable runs first, so the widget itself is active again before its helpers are
        /// re-enabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_AdvancedComponents != null)
            {
                for (int i = 0; i < m_AdvancedComponents.Count; ++i)
                {
                    var component = m_AdvancedComponents[i];
                    if (null == component)
                    {
                        continue;
                    }
                    component.Enable();
                }
            }
        }

        /// <summary>
        /// Tears down in a fixed order: every helper gets Destroy, then the helper list and the
        /// component cache are cleared and set to null, and the base OnDestroy runs last. Nulling
        /// the fields means any later lazy add starts from a fresh collection.
        /// </summary>
        protected override void OnDestroy()
        {
            // 先删除，再清除组件方式
            if (m_AdvancedComponents != null)
            {
                for (int i = 0; i < m_AdvancedComponents.Count; ++i)
                {
                    var component = m_AdvancedComponents[i];
                    if (null == component)
                    {
                        continue;
                    }
                    component.Destroy();
                }
                m_AdvancedComponents.Clear();
                m_AdvancedComponents = null;
            }

            if (m_BasicComponents != null)
            {
                m_BasicComponents.Clear();
                m_BasicComponents = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// After the base update, each helper's Update runs once per frame, in list order.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (m_AdvancedComponents != null)
            {
                for (int i = 0; i < m_AdvancedComponents.Count; ++i)
                {
                    m_AdvancedComponents[i].Update();
                }
            }
        }

        /// <summary>
        /// Binds Lua method names to the static handlers below, after the base bindings. Every Sub
        /// name expects the widget as argument 1 and a child name or path as argument 2.
        /// SubSetTexture is bound to Lua_SetTexture, and SubSetTextureByName to
        /// Lua_SubSetTextureByName.
        /// </summary>
        protected override void ManualRegister()
        {
            base.ManualRegister();

            AddFunction("SubSetLocalPosition", Lua_SubSetLocalPosition);
            AddFunction("SubGetPosition", Lua_SubGetPosition);
            AddFunction("SubSetText", Lua_SubSetText);
            AddFunction("SubIsActived", Lua_SubIsActived);
            AddFunction("SubSetActive", Lua_SubSetActive);
            AddFunction("SubSetEffectColor", Lua_SubSetEffectColor);
            AddFunction("SubSetSprite", Lua_SubSetSprite);
            AddFunction("SubIsVisible", Lua_SubIsVisible);
            AddFunction("SubShow", Lua_SubShow);
            AddFunction("SubHide", Lua_SubHide);
            AddFunction("SubSetAtlas", Lua_SubSetAtlas);
            AddFunction("SubSetClick", Lua_SubSetClick);
            AddFunction("SubDoClick", Lua_SubDoClick);
            AddFunction("SubSetDepth", Lua_SubSetDepth);
            AddFunction("SubGetDepth", Lua_SubGetDepth);
            AddFunction("SubSetSnap", Lua_SubSetSnap);
            AddFunction("SubSetColor", Lua_SubSetColor);
            AddFunction("SubCloneAsChild", Lua_SubCloneAsChild);
            AddFunction("SubRemoveChild", Lua_SubRemoveChild);
            AddFunction("SubAddChildAsync", Lua_SubAddChildAsync);
            AddFunction("SubAddChildRepeated", Lua_SubAddChildRepeated);
            AddFunction("SubGetOtherName", Lua_SubGetOtherName);
            AddFunction("SubSetOtherName", Lua_SubSetOtherName);
            AddFunction("SubGetByOtherName", Lua_SubGetByOtherName);
            AddFunction("SubSetAnchor", Lua_SubSetAnchor);
            AddFunction("SubSetSpritePercent", Lua_SubSetSpritePercent);
            AddFunction("SubGetSpriteSize", Lua_SubGetSpriteSize);
            AddFunction("SubSnap", Lua_SubSnap);
            AddFunction("SubSetFlip", Lua_SubSetFlip);
            AddFunction("SubSetTexture", Lua_SetTexture);
            AddFunction("SubSetTextureByName", Lua_SubSetTextureByName);
            AddFunction("SubSetText", Lua_SetText);
            AddFunction("SubPlayFix", Lua_SubPlayFix);
            AddFunction("SubSetOffsetFix", Lua_SubSetOffsetFix);
            AddFunction("SubTweenToEnd", Lua_SubTweenToEnd);
            AddFunction("SubPlayScale", Lua_SubPlayScale);
            AddFunction("SubResetToBeginning", Lua_SubResetToBeginning);
            AddFunction("SubPlayFlyText", Lua_SubPlayFlyText);
            AddFunction("SubFollowStart", Lua_SubFollowStart);
            AddFunction("SubFollowStop", Lua_SubFollowStop);
            AddFunction("SubSetAutoHide", Lua_SubSetAutoHide);
            AddFunction("SubSetPercent", Lua_SubSetPercent);
            AddFunction("SubSetTweenPercent", Lua_SubSetTweenPercent);
            AddFunction("SubFreshGrid", Lua_SubFreshGrid);
        }

        /// <summary>
        /// Releases every positive registry reference held per child name before the base
        /// unregisters its own bindings. Zero and negative values were never references, so they
        /// are skipped.
        /// </summary>
        protected override void ManualUnRegister()
        {
            if (null != m_BasicFunctions)
            {
                foreach (var function in m_BasicFunctions)
                {
                    if (function.Value > 0)
                    {
                        LuaObject._Lua.L_Unref(LUA_REGISTRYINDEX, function.Value);
                    }
                }
            }

            base.ManualUnRegister();
        }
        #endregion

        #region function

        /// <summary>
        /// Pushes the child's activeSelf, its own flag rather than activeInHierarchy, so a child
        /// switched on under an inactive parent still reports true. A missing widget, an empty name
        /// or a missing child returns zero results, which Lua sees as nil.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubIsActived(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数    
            string subName = LuaObject._Lua.L_CheckString(2);
            // L_CheckString raises a Lua error for an argument that is neither a string nor a
            // number, so this test only catches an empty string.
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                return 0;
            }

            LuaObject._Lua.PushBoolean(component.gameObject.activeSelf);
            return 1;
        }

        /// <summary>
        /// Reads argument 3 with ToBoolean, so nil, false or an omitted argument all hide the
        /// child, and any other value shows it. SetActive is called only when the requested flag
        /// differs from activeSelf.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetActive(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数    
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                return 0;
            }

            var isActived = LuaObject._Lua.ToBoolean(3);

            if (isActived != component.gameObject.activeSelf)
            {
                component.gameObject.SetActive(isActived);
            }

            return 0;
        }

        /// <summary>
        /// Requires a UILabel on the child and a string or number as argument 3; L_CheckString
        /// turns a number into text. Unlike Lua_SetText, a nil text raises a Lua error instead of
        /// clearing the label.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetText(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数    
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UILabel>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubSetLocalPosition exception,subName = {0}", subName));
                return 0;
            }

            component.text = LuaObject._Lua.L_CheckString(3);

            return 0;
        }

        /// <summary>
        /// Sets the label's effect color from channel values on a 0 to 255 scale. The alpha in
        /// argument 6 is used only when it is a number and otherwise defaults to 255. Each channel
        /// is divided by 255, so (255, 128, 0) becomes (1, about 0.502, 0, 1). Nothing is clamped,
        /// so an input of 510 gives 2.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetEffectColor(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UILabel>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetColor exception,subName = {0}", subName));
                return 0;
            }

            // 检查参数
            float r = (float)LuaObject._Lua.L_CheckNumber(3);
            float g = (float)LuaObject._Lua.L_CheckNumber(4);
            float b = (float)LuaObject._Lua.L_CheckNumber(5);
            float a = 255.0f;
            if (LuaObject._Lua.Type(6) == UniLua.LuaType.Number)
            {
                a = (float)LuaObject._Lua.L_CheckNumber(6);
            }

            component.effectColor = new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);

            return 0;
        }

        /// <summary>
        /// Sets the child's position relative to its own parent from arguments 3 to 5. Any
        /// component type is accepted, because only its transform is used.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        static int Lua_SubSetLocalPosition(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;
                
            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubSetLocalPosition exception,subName = {0}", subName));
                return 0;
            }

            // 检查参数
            float x = (float)LuaObject._Lua.L_CheckNumber(3);
            float y = (float)LuaObject._Lua.L_CheckNumber(4);
            float z = (float)LuaObject._Lua.L_CheckNumber(5);

            // 设置
            component.transform.localPosition = new Vector3(x, y, z);

            return 0;
        }

        /// <summary>
        /// Returns three numbers: the world-space x, y and z of the child's transform, not its
        /// local position. The child needs a UIWidget; without one nothing is returned.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        static int Lua_SubGetPosition(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOAdvancedWidget:Lua_SubGetPosition exception,subName = {0}", subName));
                return 0;
            }

            var transform = component.cachedTransform;

            LuaObject._Lua.PushNumber(transform.position.x);
            LuaObject._Lua.PushNumber(transform.position.y);
            LuaObject._Lua.PushNumber(transform.position.z);

            return 3;
        }

        /// <summary>
        /// A nil argument 3 clears the sprite name to an empty string; otherwise the given name is
        /// assigned to the child's UISprite.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetSprite(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
                return 0;
            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubSetsprite exception,subName = {0}", subName));
                return 0;
            }

            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Nil)
            {           
                component.spriteName = String.Empty;
                return 0;
            }

            // 设置SpriteName
            var spriteName = LuaObject._Lua.L_CheckString(3);
            component.spriteName = spriteName;
            return 0;
        }

        /// <summary>
        /// Gives the same answer as SubIsActived, the child's activeSelf, but the child must carry
        /// a UIWidget. An object without one returns nothing.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        static int Lua_SubIsVisible(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubIsVisible exception,subName = {0}", subName));
                return 0;
            }

            LuaObject._Lua.PushBoolean(component.gameObject.activeSelf);
            return 1;            
        }

        /// <summary>
        /// Activates the child on every call without checking its current state, whereas SubHide
        /// deactivates only when activeSelf is true.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        static int Lua_SubShow(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                return 0;
            }

            component.gameObject.SetActive(true);

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubHide(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                return 0;
            }

            if (component.gameObject.activeSelf)
            {
                component.gameObject.SetActive(false);
            }
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetAtlas(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;


            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetAtlas exception,subName = {0}", subName));
                return 0;
            }

            // For a nil argument 3, SetAtlas receives an empty string and is called on this widget
            // itself, not on the child sprite found above.
            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Nil)
            {
                self.SetAtlas(String.Empty);
                return 0;
            }

            string pathName = LuaObject._Lua.L_CheckString(3);
            UnityEngine.Debug.Log("CALTENOMultipleWidget:SubSetAtlas is not surported!");
            return 0;
        }

        /// <summary>
        /// Installs or clears the child's NGUI click handler. A function in argument 3 is pinned in
        /// the registry and stored under the child name. The installed delegate calls
        /// CallLuaCallback with once set to false, so the reference survives every click and is
        /// released only by RemoveChild, RemoveChildFunction or ManualUnRegister. Because the
        /// delegate looks the function up by name at click time, a later SubPlayFix on the same
        /// name changes what the click runs.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        static int Lua_SubSetClick(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);

            // 检查参数
            UIEventListener.VoidDelegate onClickCallbackFn = null;
            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Function)
            {
                // PushValue copies the function to the top of the stack because L_Ref pops the top
                // value when it creates the reference.
                LuaObject._Lua.PushValue(3);
                int pfn = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
                self.AddChildFunciton(subName, pfn);
                onClickCallbackFn =
                    (GameObject obj) =>
                    {
                        self.CallLuaCallback(subName, false);
                    };
            }

            // UIEventListener.Get adds a listener to the child's object if it has none. The
            // assignment replaces any earlier onClick delegate rather than adding to it, and a
            // non-function argument 3 leaves onClick null.
            UIEventListener.Get(component.gameObject).onClick = onClickCallbackFn;

            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubDoClick(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<Component>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubDoClick exception,subName = {0}", subName));
                return 0;
            }
            UnityEngine.Debug.Log("CALTENOMultipleWidget:SubDoClick is not surport !");
            return 0;
        }

        /// <summary>
        /// The child must have a UIWidget, but when it also has a UIPanel, the panel's depth is set
        /// and the widget's own depth is left alone. Argument 3 is read with L_CheckInteger.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetDepth(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetDepth exception,subName = {0}", subName));
                return 0;
            }

            // 检查参数
            int depth = LuaObject._Lua.L_CheckInteger(3);

            var panel = self.TryGetBasicComponent<UIPanel>(subName);
            if (null != panel)
            {
                panel.depth = depth;
                return 0;
            }

            component.depth = depth;
            return 0;
        }

        /// <summary>
        /// Returns one number: the UIPanel depth when the child has a panel, otherwise the depth of
        /// its UISprite. A child without a UISprite returns nothing, even if it has a panel.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubGetDepth(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubGetDepth exception,subName = {0}", subName));
                return 0;
            }
            var panel = self.TryGetBasicComponent<UIPanel>(subName);
            var depth = component.depth;
            if (null != panel)
            {
                depth = panel.depth;
            }

            LuaObject._Lua.PushNumber(depth);

            return 1;
        }

        /// <summary>
        /// Calls MakePixelPerfect on any UIWidget on the child; SubSnap does the same but requires
        /// a UISprite.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetSnap(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetSnap exception,subName = {0}", subName));
                return 0;
            }
            component.MakePixelPerfect();
            return 0;
        }

        /// <summary>
        /// Uses the same 0 to 255 scaling and default alpha as SubSetEffectColor, applied to the
        /// color of any UIWidget. For example, (0, 0, 255, 51) becomes (0, 0, 1, 0.2).
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetColor(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetColor exception,subName = {0}", subName));
                return 0;
            }

            // 检查参数
            float r = (float)LuaObject._Lua.L_CheckNumber(3);
            float g = (float)LuaObject._Lua.L_CheckNumber(4);
            float b = (float)LuaObject._Lua.L_CheckNumber(5);
            float a = 255.0f;
            if (LuaObject._Lua.Type(6) == UniLua.LuaType.Number)
            {
                a = (float)LuaObject._Lua.L_CheckNumber(6);
            }

            component.color = new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);

            return 0;
        }

        /// <summary>
        /// Argument 3 names the object to destroy. When argument 2 is not empty it must still
        /// resolve to a child; otherwise the call logs and stops before anything is destroyed. The
        /// target is detached from its parent and then destroyed with DestroyImmediate, so it is
        /// gone before the call returns rather than at the end of the frame. Its cache entry
        /// becomes a destroyed reference that the next lookup treats as missing.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubRemoveChild(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            Transform buddyTrans = null;
            if (string.IsNullOrEmpty(subName))
            {
                buddyTrans = self.CachedTrans;
            }
            else
            {
                // 获得组件
                var component = self.TryGetBasicComponent<Component>(subName);
                if (null == component)
                {
                    UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubRemoveChild exception,subName = {0}", subName));
                    return 0;
                }
                buddyTrans = component.transform;
            }

            string parentName = LuaObject._Lua.L_CheckString(3);
            if (string.IsNullOrEmpty(parentName))
            {
                return 0;
            }

            var parentComponent = self.TryGetBasicComponent<Component>(parentName);
            if (null == parentComponent)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubRemoveChild exception,subName = {0}", parentName));
                return 0;
            }

            parentComponent.transform.parent = null;

            UnityEngine.Object.DestroyImmediate(parentComponent.gameObject);
            return 0;
        }

        /// <summary>
        /// Copies the object named by argument 3 and parents the copy under the child named by
        /// argument 2, or under this widget when argument 2 is empty. The copy is renamed with the
        /// shared counter: cloning Cell twice gives Cell_0 and Cell_1, and a later clone of Icon
        /// gives Icon_2. The new name is returned so Lua can address the clone in later Sub calls.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubCloneAsChild(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            Transform buddyTrans = null;
            if (string.IsNullOrEmpty(subName))
            {
                buddyTrans = self.CachedTrans;
            }
            else
            {
                // 获得组件
                var component = self.TryGetBasicComponent<Component>(subName);
                if (null == component)
                {
                    UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubCloneAsChild exception,subName = {0}", subName));
                    return 0;
                }
                buddyTrans = component.transform;
            }

            string cloneName = LuaObject._Lua.L_CheckString(3);
            if (string.IsNullOrEmpty(cloneName))
            {
                return 0;
            }

            var cloneComponent = self.TryGetBasicComponent<Component>(cloneName);
            if (null == cloneComponent)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubCloneAsChild exception,subName = {0}", cloneName));
                return 0;
            }

            // Instantiate copies the object with all its children and components; the copy starts
            // at the scene root until it is parented below.
            var go = UnityEngine.Object.Instantiate(cloneComponent.gameObject) as UnityEngine.GameObject;
            go.name = string.Format("{0}_{1}", cloneComponent.gameObject.name, self.NewChildIndex);
            var goTrans = go.GetComponent<Component>();
            // Assigning transform.parent keeps the world position and recomputes the local values.
            // Scale and local position are therefore reset afterwards, placing the copy at the
            // parent's origin at unit scale.
            goTrans.transform.parent = buddyTrans;
            goTrans.transform.localScale = Vector3.one;
            goTrans.transform.localPosition = Vector3.zero;

            // When the new parent carries a UIWidget, the copy is passed to
            // NGUITools.MarkParentAsChanged together with that widget's parent and static panel.
            UIWidget widget = buddyTrans.GetComponent<UIWidget>();
            if (null != widget)
            {
                NGUITools.MarkParentAsChanged(go, widget.parent, widget.staticPanel, false);
            }
            LuaObject._Lua.PushString(go.name);
            return 1;
        }

        /// <summary>
        /// Queues a resource load rather than creating anything now. Argument 2 is the child, which
        /// must have a UIWidget. Argument 3 is the task name and argument 4 the resource path.
        /// Argument 5 is an optional function, pinned in the registry and carried in the task as
        /// pfn, and argument 6 is an optional boolean passed to AddLoading. The task has repeat set
        /// to 1 and names AddChildCallback as its callback, so the Lua function is handled there
        /// and not in this method.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubAddChildAsync(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
                return 0;

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubAddChildAsync exception,subName = {0}", subName));
                return 0;
            }

            int nameArg = 3;
            int pathArg = 4;
            int callbackArg = 5;
            int continueArg = 6;

            string sName = LuaObject._Lua.L_CheckString(nameArg);
            int pfCallback = 0;
            if (LuaObject._Lua.Type(callbackArg) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(callbackArg);
                // Taking the reference now keeps the function alive in the registry while the load
                // is pending.
                pfCallback = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
            }

            bool bContinue = false;
            if (LuaObject._Lua.Type(continueArg) == UniLua.LuaType.Boolean)
            {
                bContinue = LuaObject._Lua.ToBoolean(continueArg);
            }
 

            // 加载任务
            var task = new CALTENOLoadTask() {repeat = 1, name = sName, 
                pfn = pfCallback, 
                callback = self.AddChildCallback };
           
            // 当参数为string时，直接自己加载
            var resPath = string.Empty;
            // Only a string path is accepted; it is wrapped in a GUI resource handle, and the task
            // gets no template. Any other argument type logs an error, and nothing is queued.
            if (LuaObject._Lua.Type(pathArg) == UniLua.LuaType.String)
            {
                resPath = LuaObject._Lua.L_CheckString(pathArg);
                task.resHandle = ResHandle.CreateResHandle(resPath, EResType.ResGUI);
                task.template = null;
            }
            else
            {
                UnityEngine.Debug.LogError("Clone Child by Template is not surported!");
                return 0;
            }

            self.AddLoading(task, bContinue);
           
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubAddChildRepeated(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubAddChildRepeated exception,subName = {0}", subName));
                return 0;
            }
            UnityEngine.Debug.LogError("CALTENOMultipleWidget:SubAddChildRepeated is not supported!");
            return 0;
        }
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubGetOtherName(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubGetOtherName exception,subName = {0}", subName));
                return 0;
            }
         
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetOtherName(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetOtherName exception,subName = {0}", subName));
                return 0;
            }
            UnityEngine.Debug.LogError("CALTENOMultipleWidget:SubGetOtherName is not supported!");
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubGetByOtherName(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubGetByOtherName exception,subName = {0}", subName));
                return 0;
            }
            UnityEngine.Debug.LogError("CALTENOMultipleWidget:SubGetOtherName is not supported!");
            return 0;
        }

        /// <summary>
        /// Anchors the child's UIWidget to the transform of the UIWidget named by argument 3.
        /// Argument 4 defaults to true when nil or omitted. When it is true, updateAnchors is set
        /// to OnEnable; when false, the child's current update mode is kept.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetAnchor(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIWidget>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetAnchor exception,subName = {0}", subName));
                return 0;
            }

            string anchorName = LuaObject._Lua.L_CheckString(3);
            var target = self.TryGetBasicComponent<UIWidget>(anchorName);

            var bUpdateAnchor = true;
            if (!LuaObject._Lua.IsNil(4))
            {
                bUpdateAnchor = LuaObject._Lua.ToBoolean(4);
            }
            if (bUpdateAnchor)
            {
                component.updateAnchors = UIWidget.AnchorUpdate.OnEnable;
            }
            component.SetAnchor(target.cachedTransform);
            return 0;
        }

        /// <summary>
        /// Clamps argument 3 into the range 0 to 1 before assigning fillAmount, so 1.5 becomes 1
        /// and -0.2 becomes 0.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetSpritePercent(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetSpritePercent exception,subName = {0}", subName));
                return 0;
            }

            float percent = (float)LuaObject._Lua.L_CheckNumber(3);
            if (percent < 0) percent = 0;
            if (percent > 1) percent = 1;
            component.fillAmount = percent;

            return 0;
        }

        /// <summary>
        /// Returns two numbers: the width and height recorded for the sprite in its atlas data,
        /// which can differ from the size the widget is drawn at.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubGetSpriteSize(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubGetSpriteSize exception,subName = {0}", subName));
                return 0;
            }

            var spriteData = component.GetAtlasSprite();
            LuaObject._Lua.PushNumber(spriteData.width);
            LuaObject._Lua.PushNumber(spriteData.height);

            return 2;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSnap(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSnap exception,subName = {0}", subName));
                return 0;
            }
            component.MakePixelPerfect();

            return 0;
        }

        /// <summary>
        /// Maps argument 3 onto a flip mode: 1 flips both ways, 2 horizontally, 3 vertically and 4
        /// clears flipping. Any other number, such as 0 or 2.5, leaves the current flip unchanged.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetFlip(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 检查参数
            string subName = LuaObject._Lua.L_CheckString(2);

            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UISprite>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:SubSetFlip exception,subName = {0}", subName));
                return 0;
            }

            // 检查参数
            float flip = (float)LuaObject._Lua.L_CheckNumber(3);
            if (null != component)
            {
                if (flip == 1)
                {
                    component.flip = UIBasicSprite.Flip.Both;
                }
                else if (flip == 2)
                {
                    component.flip = UIBasicSprite.Flip.Horizontally;
                }
                else if (flip == 3)
                {
                    component.flip = UIBasicSprite.Flip.Vertically;
                }
                else if (flip == 4)
                {
                    component.flip = UIBasicSprite.Flip.Nothing;
                }
            }
            return 0;
        }

        /// <summary>
        /// Plays the child's MixedTween with the offset from arguments 3 to 5 and the ToBoolean of
        /// argument 6. It also passes the transform of the Lua object in argument 7, unless that
        /// argument is nil. A function in argument 8 is stored under the child name, and on
        /// completion CallLuaCallback runs and releases it because once stays true. Whatever is
        /// stored under the name at that moment runs, including a SubSetClick handler when argument
        /// 8 was not a function.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubPlayFix(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<MixedTween>(subName);
            if (null == component)
            {
                UnityEngine.Debug.Log("CALTENOMultiple:SubPlayFix exception,subName = " + subName);
                return 0;
            }

            Vector3 vecOffset;
            vecOffset.x = (float)LuaObject._Lua.L_CheckNumber(3);
            vecOffset.y = (float)LuaObject._Lua.L_CheckNumber(4);
            vecOffset.z = (float)LuaObject._Lua.L_CheckNumber(5);
            bool isClick = LuaObject._Lua.ToBoolean(6);
            Transform conditionTrans = null;
            if (LuaObject._Lua.Type(7) != UniLua.LuaType.Nil)
            {
                conditionTrans = (LuaObject.GetLuaObject(LuaObject._Lua, 7) as LuaObject).transform;
            }

            // 保存回调
            if (LuaObject._Lua.Type(8) == UniLua.LuaType.Function)
            {
                LuaObject._Lua.PushValue(8);
                int pfCallback = LuaObject._Lua.L_Ref(LUA_REGISTRYINDEX);
                self.AddChildFunciton(subName, pfCallback);
 
            }

            // 播放
            component.PlayFix(vecOffset, isClick, conditionTrans,
                () =>
                {
                    self.CallLuaCallback(subName);
                });

            return 0;
        }

        /// <summary>
        /// 调用Lua回调
        /// </summary>
        /// <param name="pfn"></param>
        /// <returns></returns>
        private bool CallLuaCallback(int pfn)
        {
            if (pfn <= 0)
            {
                return false;
            }
            var lua = LibCore.GetLuaContex().Lua;
            // RawGetI pushes the function stored at the reference number in the registry onto the
            // stack, ready for PCall.
            lua.RawGetI(LUA_REGISTRYINDEX, pfn);
            if (lua.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK)
            {
                UnityEngine.Debug.LogWarning(lua.ToString(-1));
                lua.Pop(1);
            }
            lua.L_Unref(LUA_REGISTRYINDEX, pfn);
            pfn = -1;
            return false;
        }

        /// <summary>
        /// 调用Lua回调
        /// </summary>
        /// <param name="subName"></param>
        /// <returns></returns>
        private void CallLuaCallback(string subName, bool once = true)
        {
            int pfn = -1;
            if (!TryGetChildFunction(subName, ref pfn))
            {
                return;
            }
            // AddChildFunciton never stores negative numbers, so 0, which TryGetValue also yields
            // for a miss, is the only non-reference value left to skip.
            if (pfn != 0)
            {
                var lua = LibCore.GetLuaContex().Lua;
                lua.RawGetI(LUA_REGISTRYINDEX, pfn);
                if (lua.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK)
                {
                    UnityEngine.Debug.LogWarning(lua.ToString(-1));
                    lua.Pop(1);
                }
                if (once)
                {
                    RemoveChildFunction(subName);
                }
            }
        }

        /// <summary>
        /// Passes the offset from arguments 3 to 5 to the child's MixedTween through SetOffsetFix;
        /// nothing is played here.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetOffsetFix(IntPtr l)
        {
            CALTENOAdvancedWidget self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<MixedTween>(subName);

            Vector3 vecOffset;
            vecOffset.x = (float)LuaObject._Lua.L_CheckNumber(3);
            vecOffset.y = (float)LuaObject._Lua.L_CheckNumber(4);
            vecOffset.z = (float)LuaObject._Lua.L_CheckNumber(5);

            component.SetOffsetFix(vecOffset);

            return 0;
        }

        /// <summary>
        /// Calls TweenToEnd on the MixedTween found, or already cached, under the child name.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubTweenToEnd(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<MixedTween>(subName);

            component.TweenToEnd();

            return 0;
        }

        /// <summary>
        /// Reads its arguments in sequence through the pre-incremented counter: 3 is the Lua object
        /// to follow, whose CachedTrans becomes the target, then 4, 5 and 6 give the offset and 7
        /// gives lockScale. A missing target logs a warning and returns before the other arguments
        /// are checked. The UIFollow null test comes after the reads, so bad offset arguments raise
        /// a Lua error even when the child has no UIFollow.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubFollowStart(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIFollow>(subName);
            int nombreArg = 2;
            var followTarget = LuaObject.GetLuaObject(LuaObject._Lua, ++nombreArg);
            Transform targetTrans = null;
            if (null != followTarget)
            {
                targetTrans = followTarget.CachedTrans;
            }
            else
            {
                UnityEngine.Debug.LogWarning("CALTENOFollow::Lua_FollowStart target is null");
                return 0;
            }
            float x = (float)LuaObject._Lua.L_CheckNumber(++nombreArg);
            float y = (float)LuaObject._Lua.L_CheckNumber(++nombreArg);
            float z = (float)LuaObject._Lua.L_CheckNumber(++nombreArg);
            bool lockScale = LuaObject._Lua.ToBoolean(++nombreArg);
            if (null == component)
            {
                return 0;
            }
            component.FollowStart(targetTrans, new Vector3(x, y, z), lockScale);
            return 0;
        }

        /// <summary>
        /// Stops the following started by SubFollowStart on the child's UIFollow.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubFollowStop(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIFollow>(subName);

            component.FollowStop();
            return 0;
        }

        /// <summary>
        /// Passes the ToBoolean of argument 3, so nil or an omitted argument turns auto-hide off.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetAutoHide(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UIFollow>(subName);
            component.SetAutoHide(LuaObject._Lua.ToBoolean(3));
            return 0;
        }

        /// <summary>
        /// Goes through TryGetAdvanceComponent, so the first call for a path creates and registers
        /// an AdvancedProgressBar that later calls reuse. Reset runs before SetPercent on every
        /// call.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetPercent(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetAdvanceComponent<AdvancedProgressBar>(subName);
            if (null != component)
            {
                float percent = (float)LuaObject._Lua.L_CheckNumber(3);
                component.Reset();
                component.SetPercent(percent);
            }

            return 0;
        }

        /// <summary>
        /// Assigns the value to a UIProgressBar when one is given; a null bar is ignored.
        /// </summary>
        void SetPercent(UIProgressBar pb, float percent)
        {
            if (null != pb)
            {
                pb.value = percent;
            }
        }

        /// <summary>
        /// Shares the AdvancedProgressBar that SubSetPercent creates for the same path. The
        /// duration in argument 4 is used only when it is a number and otherwise defaults to 1.0,
        /// so a call with 0.5 and no duration tweens to 0.5 over 1.0.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetTweenPercent(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetAdvanceComponent<AdvancedProgressBar>(subName);
            float percent = (float)LuaObject._Lua.L_CheckNumber(3);
            float duration = 1.0f;
            if (LuaObject._Lua.Type(4) == UniLua.LuaType.Number)
            {
                duration = (float)LuaObject._Lua.L_CheckNumber(4);
            }

            component.SetTweenPercent(percent, duration);
            return 0;
        }

        /// <summary>
        /// Plays the first UITweener found on the child forward; a child without a tweener is
        /// ignored.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubPlayScale(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }

            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);
            if (string.IsNullOrEmpty(subName)) return 0;

            // 获得组件
            var component = self.TryGetBasicComponent<UITweener>(subName);

            if (null != component)
            {
                component.PlayForward();
            }

            return 0;
        }

        /// <summary>
        /// Unlike TryGetAdvanceComponent, this accepts an empty name. An empty name binds a new
        /// AdvancedTween to this widget's own transform, and a non-empty one binds it to the child
        /// found with Transform.Find. The helper is kept in the advanced list, so SubPlayFlyText on
        /// the same name reuses it, and ResetToBeginning is then called on it.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubResetToBeginning(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
                return 0;
            // 获得控件名称
            string subName = LuaObject._Lua.L_CheckString(2);

            if (null == subName)
                return 0;

            var component = self.GetAdvanceComponent<AdvancedTween>(subName);

            if (null == component)
            {
                component = new AdvancedTween();
                if (subName != string.Empty)
                {
                    var child = self.CachedTrans.Find(subName);
                    component.Awake(child, subName);
                }
                else
                {
                    component.Awake(self.CachedTrans, subName);
                }
                self.AddAdvancedComponent(component);
            }

            component.ResetToBeginning();
            return 0;
        }

        /// <summary>
        /// Gets or creates the AdvancedTween for the name in the same way as SubResetToBeginning.
        /// Argument 3, unless nil, supplies the transform of a Lua object, and arguments 4 to 6
        /// give the target point. A function in argument 7 is bound into m_pfnFinish, and anything
        /// else sets the field to -1, which CallLuaCallback skips.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubPlayFlyText(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            string subName = LuaObject._Lua.L_CheckString(2);
            Transform targetTrans = null;
            if (null == subName)
            {
                return 0;
            }

            var component = self.GetAdvanceComponent<AdvancedTween>(subName);

            if (null == component)
            {
                component = new AdvancedTween();
                if (subName != string.Empty)
                {
                    var child = self.CachedTrans.Find(subName);
                    component.Awake(child, subName);
                }
                else
                {
                    component.Awake(self.CachedTrans, subName);
                }
                self.AddAdvancedComponent(component);
            }

            if (LuaObject._Lua.Type(3) != UniLua.LuaType.Nil)
            {
                targetTrans = (LuaObject.GetLuaObject(LuaObject._Lua, 3)).transform;
            }

            Vector3 vTarget;
            vTarget.x = (float)LuaObject._Lua.L_CheckNumber(4);
            vTarget.y = (float)LuaObject._Lua.L_CheckNumber(5);
            vTarget.z = (float)LuaObject._Lua.L_CheckNumber(6);

            // 函数回调
            if (LuaObject._Lua.Type(7) == UniLua.LuaType.Function)
            {
                LuaObject.Bind(ref component.m_pfnFinish, 7);
            }
            else
            {
                component.m_pfnFinish = -1;
            }

            // 播放
            component.PlayFlyText(targetTrans, vTarget, () =>
            {
                // The integer CallLuaCallback runs and releases the reference, and the field is
                // then set to -1 so the released number is not called again on a later finish.
                self.CallLuaCallback(component.m_pfnFinish);
                component.m_pfnFinish = -1;
            });
            return 0;
        }

        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetTexture(IntPtr l)
        {
            UnityEngine.Debug.LogError("i am sorry for that!it hasn't been implement.");
            return 0;
        }

        /// <summary>
        /// Uses the AdvanceTexture helper for the path, created on first use; an empty path gets no
        /// helper and only logs. A nil or empty argument 3 calls ResetMainTexture, and any other
        /// string goes to SetTextureByName.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubSetTextureByName(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            string subName = LuaObject._Lua.L_CheckString(2);

            if (null == subName)
                return 0;

            var component = self.TryGetAdvanceComponent<AdvanceTexture>(subName);

            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SetTextureByName exception,subName = {0}", subName));
                return 0;
            }

            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Nil)
            {
                component.ResetMainTexture();
                return 0;
            }

            string name = LuaObject._Lua.L_CheckString(3);
            if (string.IsNullOrEmpty(name))
            {
                component.ResetMainTexture();
                return 0;
            }
            component.SetTextureByName(name);
            return 0;
        }

        /// <summary>
        /// Registered under SubSetText in ManualRegister and needs a UILabel on the child. A nil
        /// argument 3 sets the text to null; otherwise the given string or number becomes the text.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetText(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            string subName = LuaObject._Lua.L_CheckString(2);

            if (null == subName)
                return 0;

            var component = self.TryGetBasicComponent<UILabel>(subName);

            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SetText exception,subName = {0}", subName));
                return 0;
            }

            if (LuaObject._Lua.Type(3) == UniLua.LuaType.Nil)
            {
                component.text = null;
                return 0;
            }

            string name = LuaObject._Lua.L_CheckString(3);
            component.text = name;
            return 0;
        }

        /// <summary>
        /// Creates the AdvancedGrid helper for the path on first use and calls Refresh on it; an
        /// empty path gets no helper and only logs.
        /// </summary>
        [UniLua.MonoPInvokeCallbackAttribute(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SubFreshGrid(IntPtr l)
        {
            var self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAdvancedWidget;
            if (null == self)
            {
                return 0;
            }
            string subName = LuaObject._Lua.L_CheckString(2);

            if (null == subName)
                return 0;

            var component = self.TryGetAdvanceComponent<AdvancedGrid>(subName);

            if (null == component)
            {
                UnityEngine.Debug.Log(String.Format("CALTENOMultipleWidget:Lua_SubFreshGrid exception,subName = {0}", subName));
                return 0;
            }

            component.Refresh();
            return 0;
        }

        #endregion
    }
}
