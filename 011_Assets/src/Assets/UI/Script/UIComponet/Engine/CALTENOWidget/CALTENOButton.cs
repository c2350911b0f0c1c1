/*
 * Wraps an NGUI button for Lua and adds a timed disable with a countdown on the label. SetEnable
 * records the button's enabled state and label text before it applies the new state. When Lua
 * supplies a delay, OnUpdate shows the remaining whole seconds on the label; once the delay runs
 * out, it restores the recorded state, text and colour. Lua_SetEnable first undoes any countdown
 * still running, so the recorded values are the real ones and not countdown text.
 */
namespace Engine.CALTENO
{
	using System;
	using UnityEngine;
	using UniLua;

	public class CALTENOButton : CALTENOWidget
	{
		private UILabel _label = null;
		/// <summary>
		/// Original label colour, cached in OnAwake and used to undo the gray applied while the
		/// button is disabled.
		/// </summary>
		private UnityEngine.Color lblC;

		private UIButton _mybutton = null;

		private bool _orgState = true;
		private string _orgString = string.Empty;

		private float _delay = 0.0f;
		/// <summary>
		/// Starts at the largest float; SetEnable overwrites it with Time.time before any countdown
		/// reads it.
		/// </summary>
		private float _start = 3.4028235e+38f;

		protected override void OnAwake()
		{
			base.OnAwake();
		    // Only a direct child named "label" is used; without it, GetText and SetText log a
		    // warning and do nothing.
		    Transform t = base.transform.FindChild("label");
			if (t != null)
			{
			    _label = t.GetComponent<UILabel>();
			    if (_label != null) {
			        lblC = _label.color;

			    }
            }
			_mybutton = base.transform.GetComponent<UIButton>();

        }

        public void DoClick()
		{
			// Sends OnClick through UICamera, so the object's handlers run as they would for a
			// real click.
			UICamera.Notify(base.gameObject, "OnClick", null);
		}

		protected override void ManualRegister()
		{
			base.ManualRegister();
			base.AddFunction("SetEnable", Lua_SetEnable);
			base.AddFunction("OpenBrowser", Lua_OpenBrowser);
			base.AddFunction("SetStateName", Lua_SetStateName);
        }

        public override string GetText()
		{
			if (_label == null)
			{
				Debug.LogWarning("the button object not have label.");
				return string.Empty;
			}
			return _label.text;
		}
		
		[MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
		static int Lua_OpenBrowser(System.IntPtr l)
		{
		    CALTENOButton obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOButton;
            if (null == obj)
		    {
		        return 0;
		    }
            string web = LuaObject._Lua.L_CheckString(2);
            obj.OpenWeb(web);
           
            return 1;
		}

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
		static int Lua_SetEnable(System.IntPtr l)
		{
		    CALTENOButton obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOButton;
            if (null == obj)
		    {
		        return 0;
		    }
			if (obj._mybutton == null)
			{
				Debug.LogWarning("The CALTENOButton have not found SetEnable foundation...");
				return 0;
			}
			// A countdown is still running, so the recorded state and text are put back first;
			// otherwise SetEnable below would record the countdown text as the original.
			if (obj._delay > 0.0f)
			{
				obj._mybutton.isEnabled = obj._orgState;
				if (obj._label != null)
				{
					obj._label.text = obj._orgString;
				}
			}
			obj._delay = 0.0f;
			bool state = LuaObject._Lua.ToBoolean(2);
			// Argument 3 is optional; when it is absent or not a number, the delay stays 0 and no
			// countdown or later restore happens.
			if (LuaObject._Lua.Type(3) == LuaType.LUA_TNUMBER)
			{
				obj._delay = (float)LuaObject._Lua.ToNumber(3);
			}
			obj.SetEnable(state, obj._delay);
			return 0;
		}

        [MonoPInvokeCallback(typeof(LuaAPI.lua_CFunction))]
        static int Lua_SetStateName(System.IntPtr l)
        {
            CALTENOButton obj = LuaObject.GetLuaObject(LuaObject._Lua, 1) as CALTENOButton;
            if (null == obj)
            {
                return 0;
            }
            string state = LuaObject._Lua.L_CheckString(2);
            string hover = LuaObject._Lua.L_CheckString(3);
            string pressed = LuaObject._Lua.L_CheckString(4);
            // The state sprite is shown at once and also becomes the normal sprite, so the button
            // returns to it after hover or press.
            obj.SetSprite(state);
            obj._mybutton.normalSprite = state;
            obj._mybutton.hoverSprite = hover;
            obj._mybutton.pressedSprite = pressed;
            return 0;
        }
        

        private void OpenWeb(string Web)
		{
			Application.OpenURL(Web);
		}

		public void SetEnable(bool state, float delay)
		{
			// Records the values that OnUpdate puts back when the delay ends.
			_start = Time.time; 
			_orgState = _mybutton.isEnabled;
			if (_label != null)
			{
				_orgString = _label.text;
			}
			_start = Time.time;
		    // A disabled button gets a gray label; enabling puts back the colour cached in
		    // OnAwake.
		    if (_label != null) {
		        if (state) {
		            _label.color = lblC;
		        }
		        else {
		            _label.color = Color.gray;
                }
		    }
		    _mybutton.isEnabled = state;
		}

		public override void SetText(string text)
		{
			if (_label == null)
			{
				Debug.LogWarning("the button object not have label.");
				return;
			}
			_label.text = text;
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (_mybutton != null && _delay > 0.0)
			{
				// Remaining seconds; for example, a delay of 3 with 1.2 s elapsed gives 1.8, shown
				// as "1 s".
				float temp = _delay - (Time.time - _start);
				if (temp > 0.0)
				{
				    if (_label != null) {
				        _label.text = string.Format("{0} s", (int)temp);
				    }
				}
				else
				{
					// Zeroing the delay makes the restore run only once.
					_delay = 0.0f;
					_mybutton.isEnabled = _orgState;
				    if (_label != null) {
				        _label.text = _orgString;
				        _label.color = lblC;
				    }
				}
			}
		}
	}
}
