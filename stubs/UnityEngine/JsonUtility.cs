// Stand-in for Unity's JsonUtility: like the engine, only public (or [SerializeField]) fields are written, not properties.
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var fields = new Dictionary<string, object>();
            // Nested values write properties here; Unity writes their fields.
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) fields[f.Name] = f.GetValue(obj);
            return JsonSerializer.Serialize(fields, new JsonSerializerOptions { WriteIndented = prettyPrint });
        }
    }
}
