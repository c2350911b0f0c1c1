/*
 * Drives a group of NGUI particle widgets as one UI element. Show and Hide start or stop every
 * UIParticle and UITextureParticle under this object, and SetMaxParticle pushes one cap to all of
 * them. SetDepth flattens all child widgets to a single depth. The particle arrays come from the
 * inspector or, when those are empty, from a search of the children. ManualRegister exposes these
 * four operations to Lua, and each Lua call passes the component as argument 1.
 */
using UnityEngine;

namespace Engine.CALTENO
{

    /// <summary>
    /// Unity callbacks of this component also run in edit mode, not only in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class CALTENOParticle : CALTENOWidget
    {

        [SerializeField]
        private UIParticle[] _particle;

        [SerializeField]
        private UITextureParticle[] _particleTex;

        private UIWidget[] _widgets;

        /// <summary>
        /// The array is refilled from the children, inactive ones included, whenever the stored
        /// array is null or empty. With no UIParticle below, the search repeats on every access and
        /// returns an empty array, so the callers' loops run zero times.
        /// </summary>
        public UIParticle[] Particle
        {
            get
            {
                if (_particle == null || _particle.Length == 0)
                {
                    _particle = transform.GetComponentsInChildren<UIParticle>(true);
                }
                return _particle;
            }
            set { _particle = value; }
        }

        /// <summary>
        /// Resolved the same way as Particle, but for UITextureParticle components.
        /// </summary>
        public UITextureParticle[] ParticleTex
        {
            get
            {
                if (_particleTex == null || _particleTex.Length == 0)
                {
                    _particleTex = transform.GetComponentsInChildren<UITextureParticle>(true);
                }
                return _particleTex;
            }
            set { _particleTex = value; }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Show()
        {
            // The base class is shown first, and then every particle of both kinds is played.
            base.Show();

            if (Particle != null)
            {
                for (int i = 0; i < Particle.Length; ++i)
                {
                    var p = Particle[i];
                    p.Play();
                }
            }

            if (ParticleTex != null)
            {
                for (int i = 0; i < ParticleTex.Length; ++i)
                {
                    var p = ParticleTex[i];
                    p.Play();
                }
            }
        }

        public override void Hide()
        {
            // Mirrors Show: the base hides first, then every particle of both kinds is stopped.
            base.Hide();

            if (Particle != null)
            {
                for (int i = 0; i < Particle.Length; ++i)
                {
                    var p = Particle[i];
                    p.Stop();
                }
            }

            if (ParticleTex != null)
            {
                for (int i = 0; i < ParticleTex.Length; ++i)
                {
                    var p = ParticleTex[i];
                    p.Stop();
                }
            }
        } 

        //获取当前的层级
        public UIWidget[] Widgets
        {
            // The result is cached after the first read and only replaced through the setter.
            // Unlike the particle arrays, an empty result is kept. The search skips inactive
            // children but includes a UIWidget on this object itself.
            get
            {
                if (_widgets == null)
                {
                    _widgets = CachedTrans.GetComponentsInChildren<UIWidget>();
                }
                return _widgets;
            }
            set { _widgets = value; }
        }

        //设置当前的层级,应获取当前层级大小调用
        public override void SetDepth(int depth)
        {
            // Every widget gets the same value rather than an offset. For example, SetDepth(5)
            // puts all child widgets at depth 5, so depth no longer separates them inside the
            // group.
            base.SetDepth(depth);
            if (Widgets == null) return;
            for (int i = 0; i < Widgets.Length; ++i)
            {
                var widget = Widgets[i];
                widget.depth = depth;
            }
        }


        /// <summary>
        /// 设置粒子特效上限
        /// </summary>
        /// <param name="num"></param>
        public void SetMaxParticle(int num)
        {
            // The same cap goes into MaxParticleSize on both particle kinds. No range check is
            // done here.
            if (Particle != null)
            {
                for (int i = 0; i < Particle.Length; ++i)
                {
                    var p = Particle[i];
                    p.MaxParticleSize = num;
                }
            }

            if (ParticleTex != null)
            {
                for (int i = 0; i < ParticleTex.Length; ++i)
                {
                    var p = ParticleTex[i];
                    p.MaxParticleSize = num;
                }
            }
        }

        

        protected override void ManualRegister()
        {
            base.ManualRegister();

            // These are the Lua-side method names. SetMaxParticle is routed to
            // Lua_SetMaxParticleNum.
            AddFunction("SetDepth", Lua_SetDepth);
            AddFunction("Show", Lua_Show);
            AddFunction("Hide", Lua_Hide);
            AddFunction("SetMaxParticle", Lua_SetMaxParticleNum);
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetDepth(System.IntPtr l)
        {
            // The Lua call shape is (component, integer depth). If argument 1 is not a
            // CALTENOParticle, the call does nothing. Returning 0 pushes no results back to Lua.
            CALTENOParticle com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOParticle;
            if (com == null) return 0;

            int value = LuaObject._Lua.L_CheckInteger(2);

            com.SetDepth(value);

            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_Hide(System.IntPtr l)
        {
            // Lua call shape is (component). Anything other than a CALTENOParticle in argument 1
            // is ignored.
            CALTENOParticle com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOParticle;
            if (com == null) return 0;

            com.Hide();
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_Show(System.IntPtr l)
        {
            CALTENOParticle com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOParticle;
            if (com == null) return 0;

            com.Show();
            return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        private static int Lua_SetMaxParticleNum(System.IntPtr l)
        {
            // Lua call shape is (component, integer cap), forwarded to SetMaxParticle.
            CALTENOParticle com = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOParticle;
            if (com == null) return 0;

            int value = LuaObject._Lua.L_CheckInteger(2);

            com.SetMaxParticle(value);
            return 0;
        }
    }
}
