/*
 * Loads a tab-separated key/text file into a dictionary keyed by the hash of each key, and serves
 * lookups from it as a shared singleton. RootPath must be set before Load, because it is joined
 * straight onto the file name with no separator added. ContainsKey and TryGetValue first require
 * Load to have run and log a warning otherwise. GetValue returns null for any miss. Add inserts
 * extra entries at runtime under the same hashing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class StringTable : Singleton<StringTable>
{
    /// <summary>文件中的制表符分割符</summary>
    public const char SEPARATOR = '\t';
    /// <summary>文件位置</summary>
    public const string PATH = "StringTable.txt";

    private bool m_Loaded;
    private Dictionary<int, string> m_StrMap;
    /// <summary>设置、获取读取文件的路径</summary>
    public string RootPath { get; set; }

    /// <summary>加载文件</summary>
    public void Load()
    {
        try
        {
            m_StrMap = new Dictionary<int, string>();
            // The table is marked loaded before reading so the ContainsKey calls in the loop pass
            // CheckLoaded. A missing file therefore still counts as loaded, with an empty table.
            m_Loaded = true;
            string path = string.Format("{0}{1}",RootPath, PATH);
            if(File.Exists(path) == false)
            {
                return;
            }
            FileStream fs = new FileStream(path, FileMode.Open);
            if (fs == null)
            {
                return;
            }
            StreamReader reader = new StreamReader(fs);
            while (!reader.EndOfStream) {
                string line = reader.ReadLine();
                // Only the first tab splits the line, so any later tabs stay inside the text.
                int splitIndex = line.IndexOf(SEPARATOR);
                if (splitIndex == -1)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogError("error>>>>>no find the \\t in " + line);
                    }
                    continue;
                }
                // Escaped sequences become real characters, so a written backslash-n in the file
                // ends up as a line break in the key or the text.
                string oldKey = line.Substring(0, splitIndex).Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r");
                string text = line.Substring(splitIndex + 1).Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r");
                int key = Hash(oldKey);
                // The first line wins: a later line whose key hashes the same is logged and
                // skipped.
                if (ContainsKey(key))
                {
                    Debug.Log("Aready Has Key:" +  oldKey);
                    continue;
                }
                m_StrMap.Add(key, text);
            }
            reader.Close();
            fs.Close();
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    /// <returns>-1表示val为null，否则为有效值</returns>
    public int Hash(string val)
    {
        // Keys are kept only as hash codes, so two different strings with equal GetHashCode share
        // one slot.
        return val == null ? -1 : val.GetHashCode();
    }



    public override void Clear()
    {
        if (null == m_StrMap)
            return;
        m_StrMap.Clear();
    }
    public bool CheckLoaded()
    {
        if (this.m_Loaded)
        {
            return true;
        }
        Debug.LogWarning("String Table Not Loaded");
        return false;
    }
    public bool ContainsKey(int key)
    {
        if (!CheckLoaded())
        {
            return false;
        }
        if (null == m_StrMap)
            return false;
        return m_StrMap.ContainsKey(key);
    }

    public bool ContainsKey(string key)
    {
        return ContainsKey(Hash(key));
    }

    public bool Add(string key, string text)
    {
        if (null == m_StrMap)
            return false;
        int intKey = Hash(key);
        if (ContainsKey(intKey))
            return false;
        m_StrMap.Add(intKey, text);
        return true;
    }

    public bool TryGetValue(int key, out string val)
    {
        if (!CheckLoaded())
        {
            val = null;
            return false;
        }
        return m_StrMap.TryGetValue(key, out val);
    }

    public bool TryGetValue(string key, out string val)
    {
        return TryGetValue(Hash(key), out val);
    }

    public string GetValue(int key)
    {
        string val = null;
        TryGetValue(key, out val);
        return val;
    }

    public string GetValue(string key)
    {
        return GetValue(Hash(key));
    }
}
