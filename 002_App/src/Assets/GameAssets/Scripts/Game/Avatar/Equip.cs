/*
 * Resolves equipment configuration records by numeric id. Each record is fetched from the Lua
 * global function GetEquipConfig on first request and cached in a static dictionary shared by
 * every caller. The static helpers (GetDataRes, GateParentName, GatEffects, GetModelPart,
 * GetScale) all go through GetConfig, so any of them can trigger that Lua call. AddConfig can seed
 * or overwrite cache entries, and Clear empties the cache so later lookups go back to Lua. Effect
 * strings become effect/attach pairs either once when a config is loaded or on every GatEffects
 * call, depending on UseOldEffect.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Avatar;
using Engine;
using Engine.Utility;
using Game.Common;
using Engine.Effect;
using Engine.Resource;

namespace Game.Avatar
{
    public class EquipData
    {
        /// <summary>
        /// One parsed effect entry: the text before and after the colon in an "effect:attach"
        /// segment.
        /// </summary>
        public struct EquipEffect
        {
            public string effect;
            public string attach;
        }

        private EquipConfig m_Config;
        private static Dictionary<int, EquipConfig> ms_AllConfigs = new Dictionary<int, EquipConfig>();
        /// <summary>
        /// When false, effect strings are parsed once as a config is loaded from Lua and kept in
        /// EffectObjs. When true, EffectObjs is left unset and GatEffects parses on each call.
        /// </summary>
        private static bool m_UseOldEffect = false;

        public static Dictionary<int, EquipConfig> AllConfigs
        {
            get { return ms_AllConfigs;}
        }

        public static bool UseOldEffect
        {
            get
            {
                return m_UseOldEffect;
            }
            set
            {
                m_UseOldEffect = value;
            }
        }

        public static void Clear()
        {
            ms_AllConfigs.Clear();
        }

        /// <summary>
        /// Returns the cached config when present, otherwise calls Lua. If the function is missing,
        /// Lua reports an error or an exception is thrown, a new default EquipConfig is returned
        /// and nothing is cached. The next call for that id then tries Lua again.
        /// </summary>
        public static EquipConfig GetConfig(int id)
        {
            EquipConfig resultConfig = new EquipConfig();
         
            if (!ms_AllConfigs.ContainsKey(id))
            {
                try
                {
                    UniLua.ILuaState lua = LibCore.GetLuaContex().Lua;
                    lua.GetGlobal("GetEquipConfig");
                    // Without the function there is nothing to call, so the non-function value is
                    // popped to leave the stack as it was found.
                    if (lua.Type(-1) != UniLua.LuaType.LUA_TFUNCTION)
                    {
                        UnityEngine.Debug.LogError("not found main function in lua script. can't start game.");
                        lua.Pop(1);
                        return resultConfig;
                    }
                    lua.PushInteger(id);
                    
                    // One argument (the id) is passed and exactly eight results are requested; on
                    // failure Lua leaves a single error message on the stack instead.
                    if (lua.PCall(1, 8, 0) != UniLua.ThreadStatus.LUA_OK)
                    {
                        UnityEngine.Debug.LogError(lua.ToString(-1));
                        lua.Pop(1);//remove err result
                    }
                    else
                    {
                        // The eight results sit at stack indexes -8 to -1 in return order.
                        // Starting at -9 and pre-incrementing reads -8 for ID through -1 for
                        // AnimConfig, so this field order must match the Lua return order.
                        int offset = -9;
                        resultConfig.ID = (int)lua.ToInteger(++offset);
                        resultConfig.Res = lua.ToString(++offset);
                        resultConfig.EquipType = (EEquipModelPart)lua.ToInteger(++offset);
                        resultConfig.Parent = lua.ToString(++offset);
                        resultConfig.MaterialChange = lua.ToBoolean(++offset);
                        resultConfig.Effects = lua.ToString(++offset);
                        resultConfig.BaseScale = (float)lua.ToNumber(++offset);
                        resultConfig.AnimConfig = lua.ToString(++offset);

                        if (UseOldEffect == false)
                        {
                            resultConfig.EffectObjs = ParseEffects(resultConfig.Effects);
                        }

                        ms_AllConfigs[id] = resultConfig;
                        
                        lua.Pop(8);//remove all result
                    }
                }
                catch(System.Exception e)
                {
                    UnityEngine.Debug.LogError("EquipConfig GetConfig hit Exception " + e.ToString());
                }
            }
            else
            {
                if (!ms_AllConfigs.TryGetValue(id, out resultConfig))
                {
                    UnityEngine.Debug.LogWarning("EquipConfig::GetConfig not contain id " + id);
                }
            }
            return resultConfig;
        }

        /// <summary>
        /// Inserts or replaces by ID, so a config with an existing ID overwrites the earlier one,
        /// including one loaded from Lua; a null config is rejected with a warning.
        /// </summary>
        public static void AddConfig(EquipConfig config)
        {
            if (config == null)
            {
                GameLog.LogWarning("EquipData::AddConfig config is null ");
                return;
            }

            if (!ms_AllConfigs.ContainsKey(config.ID))
            {
                ms_AllConfigs.Add(config.ID, config);
            }
            else
            {
                ms_AllConfigs[config.ID] = config;
            }
        }

        public int ID
        {
            get { return m_Config.ID; }
        }

        public string Res
        {
            get { return m_Config.Res; }
        }

        public EEquipModelPart EquipType
        {
            get { return m_Config.EquipType; }
        }

        public string Parent
        {
            get { return m_Config.Parent; }
        }

        public bool MaterialChange
        {
            get { return m_Config.MaterialChange; }
        }

        public EquipData(int id)
        {
            m_Config = GetConfig(id);
            if(m_Config == null)
            {
                UnityEngine.Debug.LogError(string.Format("EquipData::EquipData GetConfig({0}) faild", id));
                m_Config = new EquipConfig();
            }
        }

        public static string GetDataRes(int id)
        {
            EquipConfig data = GetConfig(id);
            if (data == null)
            {
                return string.Empty;
            }

            return data.Res;
        }

        public static string GateParentName(int id)
        {
            EquipConfig data = GetConfig(id);
            if (data == null)
            {
                return string.Empty;
            }

            return data.Parent;
        }

        /// <summary>
        /// Splits on ';' into segments and each segment on ':', keeping only segments with exactly
        /// two parts. Example: "fxA:bone1;fxB:bone2;" yields two entries; the empty last segment
        /// splits into one part, so it is logged and skipped. Null or empty input returns null, not
        /// an empty list.
        /// </summary>
        public static PList<EquipEffect> ParseEffects(string effectStr)
        {
            if (!string.IsNullOrEmpty(effectStr))
            {
                PList<EquipEffect> effects = new PList<EquipEffect>();

                string[] s = effectStr.Split(';');
                string[] effectRow = null;
                int effectCount = s.Length;
                EquipEffect effectParam;
                for (int i = 0; i < effectCount; i++)
                {
                    effectRow = s[i].Split(':');
                    if (effectRow.Length == 2)
                    {
                        effectParam.effect = effectRow[0];
                        effectParam.attach = effectRow[1];

                        effects.Add(effectParam);
                    }
                    else
                    {
                        GameLog.LogWarning(string.Format( "EquipData Effects Error {0}", effectRow));
                    }
                }
                return effects;
            }

            return null;
        }

        /// <summary>
        /// With UseOldEffect false this returns the list built at load time, the same instance for
        /// every caller; otherwise a new list is parsed on each call.
        /// </summary>
        public static PList<EquipEffect> GatEffects(int id)
        {
            EquipConfig data = GetConfig(id);
            if (data == null)
            {
                return null;
            }

            if(UseOldEffect == false)
            {
                return data.EffectObjs;
            }

            return ParseEffects(data.Effects);
        }

        public static EEquipModelPart GetModelPart(int id)
        {
            EquipConfig data = GetConfig(id);
            if (data == null)
            {
                return EEquipModelPart.Body;
            }
            return data.EquipType;
        }

        public static float GetScale(int id)
        {
            EquipConfig data = GetConfig(id);
            if (data == null)
            {
                return 1.0f;
            }
            return data.BaseScale;
        }

        /// <summary>
        /// Record filled from the eight Lua results; EffectObjs is derived from Effects rather than
        /// read from Lua.
        /// </summary>
        public class EquipConfig
        {
            public int ID { get; set; }

            public string Res { get; set; }

            public EEquipModelPart EquipType { get; set; }

            public string Parent { get; set; }

            public bool MaterialChange { get; set; }

            public string Effects { get; set; }

            public PList<EquipEffect> EffectObjs { get; set; }

            public float BaseScale { get; set; }

            public string AnimConfig { get; set; }
        }
    }
}
