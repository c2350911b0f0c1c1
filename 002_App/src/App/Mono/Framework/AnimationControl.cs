/*
 * Loads a CSV table of transitions between animation sub-states and answers two questions: whether
 * to cross-fade between two states and for how long, and which state follows a state by default.
 * AnimStateTrans.CreateTrans parses one cell, and InitTransMap fills two static arrays indexed by
 * AnimStateIndex values. GetCrossFadeTime and GetNextState convert EAnimationSubState values to
 * those indices through AnimStateToIndex before they read the arrays. GetCrossFadeTime loads the
 * table on first use but GetNextState does not, so GetNextState returns its input until the table
 * has been loaded.
 */
using System;
using UnityEngine;
using Game.Common;
using Engine.Resource;

public class AnimStateTrans
{
	public bool					trans = false;
	public float				crossFadeTime = 0.0f;
	/// <summary>
	/// One cell encodes a transition. A negative or unparsable value means no transition. A value
	/// from 0 up to just under 10 is a cross-fade time. A value of 10 or more marks the target as
	/// the default next state and fades for the value minus 10. For example, "0.3" gives a
	/// transition with fade 0.3, "10.25" gives the default state with fade 0.25, and "" gives no
	/// transition.
	/// </summary>
	public static AnimStateTrans CreateTrans(string param, out bool isDefaultState)
	{
		AnimStateTrans trans = new AnimStateTrans();
		isDefaultState = false;
		float time = -1.0f;
		// The invariant culture makes "0.25" parse the same way whatever the device locale is.
		if(!float.TryParse(param, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out time))
		{
			Debug.LogWarning( string.Format( "AnimStateTrans::CreateTrans({0}, {1}) faild", param, isDefaultState ) );
			time = -1.0f;
		}
		
		if(time < 0.0f)
		{
			trans.trans = false;
		}
		else
		{
			trans.trans = true;
			if(	time >= 10.0f )
			{
				isDefaultState = true;
				trans.crossFadeTime = time - 10.0f;
			}
			else
				trans.crossFadeTime = time;
		}

		return trans;
	}
}
public class AnimationControl
{
	/// <summary>
	/// Changing ConfigPath does not reload anything until InitTransMap is called with reinit true.
	/// </summary>
	static string	ms_ConfigPath = "Config/base_anim_controller.csv";
	public static string ConfigPath
	{
		get { return ms_ConfigPath; }
		set { ms_ConfigPath = value; }
	}
	/// <summary>
	/// Indexed [from, to] by AnimStateIndex values. Both arrays are shared by every caller.
	/// </summary>
	private static AnimStateTrans[,]	ms_transMap = null;
	/// <summary>
	/// Rows that have no cell of 10 or more keep the enum's zero value.
	/// </summary>
	private static EAnimationSubState[]	ms_defaultNextState= null;

	/// <summary>
	/// Returns 0 on success and also on a missing or empty config, which is only logged; returns -1
	/// if an exception is thrown. The table is built once unless reinit is true.
	/// </summary>
	public static int InitTransMap(bool reinit)
	{
		try
		{
			if(ms_transMap == null || reinit)
			{
				string str = ResourceManager.Instance.ReadConfig(ConfigPath);
				if( string.IsNullOrEmpty( str ) )
				{
					Debug.LogError( "AnimationControl::InitTransMap openConfig faild " + ConfigPath );

					return 0;
				}
				// A trailing newline guarantees that Split ends with one empty element. That
				// element and the header are why count is lines.Length - 2: a header plus three
				// data rows splits into five elements, which gives a 3x3 table.
				if(str[str.Length - 1] != '\n') str += "\n";
				string[] lines = str.Split('\n');
				if(lines == null || lines.Length < 2)
				{
					Debug.LogError("AnimationControl::InitTransMap config is empty " + ConfigPath );

					return 0;
				}
				int count = lines.Length - 2;
				ms_transMap = new AnimStateTrans[count,count];
				ms_defaultNextState = new EAnimationSubState[count];

				// Starting at -1 skips the header line, so the first data line fills row 0. The
				// final empty element writes nothing, because its single cell is consumed by the
				// column skip.
				int transRow = -1;
				for(int i=0; i<lines.Length; i++)
				{
					if(transRow < 0)
					{
						transRow++;
					}
					else
					{
						string row = lines[i];
						string[] transes = row.Split(',');
						// Starting at -2 skips the first two cells of each row, so in
						// "a,b,0.2,10.1" cell 0.2 goes to column 0 and 10.1 goes to column 1,
						// which becomes that row's default next state.
						int transCol = -2;
						for(int j=0; j<transes.Length; j++)
						{
							if(transCol < 0)
							{
								transCol++;
							}
							else
							{
								bool isDefaultState = false;
								AnimStateTrans trans = AnimStateTrans.CreateTrans( transes[j], out isDefaultState );
								ms_transMap[transRow,transCol] = trans;
								if(isDefaultState)
								{
									// If a row has several cells of 10 or more, the last one sets
									// the default.
									ms_defaultNextState[transRow] = IndexToAnimState( transCol );
								}
								
								transCol ++;
							}
						}
						
						transRow++;
					}
				}
			}
		}
		catch( Exception e )
		{
			GameLog.LogError( string.Format( "InitTransMap %s", e.ToString() ) );
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Returns the transition entry, not a number. It is null when either state has no index, when
	/// the table failed to load, or when an exception is thrown.
	/// </summary>
	public static AnimStateTrans GetCrossFadeTime(int current, int next)
	{
		AnimStateTrans ret = null;
		try
		{
			InitTransMap(false);
			int i_cur = AnimStateToIndex( current );
			int i_next = AnimStateToIndex( next );
			if((i_cur >= 0) && (i_next >= 0))
			{
				ret = ms_transMap[i_cur,i_next];
			}
		}
		catch( Exception e )
		{
			GameLog.LogError( string.Format( "GetCrossFadeTime %d->%d %s", current, next, e.ToString() ) );
		}
		
		return ret;
	}
	
	/// <summary>
	/// Falls back to current when the state has no index, or when the table has not been loaded; in
	/// that case the null array throws and the empty catch swallows it.
	/// </summary>
	public static int GetNextState(int current)
	{
		int state = current;
		try
		{
			int idx = AnimStateToIndex( current );
			if(idx >= 0)
			{
				state = (int)ms_defaultNextState[idx];
			}
		}
		catch
		{
		}

		return state;
	}

	/// <summary>
	/// Unmapped sub-states give -1, which both readers treat as "no entry". The warning is logged
	/// only in debug builds.
	/// </summary>
	public static int AnimStateToIndex( int subState )
	{
		int idx = -1;
		switch( (EAnimationSubState)subState )
		{
			case EAnimationSubState.Idle1min:			idx = (int)AnimStateIndex.Index_Idle1min;	break;
			case EAnimationSubState.Idle1:				idx = (int)AnimStateIndex.Index_Idle1;break;
			case EAnimationSubState.Idle2:				idx = (int)AnimStateIndex.Index_Idle2;break;	
			case EAnimationSubState.Relax:				idx = (int)AnimStateIndex.Index_Relax;break;	
			case EAnimationSubState.Walk:				idx = (int)AnimStateIndex.Walk;break;
			case EAnimationSubState.Run:				idx = (int)AnimStateIndex.Run;break;	
			case EAnimationSubState.BattleIdle:			idx = (int)AnimStateIndex.BattleIdle;break;	

			case EAnimationSubState.AnimSkillBeg1001:	idx = (int)AnimStateIndex.SkillBeg;break;
			case EAnimationSubState.AnimSkillCast1002:	idx = (int)AnimStateIndex.SkillCast1002;break;
			case EAnimationSubState.AnimSkillEnd1003:	idx = (int)AnimStateIndex.SkillEnd;break;
			case EAnimationSubState.AnimSkillCast1004:	idx = (int)AnimStateIndex.SkillCast1004;break;
			case EAnimationSubState.AnimSkillCast1005:	idx = (int)AnimStateIndex.SkillCast1005;break;

			case EAnimationSubState.AnimSkillCasting2001:	idx = (int)AnimStateIndex.SkillCasting;break;
			case EAnimationSubState.AnimHurtBeg3001:	idx = (int)AnimStateIndex.HurtBeg;break;
			case EAnimationSubState.AnimHurtEnd3002:	idx = (int)AnimStateIndex.HurtEnd;break;
			case EAnimationSubState.AnimDeath5001:		idx = (int)AnimStateIndex.Death;break;

			case EAnimationSubState.AnimSwimIdle6001:	idx = (int)AnimStateIndex.SwimIdle;break;
			case EAnimationSubState.AnimSwimForward7001:	idx = (int)AnimStateIndex.SwimMoveForward;break;
			case EAnimationSubState.AnimSwimBack7002:		idx = (int)AnimStateIndex.SwimMoveBack;break;
			case EAnimationSubState.AnimSwimLeft7003:		idx = (int)AnimStateIndex.SwimMoveLeft;break;
			case EAnimationSubState.AnimSwimRight7004:		idx = (int)AnimStateIndex.SwimMoveRight;break;
			case EAnimationSubState.AnimSwimForwardLeft7005:	idx = (int)AnimStateIndex.SwimMoveForwardLeft;break;
			case EAnimationSubState.AnimSwimForwardRight7006:	idx = (int)AnimStateIndex.SwimMoveForwardRight;break;
			case EAnimationSubState.AnimSwimBackLeft7007:	idx = (int)AnimStateIndex.SwimMoveBackLeft;break;
			case EAnimationSubState.AnimSwimBackRight7008:	idx = (int)AnimStateIndex.SwimMoveBackRight;break;
			case EAnimationSubState.AnimSwimRun7009:	idx = (int)AnimStateIndex.SwimRun;break;
			case EAnimationSubState.AnimSwimRun7010:	idx = (int)AnimStateIndex.SwimSlowRun;break;

			case EAnimationSubState.AnimFlyIdle1:		idx = (int)AnimStateIndex.Fly; break;
			default: 
			{
				if(Debug.isDebugBuild)
				{
					GameLog.LogWarning("state not found " + subState);
				}
				idx = -1;
			}
			break;
		}
		return idx;
	}

	/// <summary>
	/// Inverse of AnimStateToIndex, except that it has no case for AnimStateIndex.Fly. Any index it
	/// does not handle returns the enum's zero value.
	/// </summary>
	public static EAnimationSubState IndexToAnimState( int idx )
	{
		EAnimationSubState subState = 0;
		switch((AnimStateIndex)idx)
		{
			case AnimStateIndex.Index_Idle1min:subState = EAnimationSubState.Idle1min;break;	
			case AnimStateIndex.Index_Idle1:subState = EAnimationSubState.Idle1;break;
			case AnimStateIndex.Index_Idle2:subState = EAnimationSubState.Idle2;break;	
			case AnimStateIndex.Index_Relax:subState = EAnimationSubState.Relax;break;
			case AnimStateIndex.Walk:subState = EAnimationSubState.Walk;break;
			case AnimStateIndex.Run:subState = EAnimationSubState.Run;break;	
			case AnimStateIndex.BattleIdle:subState = EAnimationSubState.BattleIdle;break;

			case AnimStateIndex.SkillBeg:subState = EAnimationSubState.AnimSkillBeg1001;break;
			case AnimStateIndex.SkillCast1002:subState = EAnimationSubState.AnimSkillCast1002;break;
			case AnimStateIndex.SkillEnd:subState = EAnimationSubState.AnimSkillEnd1003;break;
			case AnimStateIndex.SkillCast1004:subState = EAnimationSubState.AnimSkillCast1004;break;
			case AnimStateIndex.SkillCast1005:subState = EAnimationSubState.AnimSkillCast1005;break;

			case AnimStateIndex.SkillCasting:subState = EAnimationSubState.AnimSkillCasting2001;break;
			case AnimStateIndex.HurtBeg:subState = EAnimationSubState.AnimHurtBeg3001;break;
			case AnimStateIndex.HurtEnd:subState = EAnimationSubState.AnimHurtEnd3002;break;

			case AnimStateIndex.Death:subState = EAnimationSubState.AnimDeath5001;break;

			case AnimStateIndex.SwimIdle :	subState = EAnimationSubState.AnimSwimIdle6001;	break;
			case AnimStateIndex.SwimMoveForward :	subState = EAnimationSubState.AnimSwimForward7001;	break;
			case AnimStateIndex.SwimMoveBack :	subState = EAnimationSubState.AnimSwimBack7002;	break;
			case AnimStateIndex.SwimMoveLeft : subState = EAnimationSubState.AnimSwimLeft7003; break;
			case AnimStateIndex.SwimMoveRight : subState = EAnimationSubState.AnimSwimRight7004; break;
			case AnimStateIndex.SwimMoveForwardLeft : subState = EAnimationSubState.AnimSwimForwardLeft7005; break;
			case AnimStateIndex.SwimMoveForwardRight : subState = EAnimationSubState.AnimSwimForwardRight7006; break;
			case AnimStateIndex.SwimMoveBackLeft : subState = EAnimationSubState.AnimSwimBackLeft7007; break;
			case AnimStateIndex.SwimMoveBackRight : subState = EAnimationSubState.AnimSwimBackRight7008; break;
			case AnimStateIndex.SwimRun: subState = EAnimationSubState.AnimSwimRun7009; break;
			case AnimStateIndex.SwimSlowRun: subState = EAnimationSubState.AnimSwimRun7010; break;
			default:
			{
				if(Debug.isDebugBuild)
				{
					GameLog.LogWarning("idx to state not found " + idx);
				}
			}
			break;
		}

		return subState;
	}
}
