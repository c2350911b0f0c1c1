/*
 * Wraps an NGUI widget on a Unity object and exposes it to Lua scripts through the LuaObject base.
 * ManualRegister binds Lua method names to static callbacks; each callback takes the instance from
 * Lua stack slot 1 and forwards to an instance method. Lazily cached references to its own
 * UIWidget and UIPanel, the enclosing UIRect and UIPanel, and the CALTENORoot are kept in step by
 * SetParent and MarkParentAsChanged. Async child creation queues CALTENOLoadTask objects on
 * CALTENOSpawner, and AddChildCallback later hands each result to a Lua function held by
 * reference. The click, press and drag handlers call Lua functions by reference, while a static
 * whitelist can block clicks and a per-widget atlas is loaded and released through
 * AssetSpawnManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Resource;
using Engine.Utility;

namespace Engine.CALTENO {
	public class CALTENOWidget : LuaObject {

		/// <summary>
		/// Process-wide switch read only by CloneAsChild: when true and the source object is
		/// inactive, the clone is switched on and straight off again before being parented.
		/// </summary>
		static bool ms_Temp10_24 = true;
		public static bool Temp10_24 {
			get { return ms_Temp10_24; }
			set { ms_Temp10_24 = value; }
		}

		//缓存图集
		protected string _atlas = null;

		/// <summary>
		/// Written by OnHover and read back by the Lua IsHover call.
		/// </summary>
		bool _bIsHover = false;
		[SerializeField]
		protected string m_OtherName = string.Empty;
		[SerializeField]
		protected string m_UIID = string.Empty;

		public static bool _passParentFromTop = true;
		/// <summary>
		/// Cache behind HRoot; it stays null until HRoot is read or assigned, which Lua_GetRoot
		/// relies on to tell an unresolved root apart.
		/// </summary>
		CALTENORoot _hroot = null;

		public float clickDuration = 0.3f;                    //动画时间
		public Vector3 clickPressed = new Vector3(1.1f, 1.1f, 1.1f);   //点击后的缩放
		public bool clickIsScale = true;                           //是否可以点击缩放(scale)

		/// <summary>
		/// Only values above zero delay anything. With 0.5, one OnClick runs Click about 0.5 s
		/// later from OnUpdate. A second OnClick inside that window runs the pending Click at once
		/// and restarts the 0.5 s wait, so two quick clicks give two Click calls.
		/// </summary>
		public float ClickDelay = -1f; //点击延时,是否双击, -1 不启用,0 情况必须得到点击不重复   0以上表示,表示n秒后且点击才能进行下一次点击

		/// <summary>
		/// Pending delayed-click state shared by OnClick, which arms it, and OnUpdate, which counts
		/// it down and fires it.
		/// </summary>
		float m_ClickTimer = 0f;
		bool m_JustClick = false;

		/// <summary>
		/// Optional serialized widget; when left empty, StaticWidget fills it from this object's
		/// own UIWidget on first read.
		/// </summary>
		[SerializeField]
		UIWidget _sprite = null;

		/// <summary>
		/// Enclosing UIRect and UIPanel, found lazily by NGUITools.FindInParents or assigned by
		/// MarkParentAsChanged; resolving or replacing either sets _drawcallChanged.
		/// </summary>
		[SerializeField]
		UIRect _rect = null;

		[SerializeField]
		UIPanel _panel = null;

		/// <summary>
		/// Unlike _panel, this only ever holds a UIPanel sitting on this same GameObject.
		/// </summary>
		UIPanel _selfPanel = null;
		UIRect _selfRect = null;

		/// <summary>
		/// Set whenever StaticRect or StaticPanel is first resolved or given a different value.
		/// Nothing in this class clears it, and MarkParentAsChanged reads it to decide whether NGUI
		/// must be told about the new parent.
		/// </summary>
		bool _drawcallChanged = false;

		/// <summary>
		/// If the object has no UIWidget this returns null, and the lookup is repeated on every
		/// read until one exists.
		/// </summary>
		public UIWidget StaticWidget {
			get {
				if (_sprite == null) {
					_sprite = GetComponent<UIWidget>();
				}
				return _sprite;
			}
			set { _sprite = value; }
		}

		/// <summary>
		/// The first read both searches the hierarchy and flags a draw-call change. The setter
		/// flags a change only when the new rect differs from the cached one.
		/// </summary>
		public UIRect StaticRect {
			get {
				if (_rect == null) {
					_rect = NGUITools.FindInParents<UIRect>(gameObject);
					_drawcallChanged = true;
				}

				return _rect;
			}
			set {
				if (_rect != value) {
					_rect = value;
					_drawcallChanged = true;
				}
			}
		}
		public UIPanel StaticPanel {
			get {

				if (_panel == null) {
					_panel = NGUITools.FindInParents<UIPanel>(gameObject);
					_drawcallChanged = true;
				}

				return _panel;
			}
			set {
				if (_panel != value) {
					_panel = value;
					_drawcallChanged = true;
				}
			}
		}

		/// <summary>
		/// MarkParentAsChanged and SetDepth use this to treat widgets that carry their own panel
		/// differently from plain widgets.
		/// </summary>
		public UIPanel StaticSelfPanel {
			get {
				if (_selfPanel == null) {
					_selfPanel = gameObject.GetComponent<UIPanel>();
				}

				return _selfPanel;
			}
			set { _selfPanel = value; }
		}

		/// <summary>
		/// Searched through the parents only while the cache is null; ConstructUI assigns it
		/// directly from its caller.
		/// </summary>
		public CALTENORoot HRoot {
			get {
				if (_hroot == null) {
					_hroot = NGUITools.FindInParents<CALTENORoot>(gameObject);
				}

				return _hroot;
			}
			set { _hroot = value; }
		}

		public bool DrawCallChanged {
			get {
				return _drawcallChanged;
			}
		}

		public string ResPath {
			get { return string.Empty; }
			set { }
		}

		public bool IsHover {
			get {
				return _bIsHover;
			}
			set {
				_bIsHover = value;
			}
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		//沿用老版sprite	
		public int Depth{
			get {
				return StaticWidget.depth;
			}
			set {
				StaticWidget.depth = value;
			}
		}

		/// <summary>
		/// The setter stores any value as given, including null or empty, and only logs a warning
		/// when the widget is not a UISprite; SetSprite is the method variant.
		/// </summary>
		public string Sprite {
			get {
				UISprite sprite = StaticWidget as UISprite;
				if (sprite != null) {
					return sprite.spriteName;
				}
				return string.Empty;
			}
			set {
				UISprite sprite = StaticWidget as UISprite;
				if (sprite != null) {
					sprite.spriteName = value;
				} else {
					Debug.LogWarning("not a sprite");
				}
			}
		}

		/// <summary>
		/// Taken from CALTENOSpawner.Instance in OnAwake, or on the first AddLoading if it is still
		/// null then.
		/// </summary>
		private CALTENOSpawner m_Spawner;
		/// <summary>
		/// When true, RemoveChild(CALTENOWidget) hands the object to CALTENOSpawner.DestroyUIWidget
		/// instead of destroying it at once.
		/// </summary>
		private bool m_SpawnerDestroy = false;
		public bool SpawnerDestroy {
			get { return m_SpawnerDestroy; }
			set { m_SpawnerDestroy = value; }
		}

		/// <summary>
		/// State of the per-widget atlas from LoadAtlas. The handle is non-empty while a load is
		/// pending or done, and m_UserAtlas is set only after a successful load; DestroyUserAtlas
		/// uses this pair to choose between unspawning and cancelling.
		/// </summary>
		protected ResHandle m_UserAtlasHandle = ResHandle.Empty;
		private UIAtlas m_UserAtlas = null;

		/// <summary>
		/// Registered with AtlasTextureManager in OnEnable and removed again in OnDisable.
		/// </summary>
		public UIAtlas[] m_StaticAtlases;

		/// <summary>
		/// Reads activeSelf, so it stays true for an object that is hidden only because a parent is
		/// inactive.
		/// </summary>
		public bool Visible {
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public string OtherName {
			get { return m_OtherName; }
			set { m_OtherName = value; }
		}

		public string UIID {
			get { return m_UIID; }
			set { m_UIID = value; }
		}

		/// <summary>
		/// Static lock shared by every widget. While _IsLockUI is set and the set exists, Click
		/// runs only for widgets whose OtherName is in the set.
		/// </summary>
		private static HashSet<string> _whiteList = null;
		private static bool _IsLockUI = false;
		/// <summary>
		/// Null or empty names are rejected with an error; the set is created on demand and a
		/// duplicate name is simply not added twice.
		/// </summary>
		public static void AddWhiteList(string item) {

			if (string.IsNullOrEmpty(item)) {
				Debug.LogError("AddWhiteList exception,item is null or empty.");
				return;
			}
			if (_whiteList == null) {
				_whiteList = new HashSet<string>();
			}

			_whiteList.Add(item);
		}

		/// <summary>
		/// Returns false both when no set exists and when the name was not in it.
		/// </summary>
		public static bool RemoveWhiteList(string item) {
			if (_whiteList == null) {
				return false;
			}
			return _whiteList.Remove(item);
		}

		/// <summary>
		/// Locking with an empty set blocks every widget's Click until names are added, since
		/// Contains then fails for all of them.
		/// </summary>
		public static void EnableWhiteList() {

			if (_whiteList == null) {
				_whiteList = new HashSet<string>();
			}

			_IsLockUI = true;
		}

		/// <summary>
		/// Drops the whole set, so names must be added again after the next EnableWhiteList. It
		/// returns true in every case.
		/// </summary>
		public static bool DisableWhiteList() {
			_whiteList = null;
			_IsLockUI = false;

			return true;
		}


		/// <summary>
		/// Instantiates a copy of the given widget's object, makes sure the copy has a
		/// CALTENOWidget, then parents it under this widget with SetParent, which also runs
		/// ConstructUI on it. A null source gives null.
		/// </summary>
		public CALTENOWidget CloneAsChild(CALTENOWidget widgetFromLua) {
			if (widgetFromLua == null) {
				return null;
			}
			bool wasActive = widgetFromLua.gameObject.activeSelf;
			GameObject go = (GameObject)GameObject.Instantiate(widgetFromLua.gameObject);
			CALTENOWidget result = go.GetComponent<CALTENOWidget>();
			if (result == null) {
				result = go.AddComponent<CALTENOWidget>();
			}
			// The clone keeps the source's inactive state, but switching it on and off lets Unity
			// run its activation and disable callbacks on it once before it is parented.
			if (Temp10_24 && !wasActive) {
				go.SetActive(true);
				go.SetActive(false);
			}
			result.SetParent(this);

			return result;
		}

		/// <summary>
		/// Only "label" and "sprite" are recognised; any other type returns null. The new child is
		/// built by NGUI, then OnAwake and ConstructUI are called directly so that it carries the
		/// UI tag and a Lua reference under this widget's index.
		/// </summary>
		public CALTENOWidget AddChild(string type, string name) {
			if (type == "label") {
				UILabel lb = NGUITools.AddChild<UILabel>(gameObject);
				lb.gameObject.name = name;
				CALTENOLabel calteno = lb.gameObject.AddComponent<CALTENOLabel>();
				calteno.OnAwake();
				calteno.ConstructUI(_luaIndex, HRoot);
				return calteno;
			} else if (type == "sprite") {
				UISprite sp = NGUITools.AddChild<UISprite>(gameObject);
				sp.gameObject.name = name;
				CALTENOWidget calteno = sp.gameObject.AddComponent<CALTENOSprite>();
				calteno.OnAwake();
				calteno.ConstructUI(_luaIndex, HRoot);
				return calteno;
			}
			return null;
		}

		/// <summary>
		/// Adds a new BoxCollider on each call. Its size comes from the widget's width and height
		/// with depth 1, and NGUI is told to resize it with the widget; with no widget the box
		/// keeps Unity's default size.
		/// </summary>
		public void AttachBoxCollider() {

			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			if (StaticWidget != null) {
				StaticWidget.autoResizeBoxCollider = true;
				box.size = new Vector3(StaticWidget.width, StaticWidget.height, 1f);
			}

		}

		/// <summary>
		/// Tag set in OnAwake. Only children carrying it take part in the ConstructUI and
		/// DeConstructUI recursion or are returned by GetChildWidget.
		/// </summary>
		protected string uiTag = "UI";

		protected override void OnAwake() {
			base.OnAwake();
			tag = uiTag;
			if (m_Spawner == null) {
				m_Spawner = CALTENOSpawner.Instance;
			}
		}

		/// <summary>
		/// Releases Lua references for this subtree before the base teardown runs.
		/// </summary>
		protected override void OnDestroy() {
			DeConstructUI();
			base.OnDestroy();
		}

		/// <summary>
		/// When no spawner can be found, the task is not queued and only a warning is logged.
		/// </summary>
		protected void AddLoading(CALTENOLoadTask task, bool insertEnd) {
			task.parent = this;
			if (m_Spawner == null) {
				m_Spawner = CALTENOSpawner.Instance;
			}
			if (m_Spawner != null) {
				m_Spawner.AddLoadTask(task, insertEnd);
			} else {
				Debug.LogWarning("CALTENOWidget::AddLoading CALTENOSpawner.Instance is null", gameObject);
			}
		}

		/// <summary>
		/// Unity's per-frame entry; subclasses extend OnUpdate instead.
		/// </summary>
		public void Update() {
			OnUpdate();
		}

		//update操作
		protected virtual void OnUpdate() {
			// Following runs first, then the pending click counts down. With ClickDelay 0.5 and
			// frame steps of 0.2, the timer reads 0.3, 0.1 and -0.1, and Click fires on the next
			// frame, the first to find it at or below zero.
			UpdatePos();

			if (m_JustClick) {
				if (m_ClickTimer <= 0) {
					Click();
					m_JustClick = false;
				} else {
					m_ClickTimer -= Time.deltaTime;
				}
			}
		}

		/// <summary>
		/// Copies the world position of the followed transform each frame; a null target leaves the
		/// position alone.
		/// </summary>
		void UpdatePos() {
			if (m_FollowUIWidget != null) {
				CachedTrans.position = m_FollowUIWidget.position;
			}
		}

		/// <summary>
		/// Callback set on tasks built by AddChildAsync and AddChildRepeated. It calls the task's
		/// Lua function with the new widget or nil, the task name and the repeat count.
		/// </summary>
		protected void AddChildCallback(CALTENOLoadTask loadTask, CALTENOWidget caltenoWidget, int repeat) {

			if (loadTask.pfn > 0) {
				_Lua.RawGetI(-10000, loadTask.pfn);
				// Once repeat is zero or below, the reference is released and pfn is zeroed, so
				// later calls for the task skip Lua. The function was already fetched onto the
				// stack, so this last call still runs.
				if (repeat <= 0) {
					_Lua.L_Unref(-10000, loadTask.pfn);
					loadTask.pfn = 0;
				}

				// One slot for the widget or nil, then two more for name and repeat, giving three
				// arguments.
				int argsCount = 1;

				if (caltenoWidget != null) {
					caltenoWidget.ResPath = loadTask.resHandle.Name;
					// Links the new child's panel and rect to this widget before Lua receives it.
					MarkParentAsChanged(caltenoWidget, this);
					caltenoWidget.PushThis();
				} else {
					_Lua.PushNil();
				}
				_Lua.PushString(loadTask.name);
				_Lua.PushInteger(repeat);
				argsCount += 2;

				// On error the message is logged and popped to keep the stack balanced.
				if (_Lua.PCall(argsCount, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					Debug.LogError(string.Format("CALTENOWidget:AddChildCallback exception,error={0}.", _Lua.ToString(-1)));
					_Lua.Pop(1);
				}
			}

		}

		/// <summary>
		/// Sets the root, takes a Lua reference under the parent's index, then recurses into direct
		/// children that carry the UI tag and a CALTENOWidget, passing this widget's own index
		/// down. An untagged child stops the walk for its whole subtree.
		/// </summary>
		public void ConstructUI(int parentIndex, CALTENORoot root) {

			HRoot = root;
			RefLua(parentIndex);

			Transform trans = transform;
			for (int i = 0; i < trans.childCount; ++i) {
				Transform child = trans.GetChild(i);
				if (child != null && child.CompareTag(uiTag)) {
					CALTENOWidget widget = child.GetComponent<CALTENOWidget>();
					if (widget != null) {
						widget.ConstructUI(_luaIndex, root);
					}
				}
			}
		}

		/// <summary>
		/// Mirror of ConstructUI using the same tag rule. Clearing _panel makes the next
		/// StaticPanel read search the hierarchy again.
		/// </summary>
		public void DeConstructUI() {

			_panel = null;
			UnrefLua();

			Transform trans = transform;

			for (int i = 0; i < trans.childCount; ++i) {
				Transform child = trans.GetChild(i);
				if (child != null && child.CompareTag(uiTag)) {
					CALTENOWidget widget = child.GetComponent<CALTENOWidget>();
					if (widget != null) {
						widget.DeConstructUI();
					}
				}
			}

		}

		/// <summary>
		/// Every static Lua_ callback takes the widget from stack slot 1 and returns how many
		/// values it pushed; when slot 1 is not a CALTENOWidget, it pushes nothing and returns 0.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetSize(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			if (self.StaticWidget != null) {
				_Lua.PushInteger(self.StaticWidget.width);
				_Lua.PushInteger(self.StaticWidget.height);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// L_CheckInteger raises a Lua error for non-integer width or height. The size goes through
		/// SetDimensions rather than the separate width and height setters used by SetSize.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetSize(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			UIWidget widget = self.StaticWidget;
			if (widget != null) {
				int width = _Lua.L_CheckInteger(2);
				int height = _Lua.L_CheckInteger(3);
				widget.SetDimensions(width, height);
			}
			return 0;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_IsVisible(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			_Lua.PushBoolean(self.Visible);
			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_Show(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.Show();

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_Hide(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.Hide();

			return 0;
		}

		/// <summary>
		/// Returns _atlas, which is written only by OnAtlasLoadedCallback, so it stays null until
		/// an atlas load has completed.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetAtlas(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			_Lua.PushString(self.GetAtlas());
			return 1;
		}

		/// <summary>
		/// A nil second argument passes an empty name to SetAtlas; any other non-string raises a
		/// Lua error from L_CheckString.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetAtlas(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			if (_Lua.Type(2) == UniLua.LuaType.Nil) {
				self.SetAtlas(string.Empty);
				return 0;
			}

			string szAtlas = _Lua.L_CheckString(2);
			self.SetAtlas(szAtlas);

			return 0;
		}

		/// <summary>
		/// Same nil rule as SetAtlas, passing an empty string to SetText.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetText(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			if (_Lua.Type(2) == UniLua.LuaType.Nil) {
				self.SetText(string.Empty);
				return 0;
			}

			string szText = _Lua.L_CheckString(2);
			self.SetText(szText);

			return 0;
		}
        
        /// <summary>
        /// Since GetText is overridden to return Name, this yields the GameObject name for a plain
        /// widget.
        /// </summary>
        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
        public static int Lua_GetText(System.IntPtr l) {

            CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
            if (self == null) {
                return 0;
            }

            _Lua.PushString(self.GetText());
            return 1;
        }

        [UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetSprite(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			_Lua.PushString(self.GetSprite());
			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetSprite(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			if (_Lua.Type(2) == UniLua.LuaType.Nil) {
				self.SetSprite(string.Empty);
				return 0;
			}

			string szSprite = _Lua.L_CheckString(2);
			self.SetSprite(szSprite);

			return 0;
		}

		/// <summary>
		/// Alias that behaves exactly like SetSprite.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetTextureAsIcon(System.IntPtr l) {

			return Lua_SetSprite(l);
		}

		/// <summary>
		/// Calls Click directly, so ClickDelay is bypassed but the whitelist check still applies.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_DoClick(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.Click();

			return 0;
		}

		/// <summary>
		/// A string argument removes every direct child with that name, and a table argument
		/// removes that widget; any other type does nothing.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_RemoveChild(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			if (_Lua.Type(2) == UniLua.LuaType.String) {
				string szName = _Lua.L_CheckString(2);
				self.RemoveChild(szName);
			} else if (_Lua.Type(2) == UniLua.LuaType.Table) {
				CALTENOWidget child = GetWidgetFromLua(_Lua, 2);
				if (child != null) {
					self.RemoveChild(child);
				}
			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AttachBox(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.AttachBoxCollider();

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetDepth(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			int depth = _Lua.L_CheckInteger(2);
			self.SetDepth(depth);

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetDepth(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			_Lua.PushInteger(self.GetDepth());

			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetSnap(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.SetSnap();

			return 0;
		}

		/// <summary>
		/// Components are on a 0..255 scale and SetColor divides them by 255; alpha defaults to
		/// 255, fully opaque. For example (255, 128, 0) becomes (1, about 0.502, 0, 1).
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetColor(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			float r = (float)_Lua.L_CheckNumber(2);
			float g = (float)_Lua.L_CheckNumber(3);
			float b = (float)_Lua.L_CheckNumber(4);
			float a = 255;

			if (_Lua.Type(5) == UniLua.LuaType.Number) {
				a = (float)_Lua.L_CheckNumber(5);
			}

			self.SetColor(r, g, b, a);
			return 0;
		}

		/// <summary>
		/// Pushes the 0..1 values stored in the Color, not the 0..255 scale SetColor takes, so
		/// SetColor(255, 128, 0) reads back as 1, about 0.502, 0, 1.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetColor(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			Color color = self.GetColor();
			_Lua.PushNumber(color.r);
			_Lua.PushNumber(color.g);
			_Lua.PushNumber(color.b);
			_Lua.PushNumber(color.a);
			return 4;
		}

		/// <summary>
		/// Takes alpha directly on NGUI's 0..1 scale, unlike SetColor's 0..255 inputs.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetAlpha(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			if (self.StaticWidget != null) {
				float alpha = (float)_Lua.L_CheckNumber(2);
				self.StaticWidget.alpha = alpha;
			}

			return 0;
		}

		/// <summary>
		/// From Lua forceClearParent defaults to true, while the C# SetParent defaults to false; a
		/// third argument that is not a boolean keeps true.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetParent(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			CALTENOWidget parent = GetWidgetFromLua(_Lua, 2);
			bool forceClearParent = true;
			if (_Lua.Type(3) == UniLua.LuaType.Boolean) {
				forceClearParent = _Lua.ToBoolean(3);
			}
			if (parent != null) {
				self.SetParent(parent, forceClearParent);
			} else {
				Debug.LogError("Null " + self.name);
			}

			return 0;
		}

		/// <summary>
		/// Looks only at the immediate parent; nothing is returned when there is no parent or it
		/// lacks a CALTENOWidget.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetParent(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null || self.transform.parent == null) {
				return 0;
			}

			CALTENOWidget widget = self.transform.parent.GetComponent<CALTENOWidget>();
			if (widget == null) {
				Debug.LogWarning("CALTENOWidget Get Parent Failed Because not have CALTENOWidget Script Attach On It.");
				return 0;
			} else {
				widget.PushThis();
			}

			return 1;
		}

		/// <summary>
		/// Requires the widget to be a UISprite; the value goes straight into its fillAmount.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetFillValue(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			float value = (float)_Lua.L_CheckNumber(2);
			UISprite sp = self.StaticWidget as UISprite;
			sp.fillAmount = value;
			return 0;
		}

		/// <summary>
		/// The angle is in degrees about Z and replaces the whole local rotation.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetRotationAngle(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			float value = (float)_Lua.L_CheckNumber(2);
			self.SetRotationAngle(value);
			return 0;
		}

		/// <summary>
		/// ToBoolean follows Lua truthiness, so a missing or nil argument disables the collider.
		/// Only the Collider that GetComponent returns is changed.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetCollider(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			bool bEnabled = _Lua.ToBoolean(2);

			Collider collider = self.GetComponent<Collider>();
			if (collider != null) {
				collider.enabled = bEnabled;
			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_CloneAsChild(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			CALTENOWidget sprite = GetWidgetFromLua(_Lua, 2);
			if (sprite == null) {
				return 0;
			}


			CALTENOWidget result = self.CloneAsChild(sprite);
			result.PushThis();
			return 1;
		}

		/// <summary>
		/// Arguments: name, then a resource path string or a template widget, then an optional
		/// callback and an optional insertEnd flag. The callback is stored with L_Ref and its
		/// reference kept in pfn, and repeat is fixed at 1.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AddChildAsync(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			int clonePrefabIndex = 2;
			int resPathIndex = 3;
			int callBackIndex = 4;
			int insertEndIndex = 5;

			string szName = _Lua.L_CheckString(clonePrefabIndex);
			int pfn = 0;
			if (_Lua.Type(callBackIndex) == UniLua.LuaType.Function) {
				_Lua.PushValue(callBackIndex);
				pfn = _Lua.L_Ref(-10000);
			}
			bool insertEnd = false;
			if (_Lua.Type(insertEndIndex) == UniLua.LuaType.Boolean) {
				insertEnd = _Lua.ToBoolean(insertEndIndex);
			}
			CALTENOLoadTask async = new CALTENOLoadTask();
			async.repeat = 1;
			async.name = szName;
			async.pfn = pfn;
			async.callback = self.AddChildCallback;

			// A string selects a resource handle of type ERT_SYSTEM_CALTENO; otherwise the
			// argument is read as a widget whose GameObject becomes the template.
			if (_Lua.Type(resPathIndex) == UniLua.LuaType.String) {
				string szResPath = _Lua.L_CheckString(resPathIndex);
				async.resHandle = ResHandle.CreateResHandle(szResPath, EResType.ERT_SYSTEM_CALTENO, 0);
				async.template = null;
			} else {
				CALTENOWidget spriteTemplate = GetWidgetFromLua(_Lua, resPathIndex);
				async.resHandle = ResHandle.Empty;
				async.template = spriteTemplate.gameObject;
			}

			self.AddLoading(async, insertEnd);

			return 0;
		}

		/// <summary>
		/// Same as AddChildAsync with a repeat count inserted after the path. The indices run 2 to
		/// 6: name, path, repeat, callback, insertEnd.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AddChildRepeated(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			//from 2 
			int idx = 1; //废弃当前对象self

			int clonePrefabIndex = ++idx;
			int resPathIndex = ++idx;
			int repeatIndex = ++idx;
			int callBackIndex = ++idx;
			int insertEndIndex = ++idx;


			string szName = _Lua.L_CheckString(clonePrefabIndex);
			int pfn = 0;
			if (_Lua.Type(callBackIndex) == UniLua.LuaType.Function) {
				_Lua.PushValue(callBackIndex);
				pfn = _Lua.L_Ref(-10000);
			}
			bool insertEnd = false;
			if (_Lua.Type(insertEndIndex) == UniLua.LuaType.Boolean) {
				insertEnd = _Lua.ToBoolean(insertEndIndex);
			}
			// ToInteger gives 0 for a missing or non-numeric argument, which AddChildCallback
			// treats as a final call.
			int repeat = _Lua.ToInteger(repeatIndex);
			CALTENOLoadTask async = new CALTENOLoadTask();
			async.name = szName;
			async.repeat = repeat;
			async.pfn = pfn;
			async.callback = self.AddChildCallback;

			if (_Lua.Type(resPathIndex) == UniLua.LuaType.String) {
				string szResPath = _Lua.L_CheckString(resPathIndex);
				async.resHandle = ResHandle.CreateResHandle(szResPath, EResType.ERT_SYSTEM_CALTENO, 0);
				async.template = null;
			} else {
				CALTENOWidget spriteTemplate = GetWidgetFromLua(_Lua, resPathIndex);
				async.resHandle = ResHandle.Empty;
				async.template = spriteTemplate.gameObject;
			}

			self.AddLoading(async, insertEnd);

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AddSprite(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			// The name comes from ToString(2), and AddChild does the creation and Lua reference.
			CALTENOWidget sp = self.AddChild("sprite", _Lua.ToString(2));
			if (sp != null) {
				sp.PushThis();
				return 1;
			}
			_Lua.PushNil();
			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_AddLabel(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			CALTENOWidget calteno = self.AddChild("label", _Lua.ToString(2));
			if (calteno != null) {
				calteno.PushThis();
				return 1;
			}

			_Lua.PushNil();
			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetOtherName(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			_Lua.PushString(self.OtherName);
			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetFatherName(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			string fatherName = self.GetFatherName();
			_Lua.PushString(fatherName);
			return 1;

		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetUIID(System.IntPtr l) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}
			// Serialized identifier with no Lua setter in this class.
			string uiid = self.m_UIID;
			_Lua.PushString(uiid);
			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetOtherName(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			self.OtherName = _Lua.ToString(2);
			return 0;
		}

		/// <summary>
		/// Always returns one value, which is nil when nothing matches.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetByOtherName(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}


			string szName = _Lua.ToString(2);

			CALTENOWidget target = self.GetByOtherName(szName) as CALTENOWidget;
			if (target != null) {
				target.PushThis();
			} else {
				_Lua.PushNil();
			}

			return 1;
		}

		/// <summary>
		/// GetComponentsInChildren with true includes inactive objects and this object itself; the
		/// first match in Unity's returned order wins.
		/// </summary>
		CALTENOWidget GetByOtherName(string name) {

			CALTENOWidget[] all = GetComponentsInChildren<CALTENOWidget>(true);
			if (all != null) {
				for (int i = 0; i < all.Length; ++i) {
					CALTENOWidget widget = all[i];
					if (widget.OtherName == name) {
						return widget;
					}
				}
			}
			return null;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetBounds(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			// The flag defaults to true and is passed as the second argument of
			// NGUIMath.CalculateRelativeWidgetBounds; only width and height are returned.
			bool bRealSize = true;
			if (_Lua.Type(2) == UniLua.LuaType.Boolean) {
				bRealSize = _Lua.ToBoolean(2);
			}

			Bounds bounds = new Bounds();
			bounds = NGUIMath.CalculateRelativeWidgetBounds(self.transform, bRealSize);

			float width = bounds.size.x;
			float height = bounds.size.y;

			_Lua.PushNumber(width);
			_Lua.PushNumber(height);
			return 2;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetPanelClip(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			// Works only when a UIPanel sits on this object; the four numbers go to baseClipRegion
			// in the order given.
			UIPanel panel = self.CachedTrans.GetComponent<UIPanel>();
			if (panel != null) {
				float x = (float)_Lua.L_CheckNumber(2);
				float y = (float)_Lua.L_CheckNumber(3);
				float z = (float)_Lua.L_CheckNumber(4);
				float w = (float)_Lua.L_CheckNumber(5);

				panel.baseClipRegion = new Vector4(x, y, z, w);
			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetPanelClip(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			UIPanel panel = self.CachedTrans.GetComponent<UIPanel>();
			if (panel != null) {
				Vector4 result = panel.baseClipRegion;
				// Casts truncate toward zero, so 10.7 reads back as 10 and -3.5 as -3.
				_Lua.PushInteger((int)result.x);
				_Lua.PushInteger((int)result.y);
				_Lua.PushInteger((int)result.z);
				_Lua.PushInteger((int)result.w);
				return 4;
			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetAnchor(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			// Requires a widget in slot 2. A nil third argument keeps SetAnchor's default of true;
			// otherwise its truthiness is used.
			CALTENOWidget other = LuaObject.GetLuaObject(_Lua, 2) as CALTENOWidget;
			if (_Lua.IsNil(3)) {
				self.SetAnchor(other.CachedTrans);
			} else {
				bool isOnEnable = _Lua.ToBoolean(3);
				self.SetAnchor(other.CachedTrans, isOnEnable);
			}

			return 0;
		}

		//[3-24]锚点系统(添加)
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetAnchorValue(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (null == self) {
				return 0;
			}

			// Side name, relative factor and absolute offset; the offset is read as a number and
			// truncated to an int.
			string anchorName	= _Lua.L_CheckString(2);
			float  relValue		= (float)_Lua.L_CheckNumber(3);
			int    absValue		= (int)_Lua.L_CheckNumber(4);

			self.SetAnchorValue(anchorName, relValue, absValue);

			return 0;
		}

		/// <summary>
		/// Maps a world object (slot 2) through Camera.main to UI units centred on the screen. With
		/// a 1920x1080 screen and activeHeight 720, width becomes 1280; a screen point (1440, 270)
		/// turns into fractions (0.75, 0.25), then (0.25, -0.25), then (320, -180).
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SceneToScreen(System.IntPtr l) {
			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (widget == null) {
				return 0;
			}
			Vector3 world = Vector3.zero;
			Vector3 goal = Vector3.zero;
			LuaObject self = LuaObject.GetLuaObject(_Lua, 2);
			if (self != null && Camera.main != null) {
				world = self.transform.position;
				goal = Camera.main.WorldToScreenPoint(world);
				// When this widget is under no UIRoot, the first registered UIRoot is used. With
				// no root at all, raw pixel coordinates are returned, and with no camera or target
				// it returns zeros.
				UIRoot center = NGUITools.GetUIRoot(widget.gameObject);
				if (center == null && UIRoot.list.Count > 0) {
					center = UIRoot.list[0];
				}
				if (center != null) {
					int height = center.activeHeight;
					// Integer arithmetic: activeHeight times screen width is divided by screen
					// height, so a non-integer result is truncated.
					int width = center.activeHeight * Screen.width / Screen.height;
					goal.x = goal.x / Screen.width;
					goal.y = goal.y / Screen.height;
					goal.x = goal.x - 0.5f;
					goal.y = goal.y - 0.5f;
					goal.x = goal.x * width;
					goal.y = goal.y * height;
				}
			}
			_Lua.PushNumber(goal.x);
			_Lua.PushNumber(goal.y);
			_Lua.PushNumber(goal.z);
            return 3;
		}

		/// <summary>
		/// Transform copied by UpdatePos each frame; set and cleared only by the Lua FollowUIWidget
		/// call.
		/// </summary>
		Transform m_FollowUIWidget = null;

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_FollowUIWidget(System.IntPtr l) {

			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (self == null) {
				return 0;
			}

			// Any non-table argument, including nil, stops following.
			if (_Lua.Type(2) != UniLua.LuaType.Table) {
				self.m_FollowUIWidget = null;
				return 0;
			}

			CALTENOWidget widgetShare = LuaObject.GetLuaObject(_Lua, 2) as CALTENOWidget;

			if (widgetShare == null) {
				self.m_FollowUIWidget = null;
			} else {
				self.m_FollowUIWidget = widgetShare.CachedTrans;
			}

			// Snaps at once instead of waiting for the next Update.
			self.UpdatePos();

			return 0;
		}

		/// <summary>
		/// Same centring and scaling as SceneToScreen, but it starts from the given world position
		/// and projects through UICamera.mainCamera.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_UIPosToScreen(System.IntPtr l) {

			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (widget == null) {
				return 0;
			}

			Vector3 world = Vector3.zero;
			world.x = (float)_Lua.ToNumber(2);
			world.y = (float)_Lua.ToNumber(3);
			world.z = (float)_Lua.ToNumber(4);

			Vector3 goal = Vector3.zero;
			if (UICamera.mainCamera != null) {
				goal = UICamera.mainCamera.WorldToScreenPoint(world);
				UIRoot center = NGUITools.GetUIRoot(widget.gameObject);
				if (center == null && UIRoot.list.Count > 0) {
					center = UIRoot.list[0];
				}
				if (center != null) {
					int height = center.activeHeight;
					int width = center.activeHeight * Screen.width / Screen.height;
					goal.x = goal.x / Screen.width;
					goal.y = goal.y / Screen.height;
					goal.x = goal.x - 0.5f;
					goal.y = goal.y - 0.5f;
					goal.x = goal.x * width;
					goal.y = goal.y * height;
				}
			}

			_Lua.PushNumber(goal.x);
			_Lua.PushNumber(goal.y);
			_Lua.PushNumber(goal.z);

			return 3;
		}

		/// <summary>
		/// The inputs are treated as 0..1 screen fractions and only centred and scaled; (0.5, 0.5)
		/// maps to (0, 0). Without UICamera.mainCamera or a UIRoot the inputs come back unchanged,
		/// and z is always 0.
		/// </summary>
		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_OffsetToScreen(System.IntPtr l) {

			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (widget == null) {
				return 0;
			}

			Vector3 world = Vector3.zero;
			world.x = (float)_Lua.ToNumber(2);
			world.y = (float)_Lua.ToNumber(3);

			if (UICamera.mainCamera != null) {
				UIRoot center = NGUITools.GetUIRoot(widget.gameObject);
				if (center == null && UIRoot.list.Count > 0) {
					center = UIRoot.list[0];
				}
				if (center != null) {
					int height = center.activeHeight;
					int width = center.activeHeight * Screen.width / Screen.height;
					world.x = world.x - 0.5f;
					world.y = world.y - 0.5f;
					world.x = world.x * width;
					world.y = world.y * height;
				}
			}

			_Lua.PushNumber(world.x);
			_Lua.PushNumber(world.y);
			_Lua.PushNumber(world.z);
            
            return 3;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_SetDragScrollView(System.IntPtr l) {

			//  UIDragScrollView 组件.

			// 为了多张卡片滚动条一致性.
			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (widget == null) {
				return 0;
			}

			// Arguments: a count n, then n widgets whose UIScrollView is wired in. If this object
			// has fewer than n UIDragScrollView components, a new one is added for every argument;
			// otherwise existing ones are assigned in order. With n = 2 and one existing
			// component, two new ones are added.
			int transNum = _Lua.L_CheckInteger(2);
			UIDragScrollView[] sv = widget.GetComponents<UIDragScrollView>();

			for (int i = 1; i <= transNum; ++i) {

				int dragScrollViewIdx = 2 + i;
				LuaObject uiObj = LuaObject.GetLuaObject(_Lua, dragScrollViewIdx);
				if (uiObj == null) {
					Debug.LogWarningFormat("Lua_SetDragScrollView,transNum not match transList,please check your parameters");
					continue;
				}

				UIScrollView uiDraScrlView = uiObj.GetComponent<UIScrollView>();

				if (sv.Length < transNum) {
					var uidarg = widget.gameObject.AddComponent<UIDragScrollView>();
					uidarg.scrollView = uiDraScrlView;
				} else {
					sv[i - 1].scrollView = uiDraScrlView;
				}

			}

			return 0;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_GetRoot(System.IntPtr l) {

			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			// Reads the cached field so no parent search happens; nil is pushed while the root is
			// unresolved, and one value is always returned.
			if (widget == null || widget._hroot == null) {
				_Lua.PushNil();
			} else {
				widget.HRoot.PushThis();
			}

			return 1;
		}

		[UniLua.MonoPInvokeCallback(typeof(UniLua.LuaAPI.lua_CFunction))]
		static int Lua_ResetAnchorAnim(System.IntPtr l) {
			CALTENOWidget widget = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			if (widget == null) {
				return 0;
			}

			// Restarts the UIAnchorAni on this object if there is one.
			widget.ResetAnchorAni();

			return 0;
		}

		protected override void ManualUnRegister() {
			base.ManualUnRegister();

		}

		protected override void ManualRegister() {
			base.ManualRegister();

			// Names here are the method names Lua scripts call on a widget.
			AddFunction("GetSize", Lua_GetSize);
			AddFunction("SetSize", Lua_SetSize);
            AddFunction("IsVisible", Lua_IsVisible);
			AddFunction("Show", Lua_Show);
			AddFunction("Hide", Lua_Hide);
			AddFunction("GetAtlas", Lua_GetAtlas);
			AddFunction("SetAtlas", Lua_SetAtlas);
			AddFunction("GetSprite", Lua_GetSprite);
			AddFunction("SetSprite", Lua_SetSprite);
			AddFunction("SetTextureAsIcon", Lua_SetTextureAsIcon);
			AddFunction("DoClick", Lua_DoClick);
			AddFunction("RemoveChild", Lua_RemoveChild);
			AddFunction("AttachBox", Lua_AttachBox);
			AddFunction("SetDepth", Lua_SetDepth);
			AddFunction("GetDepth", Lua_GetDepth);
			AddFunction("SetSnap", Lua_SetSnap);
			AddFunction("SetColor", Lua_SetColor);
			AddFunction("GetColor", Lua_GetColor);
			AddFunction("SetAlpha", Lua_SetAlpha);
			AddFunction("SetParent", Lua_SetParent);
			AddFunction("GetParent", Lua_GetParent);
			AddFunction("SetFillValue", Lua_SetFillValue);
			AddFunction("SetRotationAngle", Lua_SetRotationAngle);
			AddFunction("SetCollider", Lua_SetCollider);
			AddFunction("CloneAsChild", Lua_CloneAsChild);
			AddFunction("AddChildAsync", Lua_AddChildAsync);
			AddFunction("AddChildRepeated", Lua_AddChildRepeated);
			AddFunction("AddSprite", Lua_AddSprite);
			AddFunction("AddLabel", Lua_AddLabel);
			AddFunction("GetOtherName", Lua_GetOtherName);
			AddFunction("GetFatherName", Lua_GetFatherName);
			AddFunction("GetUIID", Lua_GetUIID);
			AddFunction("SetOtherName", Lua_SetOtherName);
			AddFunction("GetByOtherName", Lua_GetByOtherName);
			AddFunction("GetBounds", Lua_GetBounds);
			AddFunction("SetPanelClip", Lua_SetPanelClip);
			AddFunction("GetPanelClip", Lua_GetPanelClip);
			AddFunction("SetAnchor", Lua_SetAnchor);
			AddFunction("SetAnchorValue", Lua_SetAnchorValue);
			AddFunction("SceneToScreen", Lua_SceneToScreen);
			AddFunction("UIPosToScreen", Lua_UIPosToScreen);
			AddFunction("OffsetToScreen", Lua_OffsetToScreen);
			AddFunction("FollowUIWidget", Lua_FollowUIWidget);
			AddFunction("SetDragScrollView", Lua_SetDragScrollView);
			AddFunction("GetRoot", Lua_GetRoot);
			AddFunction("ResetAnchorAnim", Lua_ResetAnchorAnim);
			AddFunction("SetText", Lua_SetText);
            AddFunction("GetText", Lua_GetText);
			// These entries go through Inst, which resolves the widget from slot 1 and returns 0
			// values when it is missing.
			AddFunction("AddAnimat", l => Inst(w => w.Lua_AddAnimat(_Lua)));
			AddFunction("RemoveAnimat", l => Inst(w => w.Lua_RemoveAnimat(_Lua)));
			AddFunction("SetSpriteType", l => Inst(w => w.Lua_SetSpriteType(_Lua)));
			AddFunction("TogetherWith", l => Inst(w => w.Lua_TogetherWith(_Lua)));
			AddFunction("IsHover", l => Inst(w => w.Lua_IsHover(_Lua)));
			AddFunction("FixedGray", l => Inst(w => w.Lua_FixedGray(_Lua)));
			AddFunction("ResetColor", l => Inst(w => w.Lua_ResetColor(_Lua)));
			AddFunction("GetWorldPosition", l => Inst(w => w.Lua_GetWorldPosition(_Lua)));
		}

		/// <summary>
		/// Shared helper for instance-method callbacks: resolves self from slot 1 and runs f on it,
		/// returning f's result count.
		/// </summary>
		static int Inst(Func<CALTENOWidget, int> f) {
			CALTENOWidget self = LuaObject.GetLuaObject(_Lua, 1) as CALTENOWidget;
			return self == null ? 0 : f(self);
		}

		/// <summary>
		/// Single static hook; each SetClickCallback replaces the previous one. Click runs it just
		/// before the widget's Lua click handler, and only when such a handler exists.
		/// </summary>
		static Action<CALTENOWidget> ms_ClickCallback = null;
		public static void SetClickCallback(Action<CALTENOWidget> del) {
			ms_ClickCallback = del;
		}

		/// <summary>
		/// Only direct children are matched. They are collected first because detaching a child
		/// while looping by index would shift the remaining indices.
		/// </summary>
		public virtual void RemoveChild(string name) {

			List<GameObject> objects = new List<GameObject>();

			for (int i = 0; i < transform.childCount; ++i) {
				Transform child = transform.GetChild(i);
				if (child.gameObject.name == name) {
                    objects.Add(child.gameObject);
                }
			}
            for (int i = 0; i < objects.Count; ++i) {
                GameObject go = objects[i];
                // Each match is detached and its Lua reference released before DestroyImmediate.
                go.transform.parent = null;
				LuaObject luaObject = go.GetComponent<LuaObject>();
				if (luaObject != null) {
					luaObject.UnrefLua();
				}

				GameObject.DestroyImmediate(go);
            }
		}

		/// <summary>
		/// The Lua reference is released and the object detached before destruction, which goes
		/// through the spawner when SpawnerDestroy is set.
		/// </summary>
		public void RemoveChild(CALTENOWidget widget) {
            widget.UnrefLua();
            GameObject go = widget.gameObject;
            go.transform.parent = null;
            if (widget.SpawnerDestroy) {
                CALTENOSpawner.DestroyUIWidget(widget);
                return;
            }
            DestroyImmediate(go);
        }

		protected override void ExtraRefLua() {
			base.ExtraRefLua();
		}

		/// <summary>
		/// Returns null when the slot does not hold a CALTENOWidget.
		/// </summary>
		public static CALTENOWidget GetWidgetFromLua(UniLua.ILuaState lua, int index) {
			CALTENOWidget sprite = LuaObject.GetLuaObject(lua, index) as CALTENOWidget;
			if (sprite == null) {
				return null;
			}
			return sprite;

		}

		/// <summary>
		/// ClickDelay above zero defers Click through OnUpdate, as traced at the field; zero or
		/// below clicks at once.
		/// </summary>
		protected virtual void OnClick() {

			if (ClickDelay > 0) {
				if (m_JustClick) {
					Click();
				}

				m_ClickTimer = ClickDelay;
				m_JustClick = true;
			} else {
				Click();
			}
		}

		/// <summary>
		/// The whitelist check comes first, so a blocked widget neither runs the static hook nor
		/// its Lua handler.
		/// </summary>
		protected virtual void Click() {

			if (_IsLockUI) {
				if (_whiteList != null && !_whiteList.Contains(OtherName)) {
					return;
				}
			}

			if (_pfnOnClick > 0) {
				if (ms_ClickCallback != null) {
					ms_ClickCallback(this);
				}

				UniLua.ILuaState state = LibCore.GetLuaContex().Lua;
				state.RawGetI(-10000, _pfnOnClick);

				// On error every value on the stack is logged by type, then the top message is
				// logged and popped.
				if (state.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					var top = state.GetTop();
					for (var idx = 1; idx <= top; ++idx) {
						var type = state.Type(idx);
						switch (type) {
							case UniLua.LuaType.String: {
									Debug.LogError(state.ToString(idx));
								}
								break;
							case UniLua.LuaType.Boolean: {
									Debug.LogError(state.ToBoolean(idx));
								}
								break;
							case UniLua.LuaType.Number: {
									Debug.LogError(state.ToNumber(idx));
								}
								break;
							default: {
									Debug.LogError(state.TypeName(type));
								}
								break;
						}
					}
					Debug.LogError(state.ToString(-1));
					state.Pop(1);
				}
			}
		}

		protected virtual void OnHover(bool isOver) { IsHover = isOver; }

		/// <summary>
		/// The Lua handler receives the pressed state; the scale animation in ClickOnPress runs
		/// whether or not a handler is set.
		/// </summary>
		protected virtual void OnPress(bool isPress) {
			if (_pfnOnPress != -1) {
				UniLua.ILuaState state = LibCore.GetLuaContex().Lua;
				state.RawGetI(-10000, _pfnOnPress);
				state.PushBoolean(isPress);
				if (state.PCall(1, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					Debug.LogError(state.ToString(-1));
					state.Pop(1);
				}
			}
			ClickOnPress(isPress);
		}

		protected virtual void OnDragStart() {

			if (_pfnOnDragStart != 0) {
				UniLua.ILuaState state = LibCore.GetLuaContex().Lua;
				state.RawGetI(-10000, _pfnOnDragStart);

				if (state.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					Debug.LogError(state.ToString(-1));
					state.Pop(1);
				}
			}
		}

		protected virtual void OnDrag(Vector2 delta) {
			if (_pfnOnDrag != 0) {
				UniLua.ILuaState state = LibCore.GetLuaContex().Lua;
				state.RawGetI(-10000, _pfnOnDrag);
				//注意：
				//1.drag 修正屏幕大小，不同手机会有偏移，导致拖拽物品到不对的目的地
				//2.水平拖拽banner图时，在pc上是可以的
				Vector3 realDelta = delta * UIRoot.GetPixelSizeAdjustment(gameObject);
				state.PushNumber(realDelta.x);
				state.PushNumber(realDelta.y);
				state.PushNumber(realDelta.z);

				if (state.PCall(3, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					Debug.LogError(state.ToString(-1));
					state.Pop(1);
				}
			}
		}

		protected virtual void OnDragEnd() {
			if (_pfnOnDragEnd != 0) {
				UniLua.ILuaState state = LibCore.GetLuaContex().Lua;
				state.RawGetI(-10000, _pfnOnDragEnd);

				if (state.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK) {
					Debug.LogError(state.ToString(-1));
					state.Pop(1);
				}
			}
		}

		/// <summary>
		/// Nothing happens when the object has no widget; otherwise loading is left to LoadAtlas.
		/// </summary>
		public void SetAtlas(string name) {
			if (StaticWidget != null) {
				LoadAtlas(name);
			}
		}

		/// <summary>
		/// Uses the UIRect on this object, cached in _selfRect. With isOnEnable false, the rect's
		/// existing anchor update mode is left unchanged.
		/// </summary>
		public void SetAnchor(Transform t, bool isOnEnable = true) {
			if (_selfRect == null) {
				_selfRect = GetComponent<UIRect>();
			}
			if (_selfRect != null) {
				UIRect selfRect = _selfRect;
				if (isOnEnable) {
					selfRect.updateAnchors = UIRect.AnchorUpdate.OnEnable;
				}
				selfRect.SetAnchor(t);
			}
        }
        
        /// <summary>
        /// Accepts "left", "right", "bottom" or "top"; any other name logs a warning.
        /// AnchorPoint.Set takes the relative factor and absolute offset, and UpdateAnchors applies
        /// them now rather than on the next anchor pass.
        /// </summary>
        public void SetAnchorValue(string anchorName,float relValue,int absValue) {

			if (_selfRect == null) {
				_selfRect = GetComponent<UIRect>();
			}
			if (_selfRect != null) {

				UIRect selfRect = _selfRect;
				UIRect.AnchorPoint anchorPoint = null;
				switch (anchorName) {
					case "left":
						anchorPoint = selfRect.LeftAnchor;
						break;
					case "right":
						anchorPoint = selfRect.RightAnchor;
						break;
					case "bottom":
						anchorPoint = selfRect.BottomAnchor;
						break;
					case "top":
						anchorPoint = selfRect.TopAnchor;	
						break;
				}
				if (anchorPoint == null) {
					Debug.LogWarning("can't find anchor");
					return;
				}
				anchorPoint.Set(relValue, absValue);
				selfRect.UpdateAnchors();
			}

		}

		public override void SetText(string text) {
			base.SetText(text);
		}

		/// <summary>
		/// Returns the GameObject name rather than any displayed text.
		/// </summary>
		public override string GetText() {
			return Name;
		}

		protected override void FillAmount(float t) {
			base.FillAmount(t);
		}

		public virtual Color GetColor() {

			// Cyan is returned only when there is no widget.
			Color color = Color.cyan;

			if (StaticWidget != null) {

				color = StaticWidget.color;
		   }

			return color;
		}

		public virtual void SetColor(float r, float g, float b,float a) {

			if (StaticWidget != null) {
				StaticWidget.color = new Color(r / 255, g / 255, b / 255, a / 255);
			}
		}

		public string GetAtlas() {
			return _atlas;
		}

		/// <summary>
		/// transform.Find takes a relative path. The child must carry both a CALTENOWidget and the
		/// UI tag, or a warning is logged and null returned.
		/// </summary>
		public CALTENOWidget GetChildWidget(string name) {
			Transform trans = transform.Find(name);
			if (trans == null) {
				return null;
			}
			CALTENOWidget widget = trans.GetComponent<CALTENOWidget>();
			if (widget == null) {
				Debug.LogWarning("GetChildWidget failed, not have CALTENOWidget script attach on. " + name);
				return null;
			}
			if (widget.tag != uiTag) {
				Debug.LogWarning("GetChildWidget failed, not tag the widget. " + name);
				return null;
			}

			return widget;
		}

		/// <summary>
		/// Sets both the widget and a panel on this object, whichever exist.
		/// </summary>
		public virtual void SetDepth(int depth) {
			if (StaticWidget != null) {
				StaticWidget.depth = depth;
			}
			if (StaticSelfPanel != null) {
				StaticSelfPanel.depth = depth;
			}
		}

		/// <summary>
		/// Prefers a UIWidget's depth over a UIPanel's and returns 0 when neither exists. It calls
		/// GetComponent each time instead of using StaticWidget.
		/// </summary>
		public int GetDepth() {
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null) {
				return widget.depth;
			}

			UIPanel panel = GetComponent<UIPanel>();
			if (panel != null) {
				return panel.depth;
			}

			return 0;
		}

		public void SetSprite(string name) {
			if (StaticWidget != null) {
				UISprite sprite = StaticWidget as UISprite;
				if (sprite == null) {
					Debug.LogWarning("not a sprite");
					return;
				}

				// A null or empty name clears the sprite by setting spriteName to null.
				if (string.IsNullOrEmpty(name)) {

					sprite.spriteName = null;

					return;
				}
				sprite.spriteName = name;
			}
		}

		public string GetSprite() {
			if (StaticWidget == null) {
				return string.Empty;
			}
			UISprite sprite = StaticWidget as UISprite;
			return sprite != null ? sprite.spriteName : string.Empty;
		}

		public UISprite GetUISprite() {
			return StaticWidget as UISprite;
		}

		/// <summary>
		/// Requires the widget to be a UISprite when one exists.
		/// </summary>
		public void SetSpriteType(UIBasicSprite.Type dwType) {

			if (StaticWidget != null) {

				UISprite sprite = StaticWidget as UISprite;

				sprite.type = dwType;
			}
		}

		void SetRotationAngle(float angle) {
			transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
		}

		/// <summary>
		/// Unlike Lua_SetSize, this sets width and height separately.
		/// </summary>
		public void SetSize(int width, int height) {
			if (StaticWidget != null) {
				StaticWidget.width = width;
				StaticWidget.height = height;
			}
		}

		public void SetWidth(int width) {
			if (StaticWidget != null) {
				StaticWidget.width = width;
			}
		}

		public void SetHeight(int height) {
			if (StaticWidget != null) {
				StaticWidget.height = height;
			}
		}

		public int GetWidth() {
			if (StaticWidget == null) {
				return 0;
			}
			return StaticWidget.width;
		}

		public int GetHeight() {
			if (StaticWidget == null) {
				return 0;
			}
			return StaticWidget.height;
		}

		/// <summary>
		/// MakePixelPerfect may resize the widget, so a BoxCollider on this object is resized to
		/// match afterwards.
		/// </summary>
		public void SetSnap() {

			BoxCollider box = GetComponent<Collider>() as BoxCollider;

			if (StaticWidget != null) {
				StaticWidget.MakePixelPerfect();

				if (box != null) {
					box.size = new Vector3(StaticWidget.width, StaticWidget.height, 1f);
				}

			}
		}

		UIAnchorAni m_AnchorAnim = null;

		void ResetAnchorAni() {
			if (m_AnchorAnim == null) {
				m_AnchorAnim = gameObject.GetComponent<UIAnchorAni>();
			}
			if (m_AnchorAnim != null) {
				m_AnchorAnim.Play();
			}
		}

		/// <summary>
		/// Built lazily once and shared by all widgets. It holds only "Flash" mapped to 0, so
		/// "Flash" is the only effect AddAnimat acts on.
		/// </summary>
		static Dictionary<string, int> _animateAddMap = null;

		//播放动画
		private int Lua_AddAnimat(UniLua.ILuaState lua) {

			// Arguments: effect name, effect resource name and duration; unknown effect names do
			// nothing.
			string animatFX = lua.L_CheckString(2);
			string fxResName = lua.L_CheckString(3);
			float duration   = (float)lua.L_CheckNumber(4);

			switch (animatFX) {
				case "Flash": {
						if (_animateAddMap == null) {
							_animateAddMap = new Dictionary<string, int>(1) {
								{	"Flash",0 },
                };
						}

						int temp;
						if (_animateAddMap.TryGetValue(animatFX, out temp)) {
							if (temp == 0) {
                                UIAnimatTools.AddFlash(gameObject, fxResName, duration);
							}
						}
					}
					break;
				default: {
					}
					break;
			}

			return 0;
		}

		static Dictionary<string, int> _animateRemoveMap = null;

		//删除动画
		private int Lua_RemoveAnimat(UniLua.ILuaState lua) {

			// Mirrors AddAnimat: "Flash" removes the flash effect and other names are ignored.
			string animatFX = lua.L_CheckString(2);
			switch (animatFX) {
				case "Flash": {
						if (_animateRemoveMap == null) {
							_animateRemoveMap = new Dictionary<string, int>(1) {
								{	"Flash",0 },
            };
						}

						int temp;
						if (_animateRemoveMap.TryGetValue(animatFX, out temp)) {
							if (temp == 0) {
                                UIAnimatTools.RemoveFlash(gameObject);
							}
						}
					}
					break;
				default: {
					}
					break;
			}

			return 0;
		}

		private int Lua_SetSpriteType(UniLua.ILuaState lua) {
			// The integer is cast straight to UIBasicSprite.Type using the enum's numeric order.
			UIBasicSprite.Type dwType = (UIBasicSprite.Type)lua.L_CheckInteger(2);

			SetSpriteType(dwType);

			return 0;
		}

		//门派图片它保持跟随
		private int Lua_TogetherWith(UniLua.ILuaState lua) {
			// Reuses or adds a UIAnchor that keeps this object on the right side of the other
			// widget at the given pixel offset. runOnlyOnce is false so it keeps following, and
			// nothing happens when the other widget is null.
			CALTENOWidget other = GetWidgetFromLua(lua, 2);
			float fxOff = (float)lua.L_CheckNumber(3);
			float fyOff = (float)lua.L_CheckNumber(4);

			if (other != null) {
				UIAnchor anchor = gameObject.GetComponent<UIAnchor>();
				if (anchor == null) {
					anchor = gameObject.AddComponent<UIAnchor>();
				}
				anchor.container = other.gameObject;
				anchor.side = UIAnchor.Side.Right;
				anchor.runOnlyOnce = false;
				anchor.pixelOffset = new Vector2(fxOff, fyOff);
			}
			return 0;
		}

		private int Lua_IsHover(UniLua.ILuaState lua) {
			lua.PushBoolean(IsHover);
			return 1;
		}

		/// <summary>
		/// Key "text" returns GetText; any other key is looked up as a child path through
		/// GetChildWidget, with nothing returned when there is no match.
		/// </summary>
		private int Lua_WidgetMetaReader(UniLua.ILuaState lua) {
			string key = lua.L_CheckString(2);
			if (key == "text") {
				lua.PushString(GetText());
				return 1;
			}
			CALTENOWidget child = GetChildWidget(key);
			if (child != null) {
				child.PushThis();
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Goes up only one level: a child "Icon" under "Slot" gives "Slot/Icon", and an object at
		/// the scene root gives just "Icon".
		/// </summary>
		private string GetFatherName() {
			string fatherName = transform.name;
			Transform trans = transform;
			if (trans.parent != null) {
				fatherName = trans.parent.name + "/" + fatherName;
			}
			return fatherName;
		}

		/// <summary>
		/// Requires a non-null parent and returns early when it is already the parent. Panels in
		/// this subtree are collected before the move; with forceClearParent they are taken off the
		/// old root first.
		/// </summary>
		public void SetParent(CALTENOWidget parent, bool forceClearParent = false) {

			if(CachedTrans.parent == parent.transform) {
				return;
			}

			// 设置之前，清理掉当前的节点树panel关系.
			var panels = GetComponentsInChildren<UIPanel>(true);
			if(forceClearParent && panels != null && HRoot != null) {
				for(int i = 0; i < panels.Length; ++i) {
					var panel = panels[i];
					if(panel != null) {
						HRoot.RemoveChildPanel(panel);
					}
				}
			}

			// Lua references are rebuilt under the new parent's index before the transform moves;
			// local scale then resets to one and position to zero.
			ConstructUI(parent._luaIndex, parent.HRoot);
			CachedTrans.parent = parent.transform;
			CachedTrans.localScale = Vector3.one;
			CachedTrans.localPosition = Vector3.zero;

			// Every collected panel is registered with the new parent's root, whether or not it
			// was removed from the old one, and depths are reapplied.
			if (panels != null && parent.HRoot != null) {
				for (int i = 0; i < panels.Length; ++i) {
					var panel = panels[i];
					parent.HRoot.AddChildPanel(panel);
				}
				parent.HRoot.ApplyDepthToChilds();
			}

			// 把自己的绘制相关的告诉父对象.
			MarkParentAsChanged(this, parent, forceClearParent);
		}

		/// <summary>
		/// A child with its own panel uses that panel as StaticPanel, takes the parent's rect and
		/// returns without telling NGUI. Other children inherit the parent's panel and rect and
		/// notify NGUI only when the draw-call flag is set or a clear is forced.
		/// </summary>
		protected virtual void MarkParentAsChanged(CALTENOWidget children, CALTENOWidget parent, bool forceClearParent = false) {

			//  UI父子关系中，凡UIPanel情况极为特殊，比如参考分辨率发生变化，会重新计算UIPanel大小（reset anchorRect,clipRegion）.
			//  reference:UIPanel.OnAnchor()
			if (children.StaticSelfPanel != null) {
				children.StaticPanel = children.StaticSelfPanel;
				children.StaticRect = parent.StaticRect;
				children.StaticSelfPanel.mStaticUIRectParent = parent.StaticRect;
				return;
			} else {
				children.StaticPanel = parent.StaticPanel;
				children.StaticRect = parent.StaticRect;
			}

			if (children.DrawCallChanged || forceClearParent) {
				NGUITools.MarkParentAsChanged(children.gameObject, parent.StaticRect, parent.StaticPanel, forceClearParent);
			}
		}

		public virtual void Show() {
			if (gameObject != null && !gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
		}

		public virtual void Hide() {
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Unity Start; ClickOnPress also calls it when a press comes before it has run.
		/// </summary>
		public virtual void Start() {
			ClickOnStart();
		}

		/// <summary>
		/// Builds a backslash-separated path from the top down with a trailing separator: Root,
		/// Panel, Btn gives "Root\Panel\Btn\".
		/// </summary>
		private string GetFullPath() {
			if (transform != null && transform.parent != null) {
				string path = "";
				Transform parentTransform = transform;

				do {
					path = parentTransform.name + "\\" + path;
					parentTransform = parentTransform.parent;
				} while (null != parentTransform);
				return path;
			} else {
				return string.Format("%s no parent!", transform.name);
			}
		}

        /// <summary>
        /// 设置当前对象及其所有子对象的颜色为灰色
        /// </summary>
        private int Lua_FixedGray(UniLua.ILuaState lua) {

			// GetComponentsInChildren without true covers only active widgets, including this one;
			// each is set to Color.black.
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
			foreach (UIWidget widget in widgets) {

				widget.color = Color.black;
			}
			return 0;
		}

		/// <summary>
		/// 设置当前对象及其所有子对象的颜色为初始色
		/// </summary>
		private int Lua_ResetColor(UniLua.ILuaState lua) {

			// Sets every active widget in the subtree to Color.white, whatever colour each had
			// before.
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
			foreach (UIWidget widget in widgets) {

				widget.color = Color.white;
			}
			return 0;
		}

		private int Lua_GetWorldPosition(UniLua.ILuaState lua) {

			// Adds local positions from this transform up to, but not including, NGUI's root.
			// Parent scale and rotation are ignored: (10, 0, 0) inside a parent at (100, 50, 0)
			// gives (110, 50, 0).
			Transform parentTransform0 = NGUITools.GetRoot(gameObject).transform;
			Transform parentTransform1 = transform;

			Vector3 pos = Vector3.zero;
			while (parentTransform1 != parentTransform0) {
				pos += parentTransform1.localPosition;
				parentTransform1 = parentTransform1.parent;
			}

			lua.PushNumber(pos.x);
			lua.PushNumber(pos.y);
			lua.PushNumber(pos.z);

			return 3;
		}

		/// <summary>
		/// A loaded atlas is unspawned; a pending one is cancelled. Either way both fields are
		/// reset.
		/// </summary>
		void DestroyUserAtlas() {
			if (m_UserAtlas != null) {
				AssetSpawnManager.Instance.UnspawnAsset(m_UserAtlas.gameObject);
			} else if (!m_UserAtlasHandle.IsEmpty) {
				AssetSpawnManager.Instance.CancelAsset(m_UserAtlasHandle, OnAtlasLoadedCallback);
			}
			m_UserAtlas = null;
			m_UserAtlasHandle = ResHandle.Empty;
		}

		/// <summary>
		/// If another atlas handle is current, it is released first. Name and handle are recorded
		/// even when loading fails; on failure the object is unspawned and m_UserAtlas stays null.
		/// </summary>
		public void OnAtlasLoadedCallback(ResHandle handle, UnityEngine.Object obj) {
			if (!m_UserAtlasHandle.IsEmpty && !m_UserAtlasHandle.Equals(handle)) {
				DestroyUserAtlas();
			}
			_atlas = handle.Name;
			m_UserAtlasHandle = handle;
			GameObject go = obj as GameObject;
			if (go == null) {
				Debug.LogWarning("Load atlas failed Not Found  " + handle.Name);
				AssetSpawnManager.Instance.UnspawnAsset(obj);
				return;
			}
			m_UserAtlas = go.GetComponent<UIAtlas>();
			if (m_UserAtlas == null) {
				Debug.LogWarning("The Resource Not A Atlas Object" + handle.Name);
				AssetSpawnManager.Instance.UnspawnAsset(obj);
				return;
			}
			// Requires the widget to be a UISprite.
			UISprite sprite = StaticWidget as UISprite;
			sprite.atlas = m_UserAtlas;
		}

		/// <summary>
		/// Requests a load only when no handle exists or the name differs, so calling
		/// LoadAtlas("A") twice issues one request, even while the first is pending.
		/// </summary>
		public void LoadAtlas(string szAtlas) {
			if (m_UserAtlasHandle.IsEmpty || szAtlas != m_UserAtlasHandle.Name) {
				DestroyUserAtlas();
				m_UserAtlasHandle = ResHandle.CreateResHandle(szAtlas, EResType.ERT_SYSTEM_ATLAS, 0);
				AssetSpawnManager.Instance.SpawnAsset(m_UserAtlasHandle, OnAtlasLoadedCallback);
			}
		}

		protected override void OnRefLua() {
			base.OnRefLua();
		}

		protected override void OnUnrefLua() {
			// Releasing here means every unref, from DeConstructUI or RemoveChild, also drops the
			// widget's atlas.
			DestroyUserAtlas();
			base.OnUnrefLua();
		}

		/// <summary>
		/// Null entries and atlases without a texture name are skipped, both here and in OnDisable.
		/// </summary>
		protected virtual void OnEnable() {
			if (m_StaticAtlases != null) {
				UIAtlas atlas = null;
				for (int i = 0; i < m_StaticAtlases.Length; ++i) {
					atlas = m_StaticAtlases[i];
					if (atlas != null && !string.IsNullOrEmpty(atlas.m_AtlasTexName)) {
						AtlasTextureManager.Instance.AddAtlas(atlas, atlas.m_AtlasTexName);
					}
				}
			}
		}

		protected virtual void OnDisable() {
			if (m_StaticAtlases != null) {
				UIAtlas atlas = null;
				for (int i = 0; i < m_StaticAtlases.Length; ++i) {
					atlas = m_StaticAtlases[i];
					if (atlas != null && !string.IsNullOrEmpty(atlas.m_AtlasTexName)) {
						AtlasTextureManager.Instance.RemoveAtlas(atlas);
					}
				}
			}
			ClickOnDisable();
		}

		/// <summary>
		/// mScale is the resting scale captured once on first Start; press tweens move between it
		/// and mScale scaled by clickPressed.
		/// </summary>
		bool mStarted = false;
		Vector3 mScale;
		TweenScale mClickTween;
		bool mIsPressing = false;

		protected void ClickOnStart() {
			if (!clickIsScale) {
				return;
			}
			if (!mStarted) {
				mStarted = true;
				mScale = CachedTrans.localScale;
			}
		}

		/// <summary>
		/// Each direction takes half of clickDuration: with 0.3 that is 0.15 s, and a resting (1,
		/// 1, 1) grows to (1.1, 1.1, 1.1). Clearing onFinished drops any callback from an earlier
		/// tween.
		/// </summary>
		protected void ClickTween(bool isPressed) {
			if (isPressed) {
				mClickTween = TweenScale.Begin(gameObject, clickDuration * 0.5f, Vector3.Scale(mScale, clickPressed));
			} else {
				mClickTween = TweenScale.Begin(gameObject, clickDuration * 0.5f, mScale);
			}
			mClickTween.method = UITweener.Method.EaseInOut;
			mClickTween.onFinished.Clear();
		}

		/// <summary>
		/// On press the grow tween starts, with a finish callback that shrinks back if the press
		/// has ended by then. On release the shrink starts at once only when the grow tween has
		/// already stopped; otherwise that callback handles it.
		/// </summary>
		protected void ClickOnPress(bool isPressed) {
			if (!clickIsScale) {
				return;
			}
			mIsPressing = isPressed;
			if (enabled) {
				if (isPressed) {
					if (!mStarted) {
						Start();
					}
					ClickTween(true);
					mClickTween.AddOnFinished(() => {
						if (!mIsPressing) {
							ClickTween(false);
						}
					});
				} else if (!mClickTween.enabled) {
					ClickTween(false);
				}
			}
		}

		/// <summary>
		/// Stops the tween and snaps back to the resting scale so a re-enabled widget does not stay
		/// enlarged.
		/// </summary>
		protected void ClickOnDisable() {
			if (!clickIsScale) {
				return;
			}
			if (mStarted) {
				TweenScale tween = mClickTween;
				if (tween != null) {
					tween.value = mScale;
					tween.enabled = false;
				}
			}
		}
		
	}
}
