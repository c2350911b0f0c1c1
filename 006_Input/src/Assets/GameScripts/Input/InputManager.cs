//管理移动和点击输入

using UnityEngine;

namespace Game.GameInput
{
    public class InputManager : MonoSingleton<InputManager>
    {
        #region public interface
        /// <summary>
        /// Plane that drag positions are projected onto: by default the horizontal plane through
        /// the origin (normal up, y = 0). It is public and read on every drag, so replacing it
        /// changes where later OnDrag world positions land.
        /// </summary>
        public Plane HitPlane = new Plane(Vector3.up, Vector3.zero);
        public delegate void MoveHandler(Vector3 pos);
        public delegate void DragMoveHandler(GameObject obj, Vector3 worldPos, float dx, float dy);
        public delegate void DragSimpleHandler(GameObject obj);
        public delegate void TouchHandler(GameObject obj, float zoom);
        /// <summary>
        /// Receives the picked object and the horizontal and vertical swipe deltas, both divided by
        /// screen height in On_Swipe and On_SwipeEnd.
        /// </summary>
        public delegate void SwipHandler(GameObject obj, float offset, float y);
        public delegate void TapHandler(GameObject obj);
        public delegate void UISwipHandler(GameObject obj,float offset);

        //move事件
        public MoveHandler OnJoystickMove;
        //move end事件
        public MoveHandler OnJoystickMoveEnd;
        //按下轮盘事件
        public System.Action OnJoystickMoveDown;
        //松开轮盘事件
        public System.Action OnJoysticMoveUp;
        /// <summary>
        /// Gets the joystick zone and touch rectangles from EasyJoystick's GUI event;
        /// UIJoyStickPanel.OnJoystickGUI has the same (zone, touch) signature.
        /// </summary>
        public EasyJoystick.JoystickGUIHandler OnJoystickGUIEvent;
        //捏合事件
        public TouchHandler OnTouchIn;
        public TouchHandler OnTouchOut;
        //滑动事件
        public SwipHandler OnSwipe;
        public SwipHandler OnSwipeEnd;
        //拖拽
        public DragMoveHandler OnDrag;
        public DragSimpleHandler OnDragStart;//开始拖拽
        public DragSimpleHandler OnDragEnd;//拖拽结束
        //NGUI 拖拽事件
        bool m_IsUiTouch;
        /// <summary>
        /// Screen-space rectangle, in pixels, of the widget passed to SetUiRect. UI taps and swipes
        /// must fall inside it.
        /// </summary>
        Rect m_UiRect = new Rect();
        /// <summary>
        /// Screen position of the previous swipe event. It is seeded at swipe start and advanced on
        /// each swipe, so On_Swipe reports movement per event, not total movement since the swipe
        /// began.
        /// </summary>
        Vector2 m_PrevSwipePos = Vector2.zero;
        //NGUI 点击事件
        public TapHandler OnUiTap; 
        public UISwipHandler OnUiSwip;

        //点击事件 有对象
        public System.Action<Transform> OnClickedCallback;
        //点击事件 没有对象
        public System.Action<Vector3> OnPointClickCallback;
        //UI点击事件，对象和屏幕点击位置
        public System.Action<Transform, Vector3> OnUIClickCallback;
        //点击事件 ----------end

        public void Init(bool joystick, bool click, bool touch = false)
        {
            // Each setter either builds or tears down its subsystem, so passing false also clears
            // anything enabled earlier.
            SetJoystickEnable(joystick);
            SetClickEnable(click);
            SetTouchEnable(touch);
        }

        public void Final()
        {         
            // Harmless for subsystems that were never enabled: removing a handler that was never
            // added to a C# event does nothing, and null checks skip missing objects.
            SetJoystickEnable(false);
            SetClickEnable(false);
            SetTouchEnable(false);
        }

        #endregion

        ClickInput m_ClickInput;
        EasyTouch m_Touch;
        EasyJoystick m_Joystick;
        Vector3 m_TempPos;

        bool m_JoystickEnable = false;
        bool m_ClickEnable = false;
        bool m_TouchEnable = false;

        //------------------------------------------------------------
        // Unity Interface
        //------------------------------------------------------------
        void Update()
        {
            // ClickInput is created with new rather than added as a component, so this per-frame
            // call is what drives it. While clicks are disabled the field is null and nothing
            // runs.
            if (m_ClickInput != null)
            {
                m_ClickInput.Update();
            }
        }

        public void EnabledNGuiMode(bool flag) { if (EasyTouch.instance != null) EasyTouch.instance.enabledNGuiMode = flag; }
        public bool GetNGuiMode() { return EasyTouch.instance != null && EasyTouch.instance.enabledNGuiMode; }

        void InitTouch()
        {
            // Tearing down first when already enabled keeps handlers from being added twice to the
            // static EasyTouch events, which would fire every callback twice. It also avoids
            // leaving a second EasyTouch object behind.
            if (m_TouchEnable)
            {
                FinalTouch();
            }
            // The EasyTouch component lives on a child object of this manager, so FinalTouch can
            // destroy it without touching the manager.
            GameObject go = new GameObject("easyTouch");
            m_Touch = go.AddComponent<EasyTouch>();
            m_Touch.transform.parent = transform;
            m_Touch.autoSelect = true;
            // Bitmask with bits 5, 10 and 16 set, telling EasyTouch which layers it may pick
            // objects from.
            m_Touch.pickableLayers = (1 << 5) | (1 << 10) | (1 << 16);

            EasyTouch.On_PinchIn += On_PinchIn;
            EasyTouch.On_PinchOut += On_PinchOut;
            EasyTouch.On_Swipe += On_Swipe;
            EasyTouch.On_Drag += On_Drag;
            EasyTouch.On_DragStart += On_DragStart;
            EasyTouch.On_DragEnd += On_DragEnd;
            EasyTouch.On_SwipeStart += On_SwipeStart;
            //UI点击和滑动
            EasyTouch.On_SimpleTap += On_UiTap;
            // Every swipe reaches both the world swipe handler and the UI swipe handler; the UI
            // one filters by m_UiRect itself.
            EasyTouch.On_Swipe += On_UiSwip;
            EasyTouch.On_SwipeEnd += On_SwipeEnd;
            m_TouchEnable = true;
        }

        /// <summary>
        /// Seeds the previous position so the first On_Swipe delta is measured from where the swipe
        /// began.
        /// </summary>
        void On_SwipeStart(Gesture gesture)
        {
            m_PrevSwipePos = gesture.position;
        }

        void InitJoystick()
        {
            if (m_JoystickEnable)
            {
                FinalJoystick();
            }
            GameObject go = new GameObject("easyJoystick");
            m_Joystick = go.AddComponent<EasyJoystick>();
            m_Joystick.transform.parent = transform;
            // The static EasyJoystick events subscribed below are what feed this manager's
            // OnJoystick* callbacks in this notification mode.
            m_Joystick.interaction = EasyJoystick.InteractionType.EventNotification;
            m_Joystick.DynamicJoystick = true;
            m_Joystick.area = EasyJoystick.DynamicArea.BottomLeft;
            EasyJoystick.On_JoystickMove += On_JoystickMove;
            EasyJoystick.On_JoystickMoveEnd += On_JoystickMoveEnd;
            EasyJoystick.On_JoystickTouchStart += On_JoystickMoveDown;
            EasyJoystick.On_JoystickTouchUp += On_JoystickMoveUp;
            EasyJoystick.On_JoystickGUI += On_JoystickGUI;
            m_JoystickEnable = true;
        }

        void InitClick()
        {
            if (m_ClickEnable)
            {
                FinalClick();
            }
            // ClickInput's callbacks go to private forwarders, so outside subscribers attach to
            // this manager's public actions and keep working when click input is rebuilt.
            m_ClickInput = new ClickInput();
            m_ClickInput.Init();
            m_ClickInput.m_OnClickCallback = On_ClickCallback;
            m_ClickInput.m_OnPointClickCallback = On_PointClickCallback;
            m_ClickInput.m_OnUIClickCallback = On_UIClickCallback;
            m_ClickEnable = true;
        }

        void FinalClick()
        {
            if (m_ClickInput != null)
            {
                // Detaching the callbacks before Final leaves the discarded ClickInput with no
                // references back to this manager.
                m_ClickInput.m_OnClickCallback = null;
                m_ClickInput.m_OnPointClickCallback = null;
                m_ClickInput.m_OnUIClickCallback = null;
                m_ClickInput.Final();
                m_ClickInput = null;
            }
            m_ClickEnable = false;
        }

        void FinalJoystick()
        {
            // Mirrors InitJoystick handler for handler; a handler left attached would keep firing
            // into this manager after the joystick is gone.
            EasyJoystick.On_JoystickMove -= On_JoystickMove;
            EasyJoystick.On_JoystickMoveEnd -= On_JoystickMoveEnd;
            EasyJoystick.On_JoystickTouchStart -= On_JoystickMoveDown;
            EasyJoystick.On_JoystickTouchUp -= On_JoystickMoveUp;
            EasyJoystick.On_JoystickGUI -= On_JoystickGUI;
            if (m_Joystick != null)
            {
                // DestroyImmediate removes the joystick object at once rather than at frame end,
                // so an InitJoystick in the same frame does not run alongside the old one.
                DestroyImmediate(m_Joystick.gameObject);
                m_Joystick = null;
            }
            m_JoystickEnable = false;
        }

        void FinalTouch()
        {
            EasyTouch.On_PinchIn -= On_PinchIn;
            EasyTouch.On_PinchOut -= On_PinchOut;
            EasyTouch.On_Swipe -= On_Swipe;
            EasyTouch.On_Drag -= On_Drag;
            EasyTouch.On_DragStart -= On_DragStart;
            EasyTouch.On_DragEnd -= On_DragEnd;
            EasyTouch.On_SwipeStart -= On_SwipeStart;

            //UI点击和滑动
            EasyTouch.On_SimpleTap -= On_UiTap; 
            EasyTouch.On_Swipe -= On_UiSwip;
            EasyTouch.On_SwipeEnd -= On_SwipeEnd;
            if (m_Touch != null)
            {
                DestroyImmediate(m_Touch.gameObject);
                m_Touch = null;
            }
            m_TouchEnable = false;
        }


        public bool JoystickEnable { get { return m_JoystickEnable; } }
        public bool ClickEnable { get { return m_ClickEnable; } }
        public bool TouchEnable { get { return m_TouchEnable; } }

        //设置轮盘的点中范围是否绑定GameObject
        public void SetAuotSelect(bool flag)
        {
            // Has effect only while touch is enabled; otherwise it just logs a warning. InitTouch
            // sets the value back to true on every enable.
            if (m_Touch != null)
                m_Touch.autoSelect = flag;
            else
                Debug.LogWarning("Set Auto Select Failed,touch not init yet");
        }

        //设置轮盘的点中的纹理所在层
        public void SetPickableLayers(int layer)
        {
            // Takes a layer bitmask, not a layer index; InitTouch restores its default mask on
            // every enable.
            if (m_Touch != null)
                m_Touch.pickableLayers = layer;
            else
                Debug.LogWarning("SetPickableLayers Failed,touch not init yet");
        }

        //获取轮盘的点中范围是否绑定GameObject
        public bool GetAutoSelect()
        {
            // Returns false when touch is not initialized, which callers cannot tell apart from a
            // real false.
            if (m_Touch != null)
                return m_Touch.autoSelect;
            else
                Debug.LogWarning("Set Auto Select Failed,touch not init yet");
            return false;
        }

        public void SetJoystickArea(Vector2 v2)
        {
            // Stored in a static on ClickInput, so the value is shared by every ClickInput and
            // survives disabling and re-enabling clicks.
            ClickInput.ms_JoystickArea = v2;
        }

        public Vector2 GetJoystickArea()
        {
            return ClickInput.ms_JoystickArea;
        }

        //设置控制点击范围
        public void SetUiRect(GameObject obj)
        {
            // Every failure path clears m_IsUiTouch, so UI taps and swipes stop being reported
            // instead of testing a stale rectangle.
            if (!m_TouchEnable)
            {
                m_IsUiTouch = false;
                return;
            }
            if (obj == null)
            {
                m_IsUiTouch = false;
                return;
            }
            Camera cam = NGUITools.FindCameraForLayer(obj.layer);
            if (cam == null)
            {
                m_IsUiTouch = false;
                return;
            }
            m_IsUiTouch = true;
            Transform trans = obj.GetComponent<Transform>();
            // World-space widget bounds are projected through the UI camera, and the rect spans
            // the projected min to max corners. For example, min (100, 50) and max (300, 150) give
            // x 100, y 50, width 200, height 100.
            Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(trans);
            Vector3 min = cam.WorldToScreenPoint(b.min);
            Vector3 max = cam.WorldToScreenPoint(b.max);
            m_UiRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public void SetTouchArea(int areaType,float xMin,float xMax,float yMin,float yMax)
        {
            if (m_Joystick != null)
            {
                // areaType is cast straight to EasyJoystick.DynamicArea. The rect is built from
                // edges: xMin 0, xMax 400, yMin 0, yMax 300 gives Rect(0, 0, 400, 300).
                m_Joystick.area = (EasyJoystick.DynamicArea)areaType;
                m_Joystick.areaRect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
            }else
            {
                Debug.LogError("joystick is null");
            }
        }

        /// <summary>
        /// Each forwarder skips the call when nobody is subscribed.
        /// </summary>
        void On_ClickCallback(Transform tran)
        {
            if (OnClickedCallback != null)
            {
                OnClickedCallback(tran);
            }
        }

        void On_PointClickCallback(Vector3 pos)
        {
            if (OnPointClickCallback != null)
            {
                OnPointClickCallback(pos);
            }
        }

        void On_UIClickCallback(Transform trans, Vector3 screenPos)
        {
            if (OnUIClickCallback != null)
            {
                OnUIClickCallback(trans, screenPos);
            }
        }

        /// <summary>
        /// Passes the position through unchanged, unlike On_JoystickMove, which remaps the stick
        /// axes.
        /// </summary>
        void JoystickMove(Vector3 pos)
        {
            if (OnJoystickMove != null)
            {
                OnJoystickMove(pos);
            }
        }

        void JoystickMoveEnd(Vector3 pos)
        {
            if (OnJoystickMoveEnd != null)
            {
                OnJoystickMoveEnd(pos);
            }
        }

        void JoystickMoveDown()
        {
            if (OnJoystickMoveDown != null)
            {
                OnJoystickMoveDown();
            }
        }

        void JoystickMoveUp()
        {
            if (OnJoysticMoveUp != null)
            {
                OnJoysticMoveUp();
            }
        }

        /// <summary>
        /// Enabling an already enabled joystick rebuilds it, which discards settings made through
        /// SetTouchArea.
        /// </summary>
        public void SetJoystickEnable(bool b)
        {
            if (b)
            {
                InitJoystick();
            }
            else
            {
                FinalJoystick();
            }
        }

        public void SetClickEnable(bool b)
        {
            if (b)
            {
                InitClick();
            }
            else
            {
                FinalClick();
            }
        }

        public void SetTouchEnable(bool b)
        {
            if (b)
            {
                InitTouch();
            }
            else
            {
                FinalTouch();
            }
        }

        void On_Drag(Gesture gest)
        {
            Vector3 worldPos;
            //获取触点3D位置
            bool b = GetWorldPosByPlane(gest.position, out worldPos);
            GameObject obj = gest.pickObject;
            float dx = gest.deltaPosition.x;
            float dy = gest.deltaPosition.y;
            // OnDrag fires only when the touch ray hits HitPlane. dx and dy are raw pixel deltas,
            // not scaled by screen height the way swipes are.
            if (b && OnDrag != null)
            {
                OnDrag(obj, worldPos, dx, dy);
            }
        }

        void On_DragStart(Gesture gest)
        {
            GameObject obj = gest.pickObject;
            if (OnDragStart != null)
            {
                OnDragStart(obj);
            }
        }

        void On_DragEnd(Gesture gest)
        {
            // The object is picked again at the release point with mask 1024 (the single bit 1 <<
            // 10), so it is whatever lies under the finger on release, not the object picked at
            // drag start.
            GameObject obj = GetGameObjectByTouch(gest.position, 1024);
            if (OnDragEnd != null)
            {
                OnDragEnd(obj);
            }
        }

        void On_Swipe(Gesture gesture)
        {
            Vector2 dir = gesture.position - m_PrevSwipePos;
            // Both axes are divided by screen height so they share a unit. For example, 108 px to
            // the right on a 1080 px tall screen gives an xOffset of 0.1.
            float ratio = 1.0f / Screen.height;
			dir *= ratio;
            float xOffset = dir.x; 
            float yOffset =  dir.y;
            m_PrevSwipePos = gesture.position;
            GameObject obj = gesture.pickObject;
            if (OnSwipe != null)
            {
                OnSwipe(obj, xOffset, yOffset);
            }
        }

        void On_SwipeEnd(Gesture gesture)
        {
            float ratio = 1.0f / Screen.height;
            // Uses the gesture's own deltaPosition instead of m_PrevSwipePos, scaled by screen
            // height in the same way.
            float xOffset = gesture.deltaPosition.x * ratio;
            float yOffset = gesture.deltaPosition.y * ratio;
            GameObject obj = gesture.pickObject;
            if (OnSwipeEnd != null)
            {
                OnSwipeEnd(obj, xOffset, yOffset);
            }
        }

        void On_PinchIn(Gesture gesture)
        {
            // For example, deltaTime 0.02 and deltaPinch 10 give a zoom of 0.05, so the result
            // depends on frame time.
            float zoom = Time.deltaTime * gesture.deltaPinch / 4.0f;//4.0f为缩放速度
            if (OnTouchIn != null)
            {
                OnTouchIn(gesture.pickObject, zoom);
            }
        }

        void On_PinchOut(Gesture gesture)
        {
            float zoom = Time.deltaTime * gesture.deltaPinch / 4.0f;//4.0f为缩放速度
            if (OnTouchOut != null)
            {
                // Negated, so pinching in and out deliver opposite signs for the same deltaPinch
                // magnitude.
                OnTouchOut(gesture.pickObject, -zoom);
            }
        }

        void AddMoveHandler(MoveHandler moveHandler)
        {
            OnJoystickMove += moveHandler;
        }

        void RemoveMoveHandler(MoveHandler moveHandler)
        {
            OnJoystickMove -= moveHandler;
        }

        public void SetClickLayerMask(int[] masks)
        {
            if (m_ClickInput != null)
            {
                // Has effect only while clicks are enabled; InitClick creates a fresh ClickInput,
                // so masks set here do not carry over a rebuild.
                m_ClickInput.m_LayerMasks = masks;
            }
        }
        
        void On_JoystickMove(MovingJoystick move)
        {
            if (OnJoystickMove != null)
            {
                // Maps the stick onto the XZ plane: axis (1, 0) becomes (0, 0, 1) and (0, 1)
                // becomes (-1, 0, 0). m_TempPos is reused, so receivers get a value copy of a
                // shared field.
                m_TempPos.Set(-move.joystickAxis.y, 0, move.joystickAxis.x);
                OnJoystickMove(m_TempPos);
            }
        }

        void On_JoystickMoveDown()
        {
            if (OnJoystickMoveDown != null)
            {
                OnJoystickMoveDown();
            }
        }

        void On_JoystickGUI(Rect zone, Rect touch) { if (OnJoystickGUIEvent != null) OnJoystickGUIEvent(zone, touch); }

        void On_JoystickMoveUp()
        {
            if (OnJoysticMoveUp != null)
            {
                OnJoysticMoveUp();
            }
        }

        void On_JoystickMoveEnd(MovingJoystick moveEnd)
        {
            if (OnJoystickMoveEnd != null)
            {
                // Same axis mapping as On_JoystickMove, applied to the final stick value.
                m_TempPos.Set(-moveEnd.joystickAxis.y, 0, moveEnd.joystickAxis.x);
                OnJoystickMoveEnd(m_TempPos);
            }
        }

        //NGUI点击事件
        void On_UiTap(Gesture gest)
        {
            // Reports a tap only when SetUiRect succeeded and the touch lies inside m_UiRect.
            if (m_IsUiTouch && gest.IsInRect(m_UiRect, false))
            {
                if (OnUiTap != null)
                {
                    OnUiTap(gest.pickObject);
                }
            }
        }

        //NGUI滑动事件
        void On_UiSwip(Gesture gest)
        {
            if (m_IsUiTouch && gest.IsInRect(m_UiRect, false))
            {
                if (OnUiSwip != null)
                {
                    // Pixel delta times frame time, not divided by screen height: 20 px at
                    // deltaTime 0.02 gives 0.4.
                    float xOffset = gest.deltaPosition.x * Time.deltaTime;
                    OnUiSwip(gest.pickObject, xOffset);
                }
            }
        }

        //屏幕点击位置是否在UI中
        bool screenPointInUI(Vector2 inPos)
        {
            Camera currentCamera = UICamera.currentCamera;
            UICamera eventHandler = UICamera.eventHandler;

            // Without NGUI's current camera and event handler, or outside the viewport, the point
            // counts as not over UI.
            if (eventHandler == null || currentCamera == null) return false;

            Vector3 pos = currentCamera.ScreenToViewportPoint(inPos);
            if (pos.x < 0f || pos.x > 1f || pos.y < 0f || pos.y > 1f) return false;

            Ray ray = currentCamera.ScreenPointToRay(inPos);
            // Only layers both rendered by the camera and accepted by the event handler are
            // tested. When rangeDistance is not positive, the ray length falls back to the
            // camera's clip depth.
            int mask = currentCamera.cullingMask & (int)eventHandler.eventReceiverMask;
            float dist = eventHandler.rangeDistance > 0f ? eventHandler.rangeDistance :
                currentCamera.farClipPlane - currentCamera.nearClipPlane;
            RaycastHit hit;
            Physics.Raycast(ray, out hit, dist, mask);
            // A missed raycast leaves hit.collider null, so this check replaces the ignored return
            // value.
            if (hit.collider != null)
            {
                return true;
            }
            return false;
        }

        GameObject GetGameObjectByTouch(Vector2 screenPos, int layerMask)
        {
            if (Camera.main == null)
            {
                return null;
            }
            //构造射线
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0.0f));
            RaycastHit[] hitInfos = null;

            // Looks up to 200 units along the ray. The loop keeps the hit with the smallest
            // distance instead of relying on array order, and no hits leaves closestIndex at -1,
            // which returns null.
            hitInfos = Physics.RaycastAll(ray, 200.0f, layerMask);
            int closestIndex = -1;
            if (hitInfos == null)
            {
                return null;
            }
            for (int i = 0; i < hitInfos.Length; ++i)
            {
                if (closestIndex == -1)
                {
                    closestIndex = i;
                }
                else
                {
                    if(hitInfos[closestIndex].distance > hitInfos[i].distance)
                    {
                        closestIndex = i;
                    }
                }
            }
            if(closestIndex != -1)
            {
                return hitInfos[closestIndex].transform.gameObject;
            }
            return null;
        }

        bool GetWorldPosByPlane(Vector2 screenPos, out Vector3 hitPos)
        {
            hitPos = Vector3.zero;
            if (Camera.main == null)
            {
                return false;
            }
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0.0f));
            float enter;
            // Plane.Raycast fails when the ray is parallel to the plane or the plane lies behind
            // it; hitPos then stays zero and the caller gets false.
            if (HitPlane.Raycast(ray, out enter))
            {
                hitPos = ray.GetPoint(enter);
                return true;
            }
            return false;
        }

        bool On_JoystickAllowTouch(Gesture gesture)
        {
            // Inverts the UI test: a joystick touch is allowed only when the point is not over an
            // NGUI collider.
            bool b = screenPointInUI(gesture.position);
            if (b)
            {
                return false;
            }
            return true;
        }
    }
}
