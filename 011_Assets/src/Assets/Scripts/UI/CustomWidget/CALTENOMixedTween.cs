/*
 * Drives a group of tweens from Lua and calls one Lua completion function when they finish.
 * OnAwake gathers the BasicTween components on this object and the UITweener components in its
 * children. The Lua entry points either start every BasicTween or act on the last one only.
 * m_pfnEnd holds the bound Lua callback, and mCount is the number of completions still expected.
 * Each entry point resets mCount before starting tweens, and CallLuaCallback runs the Lua function
 * only when that count reaches zero.
 */
using System;
using Engine.CALTENO;
using Engine;
using UnityEngine;

namespace Engine.CALTENO
{
	public class CALTENOMixedTween: CALTENOWidget
	{
		#region Variable

		/// <summary>
		/// BasicTween components on this same GameObject, in component order. The last entry is the
		/// one the single-tween calls use.
		/// </summary>
		private BasicTween[] myTween = null;
		/// <summary>
		/// Reference to the bound Lua end callback. Values of 0 or below mean nothing is bound, and
		/// CallLuaCallback does nothing then.
		/// </summary>
		private int m_pfnEnd = -1;

		/// <summary>
		/// UITweeners found in this object and its children. Only PlayTween uses them.
		/// </summary>
		private UITweener[] myUITween = null;

		/// <summary>
		/// Number of tween completions still expected before the Lua callback fires.
		/// </summary>
		private int mCount;

		#endregion

		#region Behaviour

		protected override void OnAwake()
		{
			base.OnAwake ();

			myTween = GetComponents<BasicTween>();
			
			if(myTween == null)
			{
				UnityEngine.Debug.LogWarning("can't find MyTween");
			}

			myUITween = this.GetComponentsInChildren<UITweener>();
		}

		#endregion

		protected override void ManualRegister()
		{
			base.ManualRegister();

			AddFunction("Play", Lua_Play);
			AddFunction("PlayTween", Lua_PlayTween);
			AddFunction("PlayFix", Lua_PlayFix);
			AddFunction("PlayScale", Lua_PlayScale);
			AddFunction("TweenToStop", Lua_TweenToStop);
			AddFunction("GetDelayAndDuration", Lua_GetDelayAndDuration);
			AddFunction("SetOffsetFix", Lua_SetOffsetFix);
			AddFunction("AddOffsetFix", Lua_AddOffsetFix);
			AddFunction("EnterFastTween", Lua_EnterFastTween);
			AddFunction("ResetToBeginning", Lua_ResetToBeginning);
			AddFunction("PlayWithDestination", Lua_PlayWithDestination);
			AddFunction("PlayWithDestination2", Lua_PlayWithDestination2);
		}

		protected override void ManualUnRegister()
		{
			// Releases the stored callback reference before the base class unregisters the widget.
			LuaObject.UnBind(ref m_pfnEnd);

			base.ManualUnRegister();
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_PlayWithDestination2(IntPtr l)
		{		
			System.Action action;
			Vector3 destination;
			Vector3 normalDir;
			
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			if (self == null)
				return 0;
			
			if (self.myTween == null)
				return 0;
			
			action = null;
			
			destination = Vector3.zero;
			// Lua args 2-4 are the destination and args 5-7 the normal direction. An optional
			// function in arg 8 becomes the end callback.
			destination.x = (float)LuaObject._Lua.L_CheckNumber(2);
			destination.y = (float)LuaObject._Lua.L_CheckNumber(3);
			destination.z = (float)LuaObject._Lua.L_CheckNumber(4);
			
			normalDir = Vector3.zero;
			normalDir.x = (float)LuaObject._Lua.L_CheckNumber(5);
			normalDir.y = (float)LuaObject._Lua.L_CheckNumber(6);
			normalDir.z = (float)LuaObject._Lua.L_CheckNumber(7);
			
			if (LuaObject._Lua.Type(8) == UniLua.LuaType.Function)
			{
				LuaObject.Bind(ref self.m_pfnEnd, 8);
				action = () => { self.CallLuaCallback(); };
			}
			
			// Only the last tween plays, so one completion is enough to fire the callback.
			self.mCount = 1;
			self.myTween[self.myTween.Length - 1].PlayWithDestination2(destination, normalDir, action);
			
			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_PlayWithDestination(IntPtr l)
		{		
			System.Action action;
			Transform myTargetTransform = null;
			Transform targetTransform = null;
			
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if (self == null)
				return 0;
			
			if (self.myTween == null)
				return 0;
			
			action = null;
			
			// Args 2 and 3 are Lua widgets whose transforms are used, and nil leaves that
			// transform null. Arg 3, the target, is required.
			if (LuaObject._Lua.Type(2) != UniLua.LuaType.Nil)
				myTargetTransform = LuaObject.GetLuaObject(LuaObject._Lua, 2).transform;
			if (LuaObject._Lua.Type(3) != UniLua.LuaType.Nil)
				targetTransform = LuaObject.GetLuaObject(LuaObject._Lua, 3).transform;
			
			if (LuaObject._Lua.Type(4) == UniLua.LuaType.Function)
			{
				LuaObject.Bind(ref self.m_pfnEnd, 4);
				action = () => { self.CallLuaCallback(); };
			}
			
			if (targetTransform == null)
			{
				UnityEngine.Debug.LogWarning("Lua_PlayWithDestination:target == null");
				return 0;
			}
			
			self.mCount = 1;
			self.myTween[self.myTween.Length - 1].PlayWithDestination(myTargetTransform, targetTransform, action);
			
			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_ResetToBeginning(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if (self == null)
				return 0;
			
			if (self.myTween == null)
				return 0;

			// Calls Reset on every BasicTween, not just the last one.
			for (int i = 0; i < self.myTween.Length; ++i)
			{
				BasicTween v = self.myTween[i];
				v.Reset();
			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_EnterFastTween(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;

			if (self == null)
				return 0;

			if (self.myTween == null)
				return 0;

			float v = 0;
			Vector3 direction = Vector3.zero;
			
			// Speed argument 2 is optional and defaults to 0. Direction comes from args 3-5.
			if(LuaObject._Lua.Type(2) != UniLua.LuaType.Nil)
				v = (float)LuaObject._Lua.L_CheckNumber(2);

			direction.x = (float)LuaObject._Lua.L_CheckNumber(3);
			direction.y = (float)LuaObject._Lua.L_CheckNumber(4);
			direction.z = (float)LuaObject._Lua.L_CheckNumber(5);

			// mCount is set to the tween count, but only the last tween receives the parameters.
			self.mCount = self.myTween.Length;
			self.myTween[self.mCount - 1].SetFastTweenParam(direction, v);

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AddOffsetFix(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			if(self.myTween == null)
				return 0;

			Vector3 offset = new Vector3();
			offset.x = (float)LuaObject._Lua.L_CheckNumber(2);
			offset.y = (float)LuaObject._Lua.L_CheckNumber(3);
			offset.z = (float)LuaObject._Lua.L_CheckNumber(4);

			self.mCount = self.myTween.Length;
			// Adds to the offset of the last tween. SetOffsetFix below replaces it instead.
			self.myTween[self.mCount - 1].AddOffsetFix(offset);
			
			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetOffsetFix(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;

			if (self == null)
				return 0;

			if (self.myTween == null)
				return 0;

			Vector3 fixOffset = new Vector3();
			fixOffset.x = (float)LuaObject._Lua.L_CheckNumber(2);
			fixOffset.y = (float)LuaObject._Lua.L_CheckNumber(3);
			fixOffset.z = (float)LuaObject._Lua.L_CheckNumber(4);

			self.mCount = self.myTween.Length;
			self.myTween[self.mCount - 1].SetOffsetFix(fixOffset);

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetDelayAndDuration(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			if(self.myTween == null)
				return 0;
			
			// get the last element info
			
			self.mCount = self.myTween.Length;
			// Returns two values, the position start delay and then the position duration.
			BasicTween t = self.myTween[self.mCount - 1];

			LuaObject._Lua.PushNumber(t.PosStartDelay);
			LuaObject._Lua.PushNumber(t.PosDuration);

			return 2;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_TweenToStop(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;

			if (self == null)
				return 0;

			if (self.myTween == null)
				return 0;

			// tween to end
			self.mCount = self.myTween.Length;
			// Sends the last tween to its end state, then drops the bound callback reference.
			self.myTween[self.mCount - 1].TweenToEnd();
			LuaObject.UnBind(ref self.m_pfnEnd);

			return 0;
		}
		
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_PlayTween(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			if(self.myUITween == null)
				return 0;

			for (int i = 0; i < self.myUITween.Length; ++i)
			{
				UITweener v = self.myUITween[i];
				// The Unity bool test skips entries whose component has been destroyed. This path
				// does not touch mCount or the Lua callback.
				if (v)
				{
                    // Each tweener is rewound first, so a replay starts from the beginning rather
                    // than from its current point.
                    v.ResetToBeginning();
					v.PlayForward();
				}
			}
			
			return 0;
		}
		
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_Play(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			if(self.myTween == null)
				return 0;
			
			Vector3 offset;
			bool isLoop;
			Transform targetTransform;
			
			offset = new Vector3();
			offset.x = (float)LuaObject._Lua.L_CheckNumber(2);
			offset.y = (float)LuaObject._Lua.L_CheckNumber(3);
			offset.z = (float)LuaObject._Lua.L_CheckNumber(4);
			
			// Arg 5 is the loop flag. Arg 6 is an optional widget whose transform is the target.
			isLoop = LuaObject._Lua.ToBoolean (5);
			
			targetTransform = null;
			if(LuaObject._Lua.Type(6) != UniLua.LuaType.Nil)
			{
				targetTransform = LuaObject.GetLuaObject(LuaObject._Lua, 6).transform;
			}
			
			// callfunc
			if(LuaObject._Lua.Type(7) != UniLua.LuaType.Function)
			{
				UnityEngine.Debug.LogWarning("Call LuaEntity:Lua_CastSkill Failed." + LuaObject._Lua.Type(3));
				return 0;
			}
			
			LuaObject.Bind(ref self.m_pfnEnd, 7);
			
			if(self.myTween != null)
			{
				// Every tween gets the same callback action, and mCount is set to the tween count.
				// With 3 tweens, the count goes 3→2→1→0 and the Lua function runs once, after the
				// third completion.
				self.mCount = self.myTween.Length;
				
				for(int i = 0; i < self.mCount; i++)
				{
					BasicTween v = self.myTween[i];
					
					Vector3 myOffset = offset;
					bool myIsLoop = isLoop;
					Transform myTargetTransform = targetTransform;
					
					System.Action action = () => { self.CallLuaCallback(); };
					
					v.Play(myOffset, myIsLoop, myTargetTransform, action);
				}
			}
			
			return 0;
		}
		
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_PlayFix(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			if(self.myTween == null)
				return 0;
			
			Vector3 offset;
			bool isLoop;
			Transform targetTransform;
			
			offset = new Vector3();
			offset.x = (float)LuaObject._Lua.L_CheckNumber(2);
			offset.y = (float)LuaObject._Lua.L_CheckNumber(3);
			offset.z = (float)LuaObject._Lua.L_CheckNumber(4);
			
			isLoop = LuaObject._Lua.ToBoolean (5);
			
			targetTransform = null;
			if(LuaObject._Lua.Type(6) != UniLua.LuaType.Nil)
			{
				targetTransform = LuaObject.GetLuaObject(LuaObject._Lua, 6).transform;
			}
			
			// callfunc
			if(LuaObject._Lua.Type(7) == UniLua.LuaType.Function)
			{
				LuaObject.Bind(ref self.m_pfnEnd, 7);
			}
			
			if(self.myTween != null)
			{
				self.mCount = self.myTween.Length;
				
				for(int i = 0; i < self.mCount; i++)
				{
					BasicTween v = self.myTween[i];
					
					Vector3 myOffset = offset;
					bool myIsLoop = isLoop;
					Transform myTargetTransform = targetTransform;
					
					System.Action action = () => { self.CallLuaCallback(); };
					
					v.PlayFix(myOffset, myIsLoop, myTargetTransform, action);
				}
			}
			
			return 0;
		}
		
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_PlayScale(IntPtr l)
		{		
			CALTENOMixedTween self = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOMixedTween;
			
			if(self == null)
				return 0;
			
			
			// callfunc
			System.Action action = null;
			// Optional arguments: a callback in arg 2, then the time in arg 3 and the end scale in
			// arg 4. Time and end scale default to 0 when they are not numbers.
			if(LuaObject._Lua.Type(2) == UniLua.LuaType.Function)
			{
				LuaObject.Bind(ref self.m_pfnEnd, 2);
				action = () => { self.CallLuaCallback(); };
			}
			
			// time
			float time = 0f;
			if (LuaObject._Lua.Type (3) == UniLua.LuaType.Number)
				time = (float)LuaObject._Lua.L_CheckNumber (3);
			
			float endScale = 0f;
			if (LuaObject._Lua.Type (4) == UniLua.LuaType.Number)
			{
				endScale = (float)LuaObject._Lua.L_CheckNumber (4);
			}
			
			if(self.myTween != null)
			{
				self.mCount = self.myTween.Length;
				
				for(int i = 0; i < self.mCount; i++)
				{
					self.myTween[i].PlayScale(action, endScale, time);
				}
			}
			
			return 0;
		}

		#region public method

		void CallLuaCallback()
		{
			// The counter is decremented only when a callback is bound.
			if (m_pfnEnd <= 0)
				return;
			
			// Completions arriving before the last one only count down.
			mCount = mCount - 1;
			if (mCount > 0)
				return;
			
			if (m_pfnEnd > 0)
			{
				UniLua.ILuaState lua = LibCore.GetLuaContex().Lua;
				
				// Fetches the bound function by its reference and calls it with no arguments and
				// no results. On an error, it logs the message left on the stack and pops it.
				lua.RawGetI(-10000, m_pfnEnd);
				if (lua.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK)
				{
					UnityEngine.Debug.LogWarning(lua.ToString(-1));
					lua.Pop(1);
				}
			}
		}

		#endregion

	}
}
