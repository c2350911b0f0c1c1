using System.Collections;
using UnityEngine;
using Game.Common;
using System.Collections.Generic;
#if UNITY_IPHONE
using Plugin;
#endif

public class UIStartmanager : SingletonMonoBehaviour<UIStartmanager> {
    public delegate void VoidDelegate();

    private const string m_StartLoadingName = "start_loading";
    private const string m_StartTitleName = "title";
    private const string m_UIRootName = "game_main/ui_root";
    private const string m_StartNoteRes = "Start/start_note";
    private const string m_NoteRootName = "start_note";
    private const string m_NoteOkName = "grid/btn_ok";
    private const string m_NoteNoName = "grid/btn_no";
    private const string m_GridName = "grid";
    private const string m_NoteTextName = "txt";
    private const string m_NoteOkTextName = "grid/btn_ok/lb";
    private const string m_NoteNoTextName = "grid/btn_no/lb";
    private const string m_StartBgName = "bg";
    private const string m_StartTextName = "anchor_b/txt";
    private const string m_StartVersName = "anchor_t_l/vers";
    private const string m_DefaultBgRes = "start_bg";
    private const string m_BGExt = ".jpg";
    private const string m_BGName = "start_bg.jpg";

    private static bool ms_Temp9_10 = false;
    public static bool Temp_9_10
    {
        get { return ms_Temp9_10; }
        set { ms_Temp9_10 = value; }
    }

    private GameObject m_StartLoadingObj;
    private GameObject m_StartNoteObj;
    
    private UITexture m_UITex;
    private UILabel m_UILabel;
    private UILabel m_VersLabel;
    private UIButton m_BtnStartNoteOk;
    private UIButton m_BtnStartNoteNo;
    private UILabel m_LbStartNote;
    private UIGrid m_Grid;
    private Transform m_Title;

    private Dictionary<string, Texture2D> m_LoadTextureCache = new Dictionary<string, Texture2D>();
    
    private UILabel m_LbStartOK;
    private UILabel m_LbStartNO;
    private bool m_IsHideLoading;    

    //显示完成后，回调代理
    private VoidDelegate m_OnShowFinished = null;

    // Methods

    public void InitUI()
    {
        if (m_StartLoadingObj == null)
        {
            m_StartLoadingObj = GameObject.Find(m_StartLoadingName);
            if (m_StartLoadingObj == null)
            {
                GameLog.LogError("StartManager::Init error, can not find GameObject named: " + m_StartLoadingName);
                return;
            }
        }

        if (m_UITex == null)
        {
            Transform t = m_StartLoadingObj.transform.FindChild(m_StartBgName);
            if (t != null)
            {
                m_UITex = t.GetComponent<UITexture>();
                //如果是适配机型9_10，锁死直接使用场景中的图片
                if (Temp_9_10)
                {
                    m_UITex.enabled = false;
                    ImmLoadTexture9_10(true);
                }
            }
        }

        if (m_UILabel == null)
        {
            Transform t = m_StartLoadingObj.transform.FindChild(m_StartTextName);
            if (t != null)
            {
                m_UILabel = t.GetComponent<UILabel>();
            }
        }

        if (m_VersLabel == null)
        {
            Transform t = m_StartLoadingObj.transform.FindChild(m_StartVersName);
            if (t != null)
            {
                m_VersLabel = t.GetComponent<UILabel>();
            }
        }

        if (m_Title == null)
        {
            m_Title = m_StartLoadingObj.transform.FindChild(m_StartTitleName);
            HideTitle();
        }

        InitStartNote();
    }

    private void InitStartNote()
    {
        if (m_StartNoteObj == null)
        {
            GameObject obj = GameObject.Find(m_UIRootName);
            if (obj != null)
            {
                Object o = Resources.Load(m_StartNoteRes);
                if (o != null)
                {
                    m_StartNoteObj = Instantiate(o) as GameObject;
                    if (m_StartNoteObj != null)
                    {
                        m_StartNoteObj.name = m_NoteRootName;
                        m_StartNoteObj.transform.parent = obj.transform;
                        m_StartNoteObj.transform.localPosition = Vector3.zero;
                        m_StartNoteObj.transform.localRotation = Quaternion.identity;
                        m_StartNoteObj.transform.localScale = Vector3.one;

                        Transform t = m_StartNoteObj.transform.FindChild(m_NoteOkName);
                        if (t)
                            m_BtnStartNoteOk = t.GetComponent<UIButton>();

                        t = m_StartNoteObj.transform.FindChild(m_NoteNoName);
                        if (t)
                            m_BtnStartNoteNo = t.GetComponent<UIButton>();

                        t = m_StartNoteObj.transform.FindChild(m_NoteTextName);
                        if (t)
                            m_LbStartNote = t.GetComponent<UILabel>();

                        t = m_StartNoteObj.transform.FindChild(m_GridName);
                        if (t)
                            m_Grid = t.GetComponent<UIGrid>();

                        t = m_StartNoteObj.transform.FindChild(m_NoteOkTextName);
                        if (t)
                            m_LbStartOK = t.GetComponent<UILabel>();

                        t = m_StartNoteObj.transform.FindChild(m_NoteNoTextName);
                        if (t)
                            m_LbStartNO = t.GetComponent<UILabel>();

                        m_StartNoteObj.SetActive(false);
                    }
                }
            }
        }
    }


    public void SetUIVersion(string version)
    {
        if (m_VersLabel != null)
        {
            m_VersLabel.text = version;
        }
    }

    public void ShowTitle()
    {
        if (m_Title != null)
        {
            m_Title.gameObject.SetActive(true);
        }
    }

    public void HideTitle()
    {
        if (m_Title != null)
        {
            m_Title.gameObject.SetActive(false);
        }
    }

    public void ShowUI(string texName)
    {
        if (m_StartLoadingObj == null)
        {
            return;
        }
        
        try
        {
            m_StartLoadingObj.SetActive(true);
            //如果是适配机型9_10，锁死直接使用场景中的图片
            if (Temp_9_10)
            {
                m_UITex.enabled = true;
                DoShowFinish();
            }
            else if (m_UITex != null)
            {
                texName = string.IsNullOrEmpty(texName) ? m_DefaultBgRes : texName;
                string path = PluginTool.Instance.AppContentPath() + texName;
                path = path + m_BGExt;
                string url = PluginTool.Instance.AppContentPathURL() + texName + m_BGExt;

                //检查是否已经加载过该图片
                if (m_LoadTextureCache.ContainsKey(url))
                {
                    //重新设置图片
                    SetBgSprite(url);
                    DoShowFinish();
                }
                else
                {
                    StartCoroutine(AsyncLoadTexture(url));
                }
            }
            
        }
        catch (System.Exception err)
        {
            GameLog.LogError(err.ToString());
        }
    }

    IEnumerator AsyncLoadTexture(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            if (m_UITex != null)
            {
                m_UITex.mainTexture = www.textureNonReadable;
                m_UITex.mainTexture.name = url;

                if (!m_IsHideLoading)
                {                                        
                    if(m_LoadTextureCache.ContainsKey(url))
                    {
                        Texture2D tex = www.textureNonReadable;
                        m_LoadTextureCache[url] = tex;
                    }
                    else
                    {
                        Texture2D tex = www.textureNonReadable;
                        m_LoadTextureCache.Add(url, tex);
                    }
                }
            }
        }
        else
        {
            GameLog.LogError("StartManager::AsyncLoadTexture error, " + www.error + ", " + url);
        }

        www.Dispose();
        www = null;

        yield return null;

        if (!Temp_9_10)
        {
            //显示结束，回调完成代理
            DoShowFinish();
        }
    }

    IEnumerator ImmLoadTexture(string texPath)
    {
        WWW www = new WWW(texPath);
        yield return www;

        m_UITex.mainTexture = www.texture;
        m_UITex.mainTexture.name = texPath;


        if (!m_IsHideLoading)
        {                                    
            if(m_LoadTextureCache.ContainsKey(texPath))
            {
                Texture2D tex = www.texture;
                m_LoadTextureCache[texPath] = tex;
            }
            else
            {
                Texture2D tex = www.texture;
                m_LoadTextureCache.Add(texPath, tex);
            }
        }
        
        www.Dispose();
        www = null;

        DoShowFinish();
    }

    private void ImmLoadTexture9_10(bool wwwLoad)
    {
        if (m_UITex != null)
        {
            if (wwwLoad)
            {
                string url = PluginTool.Instance.AppContentPathURL() + m_BGName;
                StartCoroutine(AsyncLoadTexture(url));
            }
            else
            {
                m_UITex.mainTexture = Resources.Load(m_DefaultBgRes) as Texture2D;
                m_UITex.mainTexture.name = m_DefaultBgRes;
            }
        }
        else
        {
            Debug.LogError("m_UITex == null");
        }
    }

    //设置背景图片，若与原来图片相同，返回false
    private bool SetBgSprite(string bgKey)
    {
        if(m_LoadTextureCache[bgKey] == null)
        {
            return false;
        }

        if (m_UITex.mainTexture != null && m_UITex.mainTexture.name == bgKey)
        {
            return false;
        }
        m_UITex.mainTexture = m_LoadTextureCache[bgKey];
        return true;
    }

    private bool ClearCacheBgSprite()
    {
        if (m_LoadTextureCache == null)
        {
            return false;
        }

        //清除已加载缓存
        foreach (Texture2D tex in m_LoadTextureCache.Values)
        {
            DestroyImmediate(tex);
        }
        m_LoadTextureCache.Clear();

        return true;
    }

    public void SetLabelText(string str)
    {
        if (m_UILabel != null)
        {
            m_UILabel.text = str;
        }
    }

    public UILabel GetLabel()
    {
        return m_UILabel;
    }

    public void CloseStartNote()
    {
        if (m_StartNoteObj != null)
        {
            m_StartNoteObj.SetActive(false);
        }
    }

    //显示结束，回调完成代理
    private void DoShowFinish()
    {
        if (m_OnShowFinished != null)
        {
            m_OnShowFinished();
            m_OnShowFinished = null;
        }
    }

    public void ClearCacheLoopBg()
    {
        //如果适配机型9_10，锁死图片
        if (Temp_9_10)
        {
            return;
        }

        if (m_UITex != null)
        {
            ClearCacheBgSprite();
        }
    }

    public void HideUI()
    {
        m_IsHideLoading = true;
        m_StartLoadingObj.SetActive(false);
    }

    //设置显示完成回调函数
    public void SetShowFinishDelegate(VoidDelegate func)
    {
        if (func != null)
        {
            m_OnShowFinished = func;
        }
        else
        {
            GameLog.LogError("UIStartManager:SetShowFinishDelegate error, func is null!");
        }
    }

    //释放贴图
    public void DestroyTexture()
    {
        if (m_UITex == null)
        {
            return;
        }

        //清除已加载缓存
        ClearCacheBgSprite();
        
        DestroyImmediate(m_UITex.mainTexture);
        m_UITex.mainTexture = null;

        m_StartLoadingObj.SetActive(false);
    }

    private void FinalStartNote()
    {
        if (m_StartNoteObj != null)
        {
            DestroyImmediate(m_StartNoteObj);
            m_StartNoteObj = null;
        }
        m_BtnStartNoteOk = null;
        m_BtnStartNoteNo = null;
        m_LbStartNote = null;
    }

    public void ShowStartNote()
    {
        if (m_StartNoteObj != null)
        {
            m_StartNoteObj.SetActive(true);
        }
    }

    public void ClearStartNoteBtn()
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteOk.onClick.Clear();
            m_BtnStartNoteNo.onClick.Clear();
        }
    }

    public void SetOKBtnDelegate(EventDelegate func)
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteOk.onClick.Add(func);
        }
    }

    public void SetNOBtnDelegate(EventDelegate func)
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteNo.onClick.Add(func);
        }
    }

    public void ShowOKBtn()
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteOk.gameObject.SetActive(true);
        }
    }

    public void ShowNOBtn()
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteNo.gameObject.SetActive(true);
        }
    }

    public void HideOkBtn()
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteOk.gameObject.SetActive(false);
        }
    }

    public void HideNOBtn()
    {
        if (m_StartNoteObj != null)
        {
            m_BtnStartNoteNo.gameObject.SetActive(false);
        }
    }

    public void ResetGrid()
    {
        if (m_StartNoteObj != null)
        {
            m_Grid.Reposition();
        }
    }

    public void SetNoteLable(string info)
    {
        if (m_StartNoteObj != null)
        {
            m_LbStartOK.text = SingletonMonoBehaviour<StartManager>.Instance.GetConstText("OK");
            m_LbStartNO.text = SingletonMonoBehaviour<StartManager>.Instance.GetConstText("NO");
            m_LbStartNote.text = info;
        }
    }

    //--------------------------------------------------------
    public override void Clear()
    {
        
    }
}
