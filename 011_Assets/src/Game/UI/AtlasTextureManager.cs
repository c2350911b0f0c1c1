/*
 * Shares one loaded texture among the UI atlases that name it. The first AddAtlas for a name
 * creates a handle and asks AssetSpawnManager to load the texture. OnTextureLoaded hands the
 * texture to every atlas registered by then. When the count reaches zero, RemoveAtlas detaches the
 * atlases and unspawns the texture, or cancels the load if it is still pending.
 */
using System.Collections.Generic;
using Engine.Resource;
using UnityEngine;

// Keeps an atlas texture loaded while widgets that show the atlas are enabled: the texture is loaded on the first
// AddAtlas for its name, given to the atlas, and released when the last of them is removed.
public class AtlasTextureManager
{
    private class Entry
    {
        public ResHandle handle;
        public Texture texture;
        public int refCount;
        public List<UIAtlas> atlases = new List<UIAtlas>();
    }

    private static AtlasTextureManager ms_Instance;
    public static AtlasTextureManager Instance
    {
        get
        {
            if (ms_Instance == null) ms_Instance = new AtlasTextureManager();
            return ms_Instance;
        }
    }

    private readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();
    private readonly Dictionary<UIAtlas, string> m_Names = new Dictionary<UIAtlas, string>();

    public void AddAtlas(UIAtlas atlas, string texName)
    {
        Entry e;
        // A pending entry has a null texture, so atlases added before the load finishes get null
        // here; OnTextureLoaded fills them in later.
        if (!m_Entries.TryGetValue(texName, out e))
        {
            e = new Entry { handle = ResHandle.CreateResHandle(texName, EResType.UIAtlasTex, 0) };
            m_Entries[texName] = e;
            AssetSpawnManager.Instance.SpawnAsset(e.handle, OnTextureLoaded);
        }
        // The count grows per call, not per atlas, so adding the same atlas twice needs two
        // RemoveAtlas calls.
        e.refCount++;
        if (!e.atlases.Contains(atlas)) e.atlases.Add(atlas);
        atlas.texture = e.texture;
        m_Names[atlas] = texName;
    }

    public void RemoveAtlas(UIAtlas atlas)
    {
        string texName;
        Entry e;
        if (!m_Names.TryGetValue(atlas, out texName) || !m_Entries.TryGetValue(texName, out e)) return;
        // For example, two adds give a count of 2; the first remove leaves 1 and returns, and the
        // second reaches 0 and releases the texture.
        if (--e.refCount > 0) return;
        m_Entries.Remove(texName);
        foreach (UIAtlas a in e.atlases)
        {
            m_Names.Remove(a);
            if (a != null) a.texture = null;
        }
        if (e.texture != null) AssetSpawnManager.Instance.UnspawnAsset(e.texture);
        else AssetSpawnManager.Instance.CancelAsset(e.handle, OnTextureLoaded);
    }

    private void OnTextureLoaded(ResHandle handle, Object obj)
    {
        Entry e;
        // A result whose entry was removed, or replaced by a newer handle with the same name, is
        // unspawned instead of used.
        if (!m_Entries.TryGetValue(handle.Name, out e) || !e.handle.Equals(handle))
        {
            AssetSpawnManager.Instance.UnspawnAsset(obj);
            return;
        }
        e.texture = obj as Texture;
        foreach (UIAtlas a in e.atlases)
        {
            if (a != null) a.texture = e.texture;
        }
    }

    public void OutputAtlas()
    {
        foreach (KeyValuePair<string, Entry> kv in m_Entries)
        {
            Debug.Log(string.Format("atlas texture {0}: {1} refs, {2} atlases, loaded {3}", kv.Key, kv.Value.refCount, kv.Value.atlases.Count, kv.Value.texture != null));
        }
    }
}
