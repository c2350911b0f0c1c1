/*
 * Wraps an NGUI UISprite so Lua scripts can drive it. OnAwake picks the sprite, taking
 * StaticWidget when it is set and otherwise the UISprite on the same transform, and empties its
 * fill to 0. ManualRegister then exposes the static Lua_ callbacks by name. Each callback reads
 * the widget from Lua stack slot 1, returns 0 results if that is not a CALTENOSprite, and
 * otherwise acts on the stored _sp.
 */
using System;
using Engine.CALTENO;
using Engine;
using UnityEngine;
using Engine.CALTENO;

namespace Engine.CALTENO
{
	public class CALTENOSprite: CALTENOWidget
	{
		/// <summary>
		/// Sprite that every setter and Lua callback works on.
		/// </summary>
		UISprite _sp;

		/// <summary>
		/// Integer that Lua stores and reads back through SetState and GetState.
		/// </summary>
		int _state = 0;

		protected override void OnAwake()
		{
			base.OnAwake();
		
			if (StaticWidget != null)
			{
				_sp = StaticWidget as UISprite;
				
				_sp.fillAmount = 0;
			}
			else
			{
				_sp = transform.GetComponent<UISprite>();
				
				_sp.fillAmount = 0;
				
				if(UnityEngine.Debug.isDebugBuild)
				{
					UnityEngine.Debug.LogWarning("Static widget missing " + name);
				}		
			}
		}
		
		public override void Start()
		{
			base.Start();         
		}


		public override void Show()
		{
			base.Show ();
		}

		#region lua interface
		
		protected override void ManualUnRegister ()
		{
			base.ManualUnRegister ();
		}

		protected override void ManualRegister ()
		{
			base.ManualRegister ();
			
			AddFunction("SetSpritePercent", Lua_SetSpritePercent);
			AddFunction("GetSpriteSize",Lua_GetSpriteSize);

			AddFunction("Snap",Lua_Snap);
			
			AddFunction("SetFlip", Lua_SetFlip);
			
			AddFunction ("GetState", Lua_GetState);
			AddFunction ("SetState", Lua_SetState);
		}
		
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetFlip(IntPtr l)
		{		
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if(self == null)
				return 0;
			
			// Flip code from Lua: 1 flips both axes, 2 horizontal, 3 vertical, 4 none. Any other
			// number leaves the current flip unchanged.
			float no = (float)LuaObject._Lua.L_CheckNumber(2);

			if(self._sp != null)
			{
				if(no == 1)
				{
					self._sp.flip = UIBasicSprite.Flip.Both;
				}
				else if(no == 2)
				{
					self._sp.flip = UIBasicSprite.Flip.Horizontally;
				}
				else if(no == 3)
				{
					self._sp.flip = UIBasicSprite.Flip.Vertically;
				}
				else if(no == 4)
				{
					self._sp.flip = UIBasicSprite.Flip.Nothing;
				}
			}
			
			return 0;
		}
		

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetState(IntPtr l)
		{
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if (self == null)
				return 0;

			// Cast truncates toward zero, so a Lua value of 2.7 is stored as 2.
			self._state = (int)LuaObject._Lua.L_CheckNumber(2);

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetState(IntPtr l)
		{
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if (self == null)
				return 0;

			// Pushes one value, which matches the returned count of 1.
			LuaObject._Lua.PushNumber(self._state);

			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetSpritePercent(IntPtr l)
		{
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if (self == null)
				return 0;
			
			float percent = (float)LuaObject._Lua.L_CheckNumber(2);

			// Clamps the percent to the range 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
			if (percent < 0)
				percent = 0;
			else if (percent > 1)
				percent = 1;

			self.FillAmount(percent);
		
			return 0;
		}
		
		protected override void FillAmount (float t)
		{
			if(_sp != null)
			{
				_sp.fillAmount = t;
			}
		}

		public override void SetText(string text)
		{
			base.SetText(text);

			if(_sp != null)
			{
				// The text is used as the sprite name. The sprite is then resized to that sprite's
				// native pixel size.
				_sp.spriteName = text;

				_sp.MakePixelPerfect();
			}
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetSpriteSize(IntPtr l)
		{
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if(self == null)
				return 0;

			UISprite sp = self._sp;

			// Width and height come from the atlas entry of the current sprite, not from the
			// widget's on-screen size.
			UISpriteData sd = sp.GetAtlasSprite();

			LuaObject._Lua.PushNumber(sd.width);
			LuaObject._Lua.PushNumber(sd.height);
			
			// Two values are returned, width then height, matching the two pushes.
			return 2;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_Snap(IntPtr l)
		{
			CALTENOSprite self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOSprite;
			if(self == null)
				return 0;

			UISprite sp = self._sp;

			sp.MakePixelPerfect();

			return 0;
		}
		
		#endregion
	}
}
