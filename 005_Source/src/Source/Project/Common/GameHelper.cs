/*
 * Collects stateless helpers: camp comparisons, comma-list parsing, reflection shortcuts for
 * public instance members, and joint-name checks that read the current names from GameConfig. The
 * reflection helpers throw on a null target or an unfound member instead of returning a default.
 * The exception message names the target and the member.
 */
namespace Game.Common
{
    using System;
    using System.Reflection;

    public class GameHelper
    {
        public static bool IsEnemy(ECamps one, ECamps other)
        {
            // Any two different camps are enemies, and a camp is never its own enemy.
            return (one != other);
        }

        public static ECamps GetOtherComp(ECamps camp)
        {
            // Every camp other than Blue, not only Red, maps to Blue.
            if (camp == ECamps.Blue)
            {
                return ECamps.Red;
            }
            else
            {
                return ECamps.Blue;
            }
        }

        public static string GetCampRootName(ECamps camp)
        {
            if (camp == ECamps.Blue)
            {
                return "blue_root";
            }
            else if (camp == ECamps.Red)
            {
                return "red_root";
            }
            // Camps other than Blue and Red have no root name and get an empty string.
            return string.Empty;
        }

        public static int[] ToInt(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new int[0];
            }
            // int.Parse throws on an empty part, so "1,,2" or a trailing comma fails. Spaces
            // around numbers are accepted: "1, 2" gives {1, 2}.
            var splited = content.Split(',');
            var values = new int[splited.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] = int.Parse(splited[i]);
            }
            return values;
        }

        public static void AddEventHandler(object target, string eventName, System.Delegate handle)
        {
            if (target == null)
            {
                throw new Exception("target is null..");
            }
            // Only public instance events on the runtime type are found; static or non-public ones
            // lead to the exception below.
            EventInfo eventInfo = target.GetType().GetEvent(eventName, (BindingFlags.Instance | BindingFlags.Public));
            if (eventInfo == null)
            {
                throw new Exception(string.Format("Can't find this event {0}:{1}", target, eventName));
            }
            eventInfo.AddEventHandler(target, handle);
        }

        public static void RemoveEventHandler(object target, string eventName, System.Delegate handle)
        {
            if (target == null)
            {
                throw new Exception("target is null..");
            }
            EventInfo eventInfo = target.GetType().GetEvent(eventName, (BindingFlags.Instance | BindingFlags.Public));
            if (eventInfo == null)
            {
                throw new Exception(string.Format("Can't find this event {0}:{1}", target, eventName));
            }
            eventInfo.RemoveEventHandler(target, handle);
        }

        public static object Excute(object target, string methodName, params object[] paras)
        {
            if (target == null)
            {
                throw new Exception("target is null..");
            }
            // GetMethod by name alone throws AmbiguousMatchException if the type has overloads of
            // that name. For Invoke to succeed, paras must match the parameter list in count and
            // type.
            MethodInfo method = target.GetType().GetMethod(methodName, (BindingFlags.Instance | BindingFlags.Public));
            if (method == null)
            {
                throw new Exception(string.Format("Can't find this method {0}:{1}", target, methodName));
            }
            return method.Invoke(target, paras);
        }

        public static void SetValue(object target, string propertyName, object value)
        {
            if (target == null)
            {
                throw new Exception("target is null..");
            }
            // This writes a public instance property, whereas GetValue below reads a field, so the
            // two do not pair up for the same member name.
            PropertyInfo pinfo = target.GetType().GetProperty(propertyName, (BindingFlags.Instance | BindingFlags.Public));
            if (pinfo == null)
            {
                throw new Exception(string.Format("Can't find this propertyName {0}:{1}", target, propertyName));
            }
            pinfo.SetValue(target, value, null);
        }

        public static object GetValue(object target, string fieldName)
        {
            if (target == null)
            {
                throw new Exception("target is null..");
            }
            FieldInfo finfo = target.GetType().GetField(fieldName, (BindingFlags.Instance | BindingFlags.Public));
            if (finfo == null)
            {
                throw new Exception(string.Format("Can't find this fieldName {0}:{1}", target, fieldName));
            }
            return finfo.GetValue(target);
        }

        public static bool IsAvatarJoint(string name)
        {
            // Covers the hit, weapon and head joints only. The root, skill target and mount joints
            // return false, even though ChangeToAvatarJoint maps the mount joint.
            return (name == GameConfig.AvatarHitName || name == GameConfig.WeaponRootName || name == GameConfig.HeadRootName);
        }

        public static string ChangeToAvatarJoint(string name)
        {
            // Maps a joint name to the current bone name in GameConfig; by default "$HeadRoot"
            // becomes "Bip001 Head". Any other name, including a bone name, is returned unchanged.
            if (name == GameConfig.AvatarHitName)
            {
                return GameConfig.HitBoneName;
            }
            if (name == GameConfig.WeaponRootName)
            {
                return GameConfig.WeaponBoneName;
            }
            if (name == GameConfig.HeadRootName)
            {
                return GameConfig.HeadBoneName;
            }
            if (name == GameConfig.MountJoint)
            {
                return GameConfig.MountJointBoneName;
            }
            return name;
        }

        public static bool IsBattleJoint(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            var isBattle = false;
            // A linear search over the five battle joint names that stops at the first match.
            for (int i = 0; i < GameConfig.BattleJoints.Length; ++i)
            {
                if (str == GameConfig.BattleJoints[i])
                {
                    isBattle = true;
                    break;
                }
            }
            return isBattle;
        }
    }
}
