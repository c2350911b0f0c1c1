/*
 * Centralizes names and tuning values the game shares: joint and bone names, scene node names,
 * shader global property names, camera and shadow settings, and a key-value map read from a text
 * file. The values are static fields exposed through properties, some read-only and some settable
 * at runtime, so every caller sees the same current value. Load reads game_config.txt under the
 * plugin root into the map and applies two known switches to loader classes. It also hands
 * colon-separated keys to AssemblyHelper.SetStaticProperty. TryGetConfig serves lookups from the
 * map; before a successful Load the map is empty, so lookups return false.
 */
namespace Game.Common
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Engine.Resource;

    public class GameConfig
    {
        //game object name
        private static string ms_BattleCenter = "$BattleCenter";

        private static string ms_OtherCenter = "$OtherCenter";

        private static string ms_SelfCenter = "$SelfCenter";

        private static string ms_SelfLineCenter = "$SelfLineCenter";

        private static string ms_OtherLineCenter = "$OtherLineCenter";

        private static string ms_AvatarRoot = "$AvatarRoot";

        /// <summary>
        /// The mount joint and AvatarOrMount are not in any of the joint arrays below, so
        /// array-based checks such as GameHelper.IsBattleJoint never match them.
        /// </summary>
        private static string ms_MountJoint = ("$MountJoint");
        private static string ms_AvatarOrMount = "$AvatarOrMount";

        private static string ms_AvatarHit = "$AvatarHit";

        private static string ms_WeaponRoot = "$WeaponRoot";

        private static string ms_HeadRoot = "$HeadRoot";

        private static string ms_SkillTarget = "$SkillTarget";

        //joints
        private static string[] ms_AvatarJoints = new string[] 
        {
            AvatarRootName, AvatarHitName, WeaponRootName, HeadRootName, SkillTargetName
        };

        /// <summary>
        /// These arrays read the name properties during static initialization, which runs in
        /// textual order. They must stay below the name fields they use, or their entries would be
        /// null.
        /// </summary>
        private static string[] ms_BattleJoints = new string[] 
        {
            BattleCenterName, OtherCenterName, SelfCenterName, SelfLineCenter, OtherLineCenter
        };

        /// <summary>
        /// Combines both sets, ten names in all: the five avatar joints and the five battle joints,
        /// with SkillTarget placed last rather than with the avatar group.
        /// </summary>
        private static string[] ms_AvatarAndBattleJoints = new string[] 
        {
            AvatarRootName, AvatarHitName, WeaponRootName, HeadRootName,
            BattleCenterName, OtherCenterName, SelfCenterName, SelfLineCenter, OtherLineCenter,
            SkillTargetName
        };

        //avatar script fields
        private static string ms_HitBoneName = "Bip001 Spine1";
        /// <summary>
        /// These are the default bone names that GameHelper.ChangeToAvatarJoint returns for the
        /// hit, weapon and head joints. The setters below can replace them at runtime.
        /// </summary>
        private static string ms_WeaponBoneName = "HP_Weapons01";
        private static string ms_HeadBoneName = "Bip001 Head";
        //mount related
        private static string ms_MountJointBoneName = "Mount Joint";

        //material/shader
        private static string ms_AvatarRtRimUnlit = ("RtUsed/rt_rim_unlit");

        private static string ms_ShaderCommonDiffuse = ("common_diffuse");

        private static string ms_ShadowMaterialName = ("shadow");

        private static float ms_ShadowHeight = 0.05f;

        private static string ms_CamStrPad = "_pad";

        private static string ms_CamMaskUINode = "mask_ui_camera";

        /// <summary>
        /// A three-component Color gets alpha 1, so this background color is opaque.
        /// </summary>
        private static Color ms_CamBkColor = new Color(0.07f, 0f, 0.125f);

        private static float ms_CamTargetFOV = 60.0f;

        private static float ms_CamFovAccSpeed = 30.0f;

        private static float ms_CamCurFoV = 40.0f;

        private static float ms_CamAnimFoV = 40.0f;

        private static Color ms_CamMaskColor = new Color(0.0f, 0.0f, 0.0f, 0.65f);

        private static Color ms_CamRTColor = new Color(0.28f, 0.28f, 0.28f, 0.0f);

        private static string ms_SceneRootName = ("scene_root");

        private static string ms_TimeOfSceneRoot = ("time_of_scene");

        private static string ms_SubSceneRootName = ("sub_scene_root");

        private static string ms_SubTosParam = ("sub_tos_param");

        private static string ms_SceneObs = ("_obs");

        private static string ms_SceneHeight = ("_height");

        /// <summary>
        /// These scene node names are public mutable fields as well as read-only properties below.
        /// Code can reassign them directly even though the properties have no setters.
        /// </summary>
        public static string ms_ObjDynamic = ("object_dynamic");

        public static string ms_ObjStatic = ("object_static");

        public static string ms_FxStatic = ("fx_static");

        public static string ms_FxDynamic = ("fx_dynamic");

        public static string ms_LightStatic = ("light_static");

        public static string ms_ObjManualActive = ("object_manual_active");

        public static string ms_LightDynamic = ("light_dynamic");

        private static string ms_ShaderRTLightColor = ("_Global_RT_LightColor");

        private static string ms_ShaderRTAmbientColor = ("_Global_RT_AmbientColor");

        private static string ms_ShaderRTRimColor = ("_Global_RT_RimColor");

        private static string ms_ShaderTime = ("_Global_Time");

        private static string ms_ShaderLightColor = ("_Global_LightColor");

        private static string ms_ShaderRimColor = ("_Global_RimColor");

        private static string ms_ShaderGlowColor = ("_Global_GlowColor");

        private static string ms_ShaderAmbientColor = ("_Global_AmbientColor");

        private static string ms_FileName = "game_config.txt";
        /// <summary>
        /// Holds plain key=value pairs from the config file; keys containing ':' never land here.
        /// It starts empty, so lookups before Load return false.
        /// </summary>
        private static Dictionary<string, string> ms_Configs = new Dictionary<string, string>();

        //properties
        public static string BattleCenterName
        {
            get { return ms_BattleCenter; }
        }

        public static string OtherCenterName
        {
            get { return ms_OtherCenter; }
        }

        public static string SelfCenterName
        {
            get { return ms_SelfCenter; }
        }
        public static string SelfLineCenter
        {
            get { return ms_SelfLineCenter; }
        }
        public static string OtherLineCenter
        {
            get { return ms_OtherLineCenter; }
        }

        public static string AvatarRootName
        {
            get { return ms_AvatarRoot; }
        }

        public static string MountJoint
        {
            get { return ms_MountJoint; }
        }

        public static string AvatarOrMount
        {
            get { return ms_AvatarOrMount; }
        }

        public static string AvatarHitName
        {
            get { return ms_AvatarHit; }
        }

        public static string WeaponRootName
        {
            get { return ms_WeaponRoot; }
        }

        public static string HeadRootName
        {
            get { return ms_HeadRoot; }
        }

        public static string SkillTargetName
        {
            get { return ms_SkillTarget; }
        }
        /// <summary>
        /// Returns the shared array itself, so writing an element changes it for every caller.
        /// </summary>
        public static string[] AvatarJoints
        {
            get { return ms_AvatarJoints; }
        }
        public static string[] BattleJoints
        {
            get { return ms_BattleJoints; }
        }
        public static string[] AvatarAndBattleJoints
        {
            get { return ms_AvatarAndBattleJoints; }
        }

        public static string HitBoneName
        {
            get { return ms_HitBoneName; }
            set { ms_HitBoneName = value; }
        }
        public static string WeaponBoneName
        {
            get { return ms_WeaponBoneName; }
            set { ms_WeaponBoneName = value; }
        }
        public static string HeadBoneName
        {
            get { return ms_HeadBoneName; }
            set { ms_HeadBoneName = value; }
        }
        public static string MountJointBoneName
        {
            get { return ms_MountJointBoneName; }
            set { ms_MountJointBoneName = value; }
        }

        public static string RtRimUnlit
        {
            get { return ms_AvatarRtRimUnlit; }
            set { ms_AvatarRtRimUnlit = value; }
        }
        public static string ShaderCommonDiffuse
        {
            get { return ms_ShaderCommonDiffuse; }
            set { ms_ShaderCommonDiffuse = value; }
        }

        public static string ShadowMaterialName
        {
            get { return ms_ShadowMaterialName; }
            set { ms_ShadowMaterialName = value; }
        }

        public static float ShadowHeight
        {
            get { return ms_ShadowHeight; }
            set { ms_ShadowHeight = value; }
        }

        public static string CamStrPad
        {
            get { return ms_CamStrPad; }
            set { ms_CamStrPad = value; }
        }

        public static string CamMaskUINode
        {
            get { return ms_CamMaskUINode; }
            set { ms_CamMaskUINode = value; }
        }
        public static Color CamBkColor
        {
            get { return ms_CamBkColor; }
            set { ms_CamBkColor = value; }
        }

        public static float CamTargetFOV
        {
            get { return ms_CamTargetFOV; }
            set { ms_CamTargetFOV = value; }
        }

        public static float CamFovAccSpeed
        {
            get { return ms_CamFovAccSpeed; }
            set { ms_CamFovAccSpeed = value; }
        }

        public static float CamCurFoV
        {
            get { return ms_CamCurFoV; }
            set { ms_CamCurFoV = value; }
        }

        public static float CamAnimFoV
        {
            get { return ms_CamAnimFoV; }
            set { ms_CamAnimFoV = value; }
        }

        public static Color CamMaskColor
        {
            get { return ms_CamMaskColor; }
            set { ms_CamMaskColor = value; }
        }

        public static Color CamRTColor
        {
            get { return ms_CamRTColor; }
            set { ms_CamRTColor = value; }
        }

        public static string SceneRootName
        {
            get { return ms_SceneRootName; }
        }

        public static string TimeOfSceneRoot
        {
            get { return ms_TimeOfSceneRoot; }
        }

        public static string SubSceneRootName
        {
            get { return ms_SubSceneRootName; }
        }

        public static string SubTosParam
        {
            get { return ms_SubTosParam; }
        }
        public static string SceneObs
        {
            get { return ms_SceneObs; }
        }

        public static string SceneHeight
        {
            get { return ms_SceneHeight; }
        }

        public static string ObjDynamicName
        {
            get { return ms_ObjDynamic; }
        }

        public static string ObjStaticName
        {
            get { return ms_ObjStatic; }
        }

        public static string FxStaticName
        {
            get { return ms_FxStatic; }
        }
        public static string FxDynamicName
        {
            get { return ms_FxDynamic; }
        }
        public static string LightStaticName
        {
            get { return ms_LightStatic; }
        }

        public static string ObjManualActive
        {
            get { return ms_ObjManualActive; }
        }

        public static string LightDynamicName
        {
            get { return ms_LightDynamic; }
        }

        public static string ShaderRTLightColor
        {
            get { return ms_ShaderRTLightColor; }
        }
        public static string ShaderRTAmbientColor
        {
            get { return ms_ShaderRTAmbientColor; }
        }

        public static string ShaderRTRimColor
        {
            get { return ms_ShaderRTRimColor; }
        }

        public static string ShaderTime
        {
            get { return ms_ShaderTime; }
        }

        public static string ShaderLightColor
        {
            get { return ms_ShaderLightColor; }
        }

        public static string ShaderRimColor
        {
            get { return ms_ShaderRimColor; }
        }
        public static string ShaderGlowColor
        {
            get { return ms_ShaderGlowColor; }
        }
        public static string ShaderAmbientColor
        {
            get { return ms_ShaderAmbientColor; }
        }

        /// <summary>
        /// Exposes the live dictionary. Load clears and refills this same instance, so a held
        /// reference sees reloaded values.
        /// </summary>
        public static Dictionary<string, string> Configs
        {
            get { return ms_Configs; }
        }

        public static void Load()
        {
            try
            {
                // RootPath is concatenated without a separator, so it must already end with one.
                string path = PluginTool.Instance.RootPath + ms_FileName;
                if (!File.Exists(path))
                {
                    // A missing file leaves the previously loaded values untouched rather than
                    // clearing them.
                    return;
                }
                if (ms_Configs == null)
                {
                    ms_Configs = new Dictionary<string, string>();
                }
                else
                {
                    ms_Configs.Clear();
                }
                // Keys containing ':' are collected separately and applied only after the plain
                // keys have been processed.
                var specConfigs = new Dictionary<string, string>();

                var file = new FileStream(path, FileMode.Open);
                if (file != null)
                {
                    var splitChar = new char[] { '\r', '\n', ' ' };
                    var sr = new StreamReader(file);
                    string text = sr.ReadToEnd();
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Splitting only on '\n' and then trimming '\r', '\n' and spaces handles
                        // both LF and CRLF files. Spaces inside a line are kept, so "key = v"
                        // yields the key "key " and the value " v".
                        string[] splited = text.Split('\n');
                        if (splited != null)
                        {
                            for (int i = 0; i < splited.Length; ++i)
                            {
                                string line = splited[i].Trim(splitChar);
                                // Blank lines and lines starting with ';' are treated as comments
                                // and skipped.
                                if (string.IsNullOrEmpty(line) || line[0] == ';')
                                {
                                    continue;
                                }
                                // Only the first two '=' parts are used, so a=b=c stores b under
                                // a. A line without '=' is ignored, and a repeated key keeps its
                                // last value.
                                string[] subsplited = line.Split('=');
                                if (subsplited.Length >= 2)
                                {
                                    if (subsplited[0].Contains(":"))
                                    {
                                        specConfigs[subsplited[0]] = subsplited[1];
                                    }
                                    else
                                    {
                                        ms_Configs[subsplited[0]] = subsplited[1];
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                    file.Close();
                }

                string values = string.Empty;
                // bool.Parse accepts only true or false, in any case and with surrounding spaces.
                // Any other value throws, and the catch below then skips every remaining step,
                // including the colon keys.
                if (ms_Configs.TryGetValue("LoadFromLK", out values))
                {
                    AssetBundleLoader.LoadFromLK = bool.Parse(values);
                }

                if (ms_Configs.TryGetValue("UseOldLKGetData", out values))
                {
                    LKFileSystemMgr.UseOldLKGetData = bool.Parse(values);
                }

                foreach (var kvp in specConfigs)
                {
                    string[] subSplited = kvp.Key.Split(':');
                    // A key such as A:B:C is split into three parts, which are passed with the
                    // value to SetStaticProperty. Parts beyond the third are ignored, and keys
                    // with fewer than three parts are dropped.
                    if (subSplited != null && subSplited.Length >= 3)
                    {
                        bool succeed = AssemblyHelper.SetStaticProperty(subSplited[0], subSplited[1], subSplited[2], kvp.Value);
                        // The outcome is logged at error level whether or not it succeeded, with
                        // the success flag first.
                        Debug.LogError(string.Format("SetStaticProperty({0}): {1}, {2}, {3}, {4}", succeed, subSplited[0], subSplited[1], subSplited[2], kvp.Value));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from file access to parsing, is only logged. Values stored before
                // the exception remain in the map.
                Debug.LogError("GameConfig::Load hit Exception" + e);
            }
        }

        public static bool TryGetConfig(string key, out string config)
        {
            // When the map is absent, this returns false with an empty string instead of throwing.
            // Otherwise a missing key returns false and leaves config null, as TryGetValue does.
            if (ms_Configs == null)
            {
                Debug.LogWarning("GameConfig Not loaded yet");
                config = string.Empty;
                return false;
            }
            return ms_Configs.TryGetValue(key, out config);
        }
    }
}
