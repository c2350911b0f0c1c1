/*
 * Builds one dynamic mesh of flat quads, one per visible registered avatar, and draws it with a
 * shadow material that is loaded asynchronously in Awake. Each LateUpdate, FindActiveShadows packs
 * each qualifying avatar's root position and shadow radius into a Vector4. It reports whether
 * anything moved more than 0.01 units, changed radius, appeared or vanished, and only then does
 * CreateGeometry rewrite the vertex data. The index, vertex, UV and normal arrays are reallocated
 * together only when the quad count changes, and GetMesh then clears the mesh so triangles are
 * reassigned. Clear removes the filter and renderer components and resets all cached state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Resource;
using Engine.Utility;
using Game.Common;
using Game.Avatar;

public class ShadowMesh : MonoBehaviour
{
	public Material mShadowMaterial;
    /// <summary>
    /// Awake overwrites this from the config; it becomes the height of every quad above its
    /// avatar's root.
    /// </summary>
    public float m_Offset;

	public Vector3 m_NormalUp = Vector3.up;

	/// <summary>
	/// List order decides quad order in the mesh.
	/// </summary>
	private List<GameAvatar> m_Shadows;
    /// <summary>
    /// Holds x, y, z as the root position and w as ShadowRadius; entry i feeds vertices 4i to 4i+3.
    /// </summary>
    private List<Vector4> m_ActiveShadows;
    Mesh mMesh;
    ShadowType m_Type = ShadowType.None;
    MeshFilter mFilter = null;
    Renderer mRender = null;
    Vector3[] mVerts = null;
    int[] mIndices = null;
    Vector2[] mUVs = null;
    Vector3[] mNormals = null;
    public void Awake()
    {
        m_Shadows = new List<GameAvatar>();

        m_Offset = GameConfig.ShadowHeight;
        // Until OnMatLoaded stores a Material, CreateGeometry returns at once and nothing is
        // drawn.
        SingletonMonoBehaviour<ObjSpawnManager>.Instance.CreateObject(
            ResHandle.CreateResHandle(GameConfig.ShadowMaterialName, EResType.EResBundle_Material, 0), OnMatLoaded);
    }

    private void OnApplicationQuit()
    {
        UnloadMaterial();
    }

	public void OnDestroy()
    {
        UnloadMaterial();
    }

    /// <summary>
    /// If the loaded object is not a Material, it goes back to the spawn manager and
    /// mShadowMaterial stays null, so no geometry is built.
    /// </summary>
    void OnMatLoaded(ResHandle handle, UnityEngine.Object obj)
    {
        mShadowMaterial = obj as Material;
        if (mShadowMaterial == null)
        {
            SingletonMonoBehaviour<ObjSpawnManager>.Instance.DestoryObject(obj, false);
        }
    }

    void UnloadMaterial()
    {
        if (mShadowMaterial != null)
        {
            SingletonMonoBehaviour<ObjSpawnManager>.Instance.DestoryObject(mShadowMaterial, false);
            mShadowMaterial = null;
        }
    }

    public ShadowType GetShadowType()
    {
        return m_Type;
    }

    public void SetShadowType(ShadowType shadowType)
    {
        m_Type = shadowType;
    }

    public void AddShadow(GameAvatar shadow)
    {
        if (m_Shadows == null)
        {
            m_Shadows = new List<GameAvatar>();
        }

        m_Shadows.Add(shadow);
    }

    /// <summary>
    /// The mesh object is kept but emptied. Nulling the arrays forces them to be reallocated on the
    /// next build.
    /// </summary>
    public void Clear()
    {
        if (mFilter != null)
        {
            DestroyImmediate(mFilter);
            mFilter = null;
        }

        if (mRender != null)
        {
            DestroyImmediate(mRender);
            mRender = null;
        }

        if (mMesh != null)
        {
            mMesh.Clear();
        }

        m_Type = ShadowType.None;

        if (m_Shadows != null)
        {
            m_Shadows.Clear();
        }

        if (m_ActiveShadows != null)
        {
            m_ActiveShadows.Clear();
        }
    
        mVerts = null;
        mIndices = null;
        mUVs = null;
        mNormals = null;
    }

    public void RemoveShadow(GameAvatar shadow)
    {
        if (m_Shadows != null)
        {
            m_Shadows.Remove(shadow);
        }
    }

	void LateUpdate () 
    {
        CreateGeometry();
    }

    /// <summary>
    /// Entries are reused in place and active avatars are packed to the front. For example, with
    /// three active avatars where avatar 1 then hides, entry 1 takes avatar 2's position, which
    /// counts as a change, and entry 2 is trimmed. Returns false when nothing changed, so
    /// CreateGeometry skips that frame.
    /// </summary>
    bool FindActiveShadows()
    {
        if (m_Shadows == null)
        {
            return false;
        }

        if (m_ActiveShadows == null)
        {
            m_ActiveShadows = new List<Vector4>(m_Shadows.Count);
        }

        bool isDirty = false;
        int index = 0;
        GameAvatar shadow = null;

        for (int i = 0; i < m_Shadows.Count; i++)
        {
            shadow = m_Shadows[i];
            if (shadow != null && shadow.Root != null &&
                shadow.Root.gameObject.activeSelf &&
                shadow.Root.gameObject.activeInHierarchy &&
                shadow.IsActive() &&
                shadow.CamVisible &&
                shadow.ShadowVisible)
            {
                Vector3 shadowPos = shadow.Root.position;

                if (index < m_ActiveShadows.Count)
                {
                    Vector3 activeShadow = new Vector3();
                    activeShadow.x = m_ActiveShadows[index].x;
                    activeShadow.y = m_ActiveShadows[index].y;
                    activeShadow.z = m_ActiveShadows[index].z;

                    // Positions use a 0.01 tolerance, but the radius is compared exactly.
                    if (Mathf.Abs(activeShadow.x - shadowPos.x) > 0.01f ||
                        Mathf.Abs(activeShadow.y - shadowPos.y) > 0.01f ||
                        Mathf.Abs(activeShadow.z - shadowPos.z) > 0.01f ||
                        m_ActiveShadows[index].w != shadow.ShadowRadius)
                    {
                        m_ActiveShadows[index] = new Vector4(
                            shadowPos.x,
                            shadowPos.y,
                            shadowPos.z,
                            shadow.ShadowRadius);
                        isDirty = true;
                    }
                }
                else
                {
                    m_ActiveShadows.Add(new Vector4(
                        shadowPos.x,
                        shadowPos.y,
                        shadowPos.z,
                        shadow.ShadowRadius));

                    isDirty = true;
                }

                index++;
            }
        }

        // Drops entries left over from avatars that no longer qualify.
        if (index < m_ActiveShadows.Count)
        {
            m_ActiveShadows.RemoveRange(index, m_ActiveShadows.Count - index);
            isDirty = true;
        }

        return isDirty;
    }

	void CreateGeometry()
	{
        if (mShadowMaterial == null)
        {
            return;
        }

        if (!FindActiveShadows())
        {
            return;
        }

        // When no shadows are left, empty the mesh so stale quads stop drawing.
        if (m_ActiveShadows.Count < 1)
        {
            if (mMesh != null && mMesh.vertexCount > 0)
            {
                mMesh.Clear();
            }      
                
            return;
        }

        int vertCount = m_ActiveShadows.Count * 4;

        if (vertCount <= 0 || vertCount % 4 != 0)
        {
            return;
        }

        if (mFilter == null)
        {
            mFilter = this.GetComponent<MeshFilter>();
        }

        if (mFilter == null)
        {
            mFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (mRender == null)
        {
            mRender = gameObject.GetComponent<MeshRenderer>();
        }

        if (mRender == null)
        {
            mRender = gameObject.AddComponent<MeshRenderer>();
            // The material is only set on a renderer created here; a MeshRenderer that already
            // exists keeps its own material.
            mRender.sharedMaterial = mShadowMaterial;
        }

        // This keeps vertex counts within 16-bit index range, so at most 16249 quads are drawn
        // (16250 quads would give 65000 vertices).
        if (vertCount >= 65000)
        {
            return;
        }

        // Each quad has 4 vertices, 2 triangles and 6 indices; for 3 quads, (12 >> 1) * 3 = 18.
        int indexCount = (vertCount >> 1) * 3;
        // A matching index length means the quad count is unchanged, so the existing arrays are
        // overwritten in place.
        bool rebuildIndices = mIndices == null || mIndices.Length != indexCount;
        int tris = 0;

        if (rebuildIndices)
        {
            mIndices = new int[indexCount];
            mVerts = new Vector3[vertCount];
            mUVs = new Vector2[vertCount];
            mNormals = new Vector3[vertCount];

            int index = 0;

            for (int i = 0; i < vertCount; i += 4)
            {
                // The corners are laid out as i = (-r, -r), i+1 = (+r, -r), i+2 = (-r, +r) and i+3
                // = (+r, +r) in x and z, split along the i+1 to i+2 diagonal.
                mIndices[index++] = i + 2;
                mIndices[index++] = i + 1;
                mIndices[index++] = i;

                mIndices[index++] = i + 1;
                mIndices[index++] = i + 2;
                mIndices[index++] = i + 3;
            }
        }

        Vector3 activePos; 
        // The y component stays at m_Offset, and x and z are overwritten per corner. Each quad is
        // therefore 2 times the radius wide, centred on the root and raised by m_Offset.
        Vector3 down = new Vector3(0, m_Offset, 0);
        float size = 0;

        for (int i = 0; i < m_ActiveShadows.Count; i++)
        {
            size = m_ActiveShadows[i].w;

            activePos.x = m_ActiveShadows[i].x;
            activePos.y = m_ActiveShadows[i].y;
            activePos.z = m_ActiveShadows[i].z;

            down.x = -size;
            down.z = -size;

            mVerts[tris] = activePos + down;

            down.x = size;
            down.z = -size;

            mVerts[tris + 1] = activePos + down;

            down.x = -size;
            down.z = size;

            mVerts[tris + 2] = activePos + down;

            down.x = size;
            down.z = size;

            mVerts[tris + 3] = activePos + down;

            // The UV corners follow the vertex corners, so the texture spans each quad exactly
            // once.
            mUVs[tris].x = 0.0f;
            mUVs[tris].y = 0.0f;

            mUVs[tris + 1].x = 1.0f;
            mUVs[tris + 1].y = 0.0f;

            mUVs[tris + 2].x = 0.0f;
            mUVs[tris + 2].y = 1.0f;

            mUVs[tris + 3].x = 1.0f;
            mUVs[tris + 3].y = 1.0f;

            mNormals[tris] = m_NormalUp;
            mNormals[tris + 1] = m_NormalUp;
            mNormals[tris + 2] = m_NormalUp;
            mNormals[tris + 3] = m_NormalUp;

            tris += 4;
        }

        // GetMesh may set rebuildIndices to true, either for a new mesh or a changed vertex count.
        // Triangles must then be reassigned after the clear.
        mMesh = GetMesh(ref rebuildIndices, mVerts.Length);
        // Vertices go in before triangles so that every index refers to a vertex that exists.
        mMesh.vertices = mVerts;
        mMesh.uv = mUVs;

        if (rebuildIndices)
        {
            mMesh.triangles = mIndices;
        }

        mMesh.RecalculateBounds();
        mFilter.mesh = mMesh;		
	}

    bool CheckShadowChange()
    {
        return true;
    }

    /// <summary>
    /// Creates the mesh lazily. It is marked dynamic because it is rewritten whenever shadows
    /// change, and DontSave keeps it out of saved scenes.
    /// </summary>
    Mesh GetMesh(ref bool rebuildIndices, int vertexCount)
    {
        if (mMesh == null)
        {
            mMesh = new Mesh();
            mMesh.name = "shadow";
            mMesh.hideFlags = HideFlags.DontSave;
            mMesh.MarkDynamic();
            rebuildIndices = true;
        }
        else if (rebuildIndices || mMesh.vertexCount != vertexCount)
        {
            rebuildIndices = true;
            // Clearing drops the old triangles so that a vertex array of a different length can be
            // assigned without stale indices.
            mMesh.Clear();
        }

        return mMesh;
    }
}
