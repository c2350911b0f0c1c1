using UnityEngine;
using System.Text;
using System;
using Game.Common;
using Engine.PostEffect;
using Engine.CALTENO;
using Engine;

namespace Game
{
	
	public class ConsoleCMDs
	{
		static bool ms_PauseBattle;
		public static void ResetBattlePos()
		{
			Entity tempEntity = null;
			string tempStr = string.Empty;
			Transform tempStartTrans = null;

			Entity logicEntoty = EntityManager.Instance.GetEntityByTag((int)ENTITY_TAG.LOGIC);
			for(int i=(int)ECamps.BLUE;i<(int)ECamps.MAX;i++)
			{
				int [] entityIds = LuaCommandManager.Instance.Call_GetEntityIdsByCamp(i);
				if(entityIds != null)
				{
					for (int j = 0; j < entityIds.Length; j++)
					{
						int tempEntityId = entityIds[j];
						if(tempEntityId >= 0)
						{
							if(i == (int)ECamps.BLUE)
							{
								tempStr = string.Format("blue_{0}",(j+1));	
							}
							else if(i == (int)ECamps.RED)
							{
								tempStr = string.Format("red_{0}",(j+1));
							}

							tempStartTrans = logicEntoty.GetEntityTrans(tempStr);

							tempEntity = EntityManager.Instance.GetEntity(tempEntityId);
							if(tempEntity != null && tempStartTrans != null)
							{
								tempEntity.SetPositon(tempStartTrans.position);
								tempEntity.BattleSpawnPos = tempStartTrans.position;
							}
						}
					}
				}
			}
		}

		public static void PauseBattle()
		{
			LuaCommandManager.Instance.SendCommand(ECmdType.PauseBattle,1,ms_PauseBattle);
			LuaCommandManager.Instance.SendCommand(ECmdType.PauseBattle,2,ms_PauseBattle);
			ms_PauseBattle = !ms_PauseBattle;
		}

		public static void SetRimState(bool enable)
		{
			GameObject goRoot = GameObject.Find("render_root");
			if(goRoot != null)
			{
				ShaderGlobalProperty shaderGlobal = goRoot.GetComponent<ShaderGlobalProperty>();
				if(shaderGlobal != null)
				{
					if(enable)
					{
						shaderGlobal.ClearRimColor();
					}else
					{
						shaderGlobal.ResetRimColor();
					}
				}
			}
		}
	}

	class ConsoleUIHelper
	{
		//浮点滑块
		public static float FloatField(Rect fullRect, float cur, float step)
		{
			Rect tempRect = fullRect;
			tempRect.width = fullRect.width * 0.125f;
			if(GUI.Button(tempRect, "--") )
			{
				return cur - step * 10;
			}
			tempRect.x = tempRect.x + tempRect.width;
			if(GUI.Button(tempRect, "-") )
			{
				return cur - step;
			}
			tempRect.x = tempRect.x + tempRect.width;
			tempRect.width = fullRect.width * 0.5f;
			GUI.Label(tempRect,cur.ToString());
			
			tempRect.x = tempRect.x + tempRect.width;
			tempRect.width = fullRect.width * 0.125f;
			if(GUI.Button(tempRect, "+") )
			{
				return cur+ step;
			}
			tempRect.x = tempRect.x + tempRect.width;
			tempRect.width = fullRect.width * 0.125f;
			if(GUI.Button(tempRect, "++") )
			{
				return cur + step * 10;
			}

			return cur;
		}
	}

	public class BoolActionNode : ConsoleNode
	{
		public Action m_OnClick;
		public Action<Rect> m_OnGUI;
		public Action m_OnUpdate;
		protected bool m_On;
		public override string Name
		{
			get{return m_Name + "_" + m_On.ToString();}
		}
		public BoolActionNode(Action<bool> onClick)
		{
			m_OnClick = ()=>
			{
				if(onClick != null)
				{
					m_On = !m_On;
					onClick(m_On);
				}
			};
		}

		public override void OnClick()
		{
			if(m_OnClick != null)
				m_OnClick();
		}

		public override void Update()
		{
			if(m_OnUpdate != null)
				m_OnUpdate();
		}

		public override void OnDraw(UnityEngine.Rect rect)
		{
			if(m_OnGUI != null)
				m_OnGUI(rect);
		}
	}

	public class GlowAction : BoolActionNode
	{
		private Color m_GlowColor = Color.black;

		public GlowAction(Action<bool> onClick)
			: base (onClick)
		{
		}

		public override void OnDraw(UnityEngine.Rect rect)
		{
			if (!m_On)
			{
				return;
			}

			GameObject goRoot = GameObject.Find(ShaderGlobalProperty.ms_Name);
			if (goRoot == null)
			{
				return;
			}
			ShaderGlobalProperty shaderGlobal = goRoot.GetComponent<ShaderGlobalProperty>();
			if (shaderGlobal == null)
			{
				return;
			}

			Rect uiRect = rect;
			uiRect.height = Screen.height * 0.1f; 
			uiRect.x += rect.width * 0.1f;
			uiRect.width = rect.width * 0.8f;
			Color oriColor = shaderGlobal.GlowColor;
			Color newColor = shaderGlobal.GlowColor;
			float input_const = 1.0f/255.0f;
			GUI.Label(uiRect, "辉光颜色" + oriColor.ToString());

			uiRect.y = uiRect.y + uiRect.height;
			newColor.r = ConsoleUIHelper.FloatField(uiRect, oriColor.r * 255, 1) * input_const;
			if (newColor.r <= 0)
			{
				newColor.r = 0;
			}
			if (newColor.r >= 1)
			{
				newColor.r = 1;
			}

			uiRect.y = uiRect.y + uiRect.height;
			newColor.g = ConsoleUIHelper.FloatField(uiRect, oriColor.g * 255, 1) * input_const;
			if (newColor.g <= 0)
			{
				newColor.g = 0;
			}
			if (newColor.g >= 1)
			{
				newColor.g = 1;
			}

			uiRect.y = uiRect.y + uiRect.height;
			newColor.b = ConsoleUIHelper.FloatField(uiRect, oriColor.b * 255, 1) * input_const;
			if (newColor.b <= 0)
			{
				newColor.b = 0;
			}
			if (newColor.b >= 1)
			{
				newColor.b = 1;
			}

			uiRect.y = uiRect.y + uiRect.height;
			GUI.Label(uiRect, "影响范围" + oriColor.a.ToString());

			uiRect.y = uiRect.y + uiRect.height;
			newColor.a = ConsoleUIHelper.FloatField(uiRect, oriColor.a * 255, 1) * input_const;
			if (newColor.a <= 0)
			{
				newColor.a = 0;
			}
			if (newColor.a >= 1)
			{
				newColor.a = 1;
			}
			if (newColor != oriColor)
			{
				shaderGlobal.m_GlobalGlowColor = newColor;
			}

			if(PostEffectManager.Instance.MainCamera != null)
			{
				PostEffectGlow pegl = PostEffectManager.Instance.MainCamera.GetComponent<PostEffectGlow>();
				if(pegl != null)
				{
					uiRect.y = uiRect.y + uiRect.height;
					GUI.Label(uiRect, "辉光强度" + oriColor.a.ToString());
					
					uiRect.y = uiRect.y + uiRect.height;
					pegl.Intensity = ConsoleUIHelper.FloatField(uiRect, pegl.Intensity, 0.02f);
				}
			}
			
		}
	}

	public class ColorCorrectionAction : BoolActionNode
	{
		public ColorCorrectionAction(Action<bool> onClick)
			:base(onClick)
		{
		}

		public override void OnDraw (Rect rect)
		{
			if(!m_On)
				return;

			Camera cam = PostEffectManager.Instance.MainCamera;
			if(cam == null)
				return;

			PostEffectAmplifyColor peac  = cam.GetComponent<PostEffectAmplifyColor>();
			if(peac == null)
				return;

			Rect uiRect = rect;
			uiRect.height = Screen.height*0.1f;
			uiRect.x += rect.width * 0.2f;
			uiRect.width = rect.width * 0.4f;

			string color = string.Empty;

			uiRect.y += uiRect.height;
			if(GUI.Button(uiRect,"Color1"))
			{
				color = "color_c_1";
			}
			
			uiRect.y += uiRect.height;
			if(GUI.Button(uiRect,"Color2"))
			{
				color = "color_c_2";
			}

			uiRect.y += uiRect.height;
			if(GUI.Button(uiRect,"Color3"))
			{
				color = "color_c_3";
			}

			uiRect.y += uiRect.height;
			if(GUI.Button(uiRect,"Color4"))
			{
				color = "color_c_4";
			}

			uiRect.y += uiRect.height;
			if(GUI.Button(uiRect,"Color5"))
			{
				color = "color_c_5";
			}

			if(!string.IsNullOrEmpty(color))
			{
				peac.SetLutTex(color);
			}
		}
	}

	public class LuaConsole : ConsoleNode
	{
		protected int m_LuaDesc;
		protected int m_LuaAction;

		public static void LuaConsoleInit()
		{
			UniLua.ILuaState lua= LibCore.GetLuaContex().Lua;
			lua.GetGlobal("GMCmd");
			if(lua.Type(-1) != UniLua.LuaType.Table)
			{ lua.Pop(1); return; }
			int iRef = lua.GetTop();
			lua.PushNil();
			while( lua.Next(iRef) )
			{
				string path = lua.ToString(-2);
				if(lua.Type(-1) == UniLua.LuaType.Function)
				{
					lua.PushValue(-1);
					int nDefault = lua.L_Ref((int)UniLua.LuaIndexes.REGISTRY);
					if(nDefault != 0)
					{
						SingletonMonoBehaviour<GameConsole>.Instance.AddNode(path,new LuaConsole(nDefault));
					}
				}
				else if( lua.Type(-1) == UniLua.LuaType.Table)
				{
					int tableRef = lua.GetTop();
					lua.PushNil();
					int actionRef = 0;
					int descRef = 0;
					while (lua.Next(tableRef))
					{
						UniLua.LuaType t = lua.Type( -1 );
						if(t == UniLua.LuaType.Function)
						{
							if(lua.ToString(-2) == "Action")
							{
								lua.PushValue(-1);
								actionRef = lua.L_Ref((int)UniLua.LuaIndexes.REGISTRY);
							}
							
							if(lua.ToString(-2) == "Desc")
							{
								lua.PushValue(-1);
								descRef = lua.L_Ref((int)UniLua.LuaIndexes.REGISTRY);
							}
						}
						lua.Pop(1);
					}

					if (actionRef != 0
						|| descRef != 0)
					{
						SingletonMonoBehaviour<GameConsole>.Instance.AddNode(path,new LuaConsole(actionRef, descRef));
					}
				}
				else
				{
					GameLog.LogWarning(string.Format("Lua ConsoleNode Error {0} {1} "
				                                      , lua.Type(-1).ToString ()
										              , lua.ToString(-1)));
				}
				lua.Pop(1);
			}	
			lua.Pop(1);
		}
		
		public override string Name
		{
			get
			{	
				if(m_LuaDesc != 0)
				{
					UniLua.ILuaState lua= LibCore.GetLuaContex().Lua;
					lua.RawGetI((int)UniLua.LuaIndexes.REGISTRY,m_LuaDesc);
					if(lua.PCall(0,1,0) != UniLua.ThreadStatus.LUA_OK)
					{
						UnityEngine.Debug.LogError( lua.ToString(-1) );
						lua.Pop(1);
						return m_Name;
					}
					string result = lua.ToString(-1);
					lua.Pop(1);
					return result;
				}
				return m_Name;
			}
		}

		public LuaConsole(int luaAction)
		{
			m_LuaAction = luaAction;
		}

		public LuaConsole(int luaAction, int luaDesc)
		{
			m_LuaDesc = luaDesc;
			m_LuaAction = luaAction;
		}

		public override void OnClick()
		{
			if(m_LuaAction != 0)
			{
				UniLua.ILuaState lua= LibCore.GetLuaContex().Lua;
				lua.RawGetI((int)UniLua.LuaIndexes.REGISTRY,m_LuaAction);
				if(lua.PCall(0, 0, 0) != UniLua.ThreadStatus.LUA_OK)
				{
					UnityEngine.Debug.LogError( lua.ToString(-1) );
					lua.Pop(1);
				}
			}
		}
	}

	public class ActionNode : ConsoleNode
	{
		public Action m_OnClick;
		public Action<Rect> m_OnGUI;
		public Action m_OnUpdate;

		public ActionNode()
		{   
		}

		public ActionNode(string name,Action onClick)
		{
			m_Name = name;
			m_OnClick = onClick;
		}

		public ActionNode(Action onClick)
		{
			m_OnClick = onClick;
		}

		public ActionNode(Action onClick ,Action<Rect> onGUI, Action onUpdate)
		{
			m_OnClick = onClick;
			m_OnGUI = onGUI;
			m_OnUpdate = onUpdate;
		}
		public override void OnClick()
		{
			if(m_OnClick != null)
				m_OnClick();
		}
		
		public override void Update()
		{
			if(m_OnUpdate != null)
				m_OnUpdate();
		}
		
		public override void OnDraw(UnityEngine.Rect rect)
		{
			if(m_OnGUI != null)
				m_OnGUI(rect);
		}
	}

	public class GMActionNode : ConsoleNode
	{
		string m_TxtDefault = string.Empty;
		public override void OnDraw (Rect rect)
		{
			Rect rectText = rect;
			rectText.height = Screen.height*0.1f;
			rectText.width = Screen.width*0.5f;
			m_TxtDefault = GUI.TextArea(rectText,m_TxtDefault);

			rectText.y = Screen.height*0.1f;
			rectText.width = Screen.width * 0.2f;
			if(GUI.Button(rectText,"发送") && !string.IsNullOrEmpty(m_TxtDefault))
			{
				LuaCommandManager.Instance.SendCommand(ECmdType.GM,m_TxtDefault);
			}
		}
	}

	public class DrawBattleRootHelper : MonoBehaviour
	{		
		Transform m_Root;
		Transform m_BlueRoot;
		Transform m_RedRoot;
		Transform m_BlueSide;
		Transform m_RedSide;
		Transform m_Trans;
		public static void Show()
		{
			Transform trans = EntityManager.Instance.GetBattleTrans(GameConfig.BattleCenterName,ECamps.BLUE,default(EBattlePosIndex));
			if(trans == null)
				return;
			DrawBattleRootHelper script = trans.GetComponent<DrawBattleRootHelper>();
			if(script == null)
			{
				trans.gameObject.AddComponent<DrawBattleRootHelper>();
			}
			else
			{
				DestroyImmediate(script);
			}
		}


		void Awake()
		{
			m_Trans = transform;
			m_Root = EntityManager.Instance.GetBattleTrans(GameConfig.BattleCenterName, ECamps.BLUE, default(EBattlePosIndex));
			m_BlueRoot = EntityManager.Instance.GetBattleTrans(GameConfig.SelfCenterName, ECamps.BLUE, default(EBattlePosIndex));
			m_RedRoot = EntityManager.Instance.GetBattleTrans(GameConfig.OtherCenterName, ECamps.BLUE, default(EBattlePosIndex));
			if (m_BlueRoot != null && m_BlueRoot.childCount > 0)
			{
				m_BlueSide = m_BlueRoot.GetChild(0);
			}

			if (m_RedRoot != null && m_RedRoot.childCount > 0)
			{
				m_RedSide = m_RedRoot.GetChild(0);
			}
		}

		void OnDrawGizmos()
		{		
			if (m_Root != null)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(m_Root.position, 0.5f);
			}
			else
			{
				return;
			}
			
			if (m_BlueRoot != null)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(m_BlueRoot.position, 0.5f);
			}

			if (m_RedRoot != null)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(m_RedRoot.position, 0.5f);
			}
			
			if (m_BlueSide != null)
			{
				Gizmos.color = Color.blue;
				for (int i = 0, iMax = m_BlueSide.childCount; i < iMax; ++i)
				{
					Vector3 pos = m_BlueSide.GetChild(i).position;
					Gizmos.DrawSphere(pos, 0.5f);
					Gizmos.DrawLine(pos, m_Root.position);
				}
			}
			
			if (m_RedSide != null)
			{
				Gizmos.color = Color.red;
				for (int i = 0, iMax = m_RedSide.childCount; i < iMax; ++i)
				{
					Vector3 pos = m_RedSide.GetChild(i).position;
					Gizmos.DrawSphere(pos, 0.5f);
					Gizmos.DrawLine(pos, m_Root.position);
				}
			}					
		}
	}

	public class GameConsole : SingletonMonoBehaviour<GameConsole>
	{
		public static Int32 ms_ButtonCount = 10;
		public static float ms_ButtonWidth = 0.2f;
		StringBuilder m_StrBuilder = new StringBuilder(32);
		bool m_Enable;
		public bool Enable
		{
			get
			{
				return m_Enable;
			}
			set
			{
				m_Enable = value;
				if(m_Enable)
				{
					Reset();
				}
			}
		}

		public ConsoleNode m_CurNode;
		public ConsoleNode m_RenderNode;
		public Int32 m_ChildIndex;

		void Start()
		{
		}

		public void Reset()
		{
			Clear();

			AddNode("基本信息/资源统计",new BasicInfo());

			AddNode("GM命令",new GMActionNode());
			AddNode("战斗信息",new BattleInfo());
#if !ILRuntime
			AddNode("效果/关闭边缘光",new BoolActionNode((bool b)=>{
				ConsoleCMDs.SetRimState(b);
			}));

			AddNode("效果/辉光",new GlowAction((bool b)=>{
				PostEffectManager.Instance.SetPostEffectState(EPostEffectType.PE_Glow,b);
			}));

			AddNode("效果/颜色校正",new ColorCorrectionAction((bool b)=>{
				PostEffectManager.Instance.SetPostEffectState(EPostEffectType.PE_ColorCorrection,b);
			}));

			AddNode("效果/屏幕渐变",new BoolActionNode((bool b)=>{
				PostEffectManager.Instance.SetPostEffectState(EPostEffectType.PE_Gradual,b);
			}));

			AddNode("效果/相机振动",new CameraShake());

			AddNode("Battle/暂停战斗",new ActionNode(ConsoleCMDs.PauseBattle));
			AddNode("Battle/显示战斗位置",new ActionNode(DrawBattleRootHelper.Show));
			AddNode("Battle/同步战斗位置",new ActionNode(ConsoleCMDs.ResetBattlePos));
#endif
			AddNode("UI/显示资源名", new BoolActionNode((bool b)=>{
				CALTENOSpawner.AppendUIName = b;
			}));

			LuaConsole.LuaConsoleInit ();
		}

		public override void Clear()
		{
			m_CurNode = null;
			m_RenderNode = null;
		}

		public void AddNode(string path , ConsoleNode node)
		{
			if(m_CurNode == null)
			{
				m_CurNode = new ActionNode("Close",Close);
			}

			m_CurNode.Add(path,node);
		}

		void Update()
		{
			if(Enable && m_CurNode != null)
			{
				m_CurNode.Update();
			}
			if(Enable && m_RenderNode != null)
			{
				m_RenderNode.Update();
			}
		}

		void Close()
		{
			Enable = false;
		}

		void OnGUI()
		{
			if(!Enable)
				return;

			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.skin.label.normal.textColor = Color.green;

			GUI.skin.button.alignment = TextAnchor.MiddleCenter;
			GUI.skin.button.normal.textColor = Color.yellow;

			Rect rectButton = new Rect(0,0,ms_ButtonWidth * Screen.width,Screen.height);
			Rect rectRender = new Rect(ms_ButtonWidth * Screen.width,0,Screen.width * (1 - ms_ButtonWidth),Screen.height);
			float itemHeight = rectButton.height / ms_ButtonCount;
			int buttonCount = 1;
			Rect rectButtonChild = new Rect(rectButton);
			rectButtonChild.height = itemHeight;
			
			if(GUI.Button(rectButtonChild,"<--后退"))
			{
				if(m_CurNode != null && m_CurNode.m_Parent != null)
				{
					m_CurNode = m_CurNode.m_Parent;
					m_RenderNode = m_CurNode;
					m_ChildIndex = 0;
				}else
				{
					Close();
				}
			}
			
			rectButtonChild.y += rectButtonChild.height;
			++buttonCount;
			if(m_CurNode != null)
			{
				if(GUI.Button(rectButtonChild,m_CurNode.Name))
				{
					m_CurNode.OnClick();
				}
				rectButtonChild.y += rectButtonChild.height;
				++buttonCount;
			}		
			if(m_CurNode != null && m_CurNode.m_Children != null)
			{
				Rect rectChildren = new Rect(rectButtonChild);
				rectChildren.x = rectChildren.x + rectChildren.width * 0.2f;
				rectChildren.width = rectChildren.width - rectChildren.width * 0.2f;
				for (int i = m_ChildIndex; i < m_CurNode.m_Children.Count && buttonCount < ms_ButtonCount; ++i)
				{
					ConsoleNode node = m_CurNode.m_Children[i];
					if(node != null)
					{
						bool bHaveChild = (node.m_Children != null && node.m_Children.Count > 0);
						
						m_StrBuilder.Length = 0;
						m_StrBuilder.AppendFormat("{0}{1}",node.Name,bHaveChild?"=>":string.Empty);
												
						if(GUI.Button(rectChildren,m_StrBuilder.ToString()))
						{
							if(node.m_Children == null || node.m_Children.Count==0)
							{
								node.OnClick();
							}
							else 
							{
								m_CurNode = node;
								m_ChildIndex = 0;
							}
							
							m_RenderNode = node;
							break;
						}
						
						rectButtonChild.y += rectButtonChild.height;
						rectChildren.y += rectChildren.height;
						++buttonCount;
					}
				}
				
				if(buttonCount >= ms_ButtonCount)
				{
					Rect rectPage = new Rect(rectChildren);
					rectPage.width *= 0.5f;
					if(GUI.Button(rectPage,"上一个"))
					{
						if(m_CurNode.m_Children !=null)
							m_ChildIndex = Mathf.Max(0,m_ChildIndex - 1);
					}
					
					rectPage.x += rectPage.width;
					if(GUI.Button(rectPage,"下一个"))
					{
						m_ChildIndex = Mathf.Min( (m_CurNode.m_Children.Count + 3 - ms_ButtonCount),Mathf.Min(m_CurNode.m_Children.Count - 1,m_ChildIndex + 1));
					}
					
					rectButtonChild.y += rectButtonChild.height;
					++buttonCount;
				}
			}
			if(m_RenderNode != null && Enable)
			{
				m_RenderNode.OnDraw(rectRender);
			}
		}
	}
}
