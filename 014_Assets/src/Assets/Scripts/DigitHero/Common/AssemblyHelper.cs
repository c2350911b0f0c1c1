/* 类: AssemblyHelper
 * 描述: dll工具类
 */
using UnityEngine;
using System;
using System.Reflection;

public class AssemblyHelper
{
    /// <summary>
    /// Matches the simple assembly name, without version or culture, against the assemblies already
    /// loaded in the current domain, and returns the first match or null.
    /// </summary>
    public static Assembly GetAssembly(string name)
    {
        Assembly assembly = null;
        Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies();
        if (assemblys != null)
        {
            for (int i = 0; i < assemblys.Length; i++)
            {
                if (assemblys[i] != null)
                {
                    AssemblyName assName = assemblys[i].GetName();
                    if (assName != null)
                    {
                        if (assName.Name == name)
                        {
                            assembly = assemblys[i];
                            break;
                        }
                    }

                }
            }
        }
        return assembly;
    }

    /// <summary>
    /// Parses a string into a public static property found by reflection, returning true only when
    /// the assembly, type and property all resolve and the text parses into one of the handled
    /// types: string, int, float, bool or Color. Any other property type, or text that fails to
    /// parse, leaves the property unchanged and returns false.
    /// </summary>
    public static bool SetStaticProperty(string assName, string className, string propName, string propValue)
    {
        bool res = false;

        try
        {
            Assembly assembly = GetAssembly(assName);
            if (assembly != null)
            {
                // className must be the full namespace-qualified name; this GetType overload
                // returns null instead of throwing when nothing matches.
                Type type = assembly.GetType(className);
                if (type != null)
                {
                    PropertyInfo prop = type.GetProperty(propName);
                    if (prop != null)
                    {
                        object objVal = null;
                        Type propType = prop.PropertyType;
                        if (propType == typeof(string))
                        {
                            objVal = propValue;
                        }
                        else if (propType == typeof(int))
                        {
                            int perVal = 0;
                            // A failed TryParse leaves objVal null, which later turns the call
                            // into a false result rather than writing a default value.
                            if (int.TryParse(propValue, out perVal))
                                objVal = perVal;
                        }
                        else if (propType == typeof(float))
                        {
                            float perVal = 0;
                            // This TryParse overload reads numbers with the current culture's
                            // format.
                            if (float.TryParse(propValue, out perVal))
                                objVal = perVal;
                        }
                        else if (propType == typeof(bool))
                        {
                            bool perVal = false;
                            if (bool.TryParse(propValue, out perVal))
                                objVal = perVal;
                        }
                        else if (propType == typeof(Color))
                        {
                            // Color text must be exactly four comma-separated floats in r,g,b,a
                            // order, e.g. "1,0.5,0,1" gives Color(1, 0.5, 0, 1); three parts, or
                            // one unparsable part, yield no value.
                            float[] fColor = new float[]{0,0,0,0};
                            string[] fColorStr = propValue.Split(',');
                            if (fColorStr != null && fColorStr.Length == 4)
                            {
                                if (float.TryParse(fColorStr[0], out fColor[0])
                                && float.TryParse(fColorStr[1], out fColor[1])
                                && float.TryParse(fColorStr[2], out fColor[2])
                                && float.TryParse(fColorStr[3], out fColor[3]))
                                {
                                    objVal = new Color(fColor[0], fColor[1], fColor[2], fColor[3]);
                                }
                            }
                        }

                        if (objVal != null)
                        {
                            // The null target works only for a static property.
                            prop.SetValue(null, objVal, null);
                            res = true;                            
                        }
                    }
                    
                }
            }
        }
        catch (System.Exception e)
        {
            // Reflection errors, such as a failing setter, reach the caller instead of producing a
            // false return.
            throw e;
        }

        return res;
    }
}
