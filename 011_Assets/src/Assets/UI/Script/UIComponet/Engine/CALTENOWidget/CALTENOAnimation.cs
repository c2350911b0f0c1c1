/*
 * Exposes sprite-frame animation to Lua. ManualRegister binds three script names to static
 * callbacks, and each callback takes the widget from Lua argument 1 and forwards to an instance
 * method. PlayAnime and ShutAnime share the cached UISpriteAnimation: ShutAnime destroys it and
 * PlayAnime adds it again when needed.
 */
namespace Engine.CALTENO
{
	using System;
	using UnityEngine;
	using UniLua;

	public class CALTENOAnimation : CALTENOWidget
	{
        protected UISprite mSprite;
        private UISpriteAnimation uiAnim;

        protected override void OnAwake()
		{
			base.OnAwake();
			base.gameObject.AddComponent<UISpriteAnimation>();
            // Cached so that PlayAnime and ShutAnime both act on the same component instance.
            uiAnim = base.gameObject.GetComponent<UISpriteAnimation>();

        }
     

        protected override void ManualRegister()
		{
			base.ManualRegister();
			base.AddFunction("PlayAnime", Lua_PlayAnime);
			base.AddFunction("ShutAnime", Lua_ShutAnime);
            base.AddFunction("SetPixelSnap", Lua_SetPixelSnap);
        }


		[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
		static int Lua_PlayAnime(System.IntPtr l) 
		{
			// Argument 1 must be a CALTENOAnimation; anything else makes the call a silent no-op,
			// and returning 0 pushes no Lua results.
			CALTENOAnimation obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAnimation;
			if (obj == null)
			{
				return 0;
			}
			string namePrefix = LuaObject._Lua.L_CheckString(2);
			// The Lua number is truncated toward zero, so 12.9 becomes 12 frames per second.
			int Second = (int)LuaObject._Lua.L_CheckNumber(3);
		    obj.PlayAnime(namePrefix, Second);
		    return 0;
		}

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetPixelSnap(System.IntPtr l)
        {
            CALTENOAnimation obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAnimation;
            if (obj == null)
            {
                return 0;
            }
            bool isplay = LuaObject._Lua.ToBoolean(2);
            obj.SetPixelSnap(isplay);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
		static int Lua_ShutAnime(System.IntPtr l) {
		    CALTENOAnimation obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOAnimation;
		    if (obj == null)
		    {
		        return 0;
		    }
            obj.ShutAnime();
            return 0;
        }

        public void PlayAnime(string NamePrefix, int Second)
		{
            // The field is null after ShutAnime, so a new component is added instead of touching a
            // destroyed one.
            if (uiAnim == null)
            {
                uiAnim = base.gameObject.AddComponent<UISpriteAnimation>();
            }
            uiAnim.namePrefix = NamePrefix;
            uiAnim.framesPerSecond = Second;
        }
        public void SetPixelSnap (bool isplay) {

            
        }

        public void ShutAnime() {
            if (uiAnim != null)
            {
                UnityEngine.Object.Destroy(uiAnim);
                // Clearing the field lets the next PlayAnime create a fresh component.
                uiAnim = null;
            }
        }

    }
}
