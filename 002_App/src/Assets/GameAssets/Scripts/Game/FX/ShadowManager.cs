/*
 * Keeps one ShadowMesh per ShadowType as child GameObjects of this singleton, creating each lazily
 * the first time a caster of that type is added. Casters are added only to the mesh matching their
 * type. Removal asks every mesh to drop the caster, because no type is passed in. ShowShadow
 * toggles this object, and AddShadow refuses new casters while it is inactive.
 */
using UnityEngine;
using Engine;
using Game.Avatar;
using Engine.Utility;

/// <summary>
///  玩家阴影管理器
/// </summary>
public class ShadowManager : SingletonMonoBehaviour<ShadowManager>
{
    private PList<ShadowMesh> mShadowMeshes = new PList<ShadowMesh>();

    public override void Clear()
    {
        DestroyAllShadow();
    }

    /// <summary>
    /// Empties the matching meshes but keeps their GameObjects and list entries for reuse.
    /// </summary>
    public void ClearGeometry(ShadowType type)
    {
        for (int i = 0; i < mShadowMeshes.Size; i++)
        {
            if (mShadowMeshes[i] != null && mShadowMeshes[i].GetShadowType() == type)
                mShadowMeshes[i].Clear();
        }
    }

    /// <summary>
    /// 添加阴影mesh
    /// </summary>
    public void AddShadow(GameAvatar caster,  ShadowType type)
    {
        if (mShadowMeshes == null)
        {
            Debug.LogError("if(mShadowMeshes == null)");
            return;
        }
        if (gameObject.activeInHierarchy == false)
        {
            Debug.LogError("if (mShadowObject.activeInHierarchy == false)");
            return;
        }

        ShadowMesh sm = null;

        // Reuses the first mesh already registered for this type; a new one is created only when
        // none is found.
        for (int i = 0; i < mShadowMeshes.Size; i++)
        {
            if (mShadowMeshes[i] != null && mShadowMeshes[i].GetShadowType() == type)
            {
                sm = mShadowMeshes[i];
                break;
            }
        }

        if(sm == null)
        {
            GameObject shadowMeshObj = new GameObject("ShadowMesh_" + type.ToString());
            shadowMeshObj.transform.parent = this.transform;
            sm = shadowMeshObj.AddComponent<ShadowMesh>();

            sm.SetShadowType(type);

            mShadowMeshes.Add(sm);
        }
        
        if(sm != null)
        {
            sm.AddShadow(caster);
        }
      
    }


    /// <summary>
    /// 删除阴影mesh
    /// </summary>
    public void RemoveShadow(GameAvatar caster)
    {
        if (mShadowMeshes == null)
        {
            return;
        }

        ShadowMesh sm =null;
        for (int i = 0; i < mShadowMeshes.Size; i++)
        {
            if (mShadowMeshes[i] != null)
            {
                sm = mShadowMeshes[i];
                if (sm != null)
                {
                    sm.RemoveShadow(caster);
                }
            }
        }
    }

    /// <summary>
    /// 销毁所有阴影
    /// </summary>
    public void DestroyAllShadow()
    {
        // Destroys each mesh GameObject immediately, then releases the list, so a later AddShadow
        // starts again and recreates meshes.
        if (mShadowMeshes != null)
        {
            ShadowMesh sm = null;
            for (int i = 0; i < mShadowMeshes.Size; i++)
            {
                sm = mShadowMeshes[i];
                if (sm != null)
                {
                    DestroyImmediate(sm.gameObject);
                }
            }
            mShadowMeshes.Release();
        }
    }

    public void ShowShadow( bool show )
    {
        if (gameObject != null)
        {
            gameObject.SetActive(show);
        }
    }
}
