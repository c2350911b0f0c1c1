using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security;
using Resource;
using Game.Common;

/// <summary>
/// A singleton component. StartCoroutine, GetComponent and AddComponent act on the GameObject this
/// component is attached to.
/// </summary>
public class StartManager : SingletonMonoBehaviour<StartManager>
{
	public delegate void VoidDelegate();
	/// <summary>
	/// Receives an ECheckResultCode value cast to int from RequestUpVersionInfo.
	/// </summary>
	public delegate void CheckUpgradeDelegate(int resultCode);
	/// <summary>
	/// Receives -1 when the RequestServerlist download fails and 1 after the file has been copied
	/// into the data directory.
	/// </summary>
	public delegate void DownLoadServerList(int resultCode);
    /// <summary>
    /// Maps each bundled file name to its size in bytes. LoadInstallList fills it, StorageMinSize
    /// sums it, and SetInstallParam treats null or empty as an error.
    /// </summary>
    public Dictionary<string, long> m_InstallFiles = null;
	#region Res
	/// <summary>
	/// Resources path of the start-screen text. Its lines have the form key,value and InitConstText
	/// parses them.
	/// </summary>
	private const string m_StartTextRes = "Start/start_text";
	/// <summary>
	/// Built-in fallback that LoadDefFile parses when the requested file does not exist under
	/// PluginTool.Instance.RootPath.
	/// </summary>
	private const string m_ResouceDefFile = "Start/url_define";
	public  const string ms_InstallList = "Start/install_list";
	#endregion

	/// <summary>
	/// GameConfig key whose comma-separated value, when present, replaces ms_ABWihtFolderName
	/// inside InsertLKFiles.
	/// </summary>
	private const string ms_StrABWihtFolderName = "ABWihtFolderName";
	
	/// <summary>
	/// Resources text holding the version string shipped with the package. InitLocalVersion reads
	/// it on device builds.
	/// </summary>
	private const string m_VersionPath = "Start/Version";
	/// <summary>
	/// Written under the data directory by GenerateVersionFile and read back by CompareSetupVers to
	/// learn which version is actually installed.
	/// </summary>
	private const string m_VersionFile = "Version.txt";

	#region xml keys
	
	private const string m_PlatInfoXml = "plat_info.xml";
	
	private const string m_ServerlistXml = "server_list.xml";

	private const string m_PlatGameDefXml = "game_def.xml";
	#endregion

	private const string m_CommonDefFile = "url_define.txt";		//游戏公共设置

	private const string m_PlatDiff = "plat_diff.txt";				//游戏平台差异设置

	private const string m_ShareInfoXML = "share_info.xml";			//游戏分享信息配置

	/// <summary>
	/// Subfolder of the data directory that receives every download before it is copied into place.
	/// DeleteTempDir removes it after a successful upgrade.
	/// </summary>
	private const string m_LocalTmpDir = "Tmp";
	#region part version keys

	/// <summary>
	/// Key=value file fetched from upgrade_server/&lt;platform&gt;/. LoadIniFile parses it and its
	/// values are read through GetIniValue.
	/// </summary>
	private const string m_UpVersFileName = "up_version.txt";
	
	private const string m_UpMinPack = "minpack.apk";
	
	private const string m_VersionListName = "version_list.txt";
	private const string m_UpgradeListName = "upgrade_list.txt";
	
	/// <summary>
	/// Used as the upper bound: a current version below this value means there is something to
	/// download.
	/// </summary>
	private const string m_RemoteMaxVersionKey = "cur_version";			//最大可升级版本号
	/// <summary>
	/// Used as the lower bound: a current version below this value cannot be patched and the whole
	/// package must be replaced.
	/// </summary>
	private const string m_RemoteMinVersionKey = "min_version";			//最小可升级版本号
	/// <summary>
	/// Its value has the form version-kbSize joined by '@', newest first. GetVersionList parses it.
	/// </summary>
	private const string m_RemoteVersionListKey = "version_list";		//部分版本更新变化
	/// <summary>
	/// Expected MD5 of the downloaded package. PackApp compares it with the file on disk, ignoring
	/// case.
	/// </summary>
	private const string m_RemoteMd5 = "androidapk_md5";
	private const string m_packSizeKey = "pack_size";

	#endregion

	private const string m_ServerListFileName = "server_list.xml";
	private const string m_AnoucementFileName = "anoucement.xml";
	private const string m_GameDefFileName = "game_def.xml";
	private const string m_GameConfigFileName = "game_config.txt";
	private const string m_ShareInfoFileName = "share_info.xml";
	/// <summary>
	/// Archive expanded by UpgradeByZip. Its name has no '/', so GetDstDir places it at the data
	/// directory root.
	/// </summary>
	private const string m_ZipName = "new_res.zip";

    /// <summary>
    /// The same component does both the first-run install copy and the upgrade unzip. Whichever
    /// SetDelegate call came last decides which callbacks fire.
    /// </summary>
    private InstallDataControl m_InstallData = null;
	private VoidDelegate m_LocalFinishFunc = null;
	/// <summary>
	/// Counts presses of the retry button in StartNoteRetry. Clear does not reset it; only a
	/// successful upgrade or reaching ms_UpgradeTime does.
	/// </summary>
	private int m_RetryTime = 0;
	/// <summary>
	/// Counts failed server-list downloads in AcqServerInfoBegin and RequestServerlist. It is
	/// compared with UpgradeServerListTime.
	/// </summary>
	private int m_RetryServerListTime = 0;
	/// <summary>
	/// Counts failed game_def downloads in AcqGameDefXml, against the same cap as the server list.
	/// </summary>
	private int m_RetryGameDefTime = 0;
	private int RetryTime
	{
		get{return m_RetryTime;}
		set{m_RetryTime = value;}
	}
	private int RetryServerListTime
	{
		get { return m_RetryServerListTime; }
		set { m_RetryServerListTime = value; }
	}
	private int RetryGameDefTime
	{
		get { return m_RetryGameDefTime; }
		set { m_RetryGameDefTime = value; }
	}
	
	//ms_UpgradeTime -1无限重试
	public static int ms_UpgradeTime			= -1;
	public static int UpgradeTime
	{
		get { return ms_UpgradeTime; }
		set { ms_UpgradeTime = value; }
	}

	/// <summary>
	/// The counter must exceed this value before the result becomes fatal. With 10, the eleventh
	/// consecutive failed download shows the re-download note; the first ten are retried
	/// automatically.
	/// </summary>
	public static int ms_UpgradeServerListTime = 10;
	public static int UpgradeServerListTime
	{
		get { return ms_UpgradeServerListTime; }
		set { ms_UpgradeServerListTime = value; }
	}
	
	public static string[] m_InstallCopys = null;

	/// <summary>
	/// Top-level LKUpdate folder names whose files keep the folder name as the first part of their
	/// store key. Files in any other folder lose that first path segment in InsertDirToLKFile. The
	/// list is static, so a replacement taken from GameConfig lasts for the rest of the process.
	/// </summary>
	public static List<string> ms_ABWihtFolderName = new List<string>(new string[] { "Define", "Script" });

	/// <summary>
	/// Free space, in MB, needed before installing on Android.
	/// </summary>
	private long StorageMinSize
	{
		get
		{
			if(m_InstallFiles == null || m_InstallFiles.Count == 0)
			{
				Debug.LogError("StartManager::StorageMinSize error");
				return 0;
			}
			long size = 0;
			foreach(KeyValuePair<string,long> p in m_InstallFiles)
			{
				size += p.Value;
			}

			// Integer division turns bytes into whole MB and 10 MB of headroom is then added.
			// Example: files totalling 52,428,800 bytes give 50 + 10 = 60. An empty list returns
			// 0, so the space check then passes.
			size /= 1048576;
			size += 10;
			return size;
		}
	}
	
	private Dictionary<string, string> m_GameTextDic = new Dictionary<string, string>();	//开始界面文本配置
	private Dictionary<string, string> m_DefConfigDic = new Dictionary<string, string>();	//提审文本配置
	private Dictionary<string, string> m_PlatDiffDic = new Dictionary<string, string>();	//游戏分平台差异配置    小包下载地址等
	/// <summary>
	/// Filled only by LoadServerInfo from the attributes of server_list.xml. Missing entries read
	/// back as "" through GetUrlValue.
	/// </summary>
	private Dictionary<string, string> m_URLDic = new Dictionary<string, string>();			//游戏分平台URL地址配置
	
	private string m_AppVersion = "0.0.0.0";		//当前客户端显示本地版本号
	/// <summary>
	/// Starts as AppVersion in UpgradeBegin and moves forward one entry of the version list on each
	/// DoUpgrade pass. UpgradeDataFinish writes it to Version.txt on success.
	/// </summary>
	private string m_TmpAppVersion = "0.0.0.0";		//升级过程中客户端真实版本号

	/// <summary>
	/// Set only from the packaged Version resource in InitLocalVersion. Upgrades do not change it,
	/// and it is reported next to AppVersion in DefaultNetLog.
	/// </summary>
	private string m_PackAppVersion = "0.0.0.0";	//当前资源包中的版本

    /// <summary>
    /// When true, a missing LKUpdate folder counts as success in ModifyLKFileSys and UpgradeByZip.
    /// When false, InsertLKFiles is still called and returns false for the missing folder. The
    /// default is true (see the field near the end of the class).
    /// </summary>
    public static bool UseLANVENIXInserLKVersion { get { return m_useLANVENIXInserLKVersion; } set { m_useLANVENIXInserLKVersion = value; } }
    /// <summary>
    /// When true, ModifyLKFileSys goes on to the next version even though inserting into the LK
    /// store failed.
    /// </summary>
    public static bool IgronLKInsertError { get { return StartManager.ms_IgronLKInsertError; } set { StartManager.ms_IgronLKInsertError = value; } }

	public string AppVersion
	{
		get
		{
			return m_AppVersion;
		}
		set
		{
			// Null or empty values are ignored, so a failed read leaves the previous version in
			// place.
			if(string.IsNullOrEmpty(value))
			{
				GameLog.LogWarning("@ StartManager:SetAppVersion failed, vers is null!");
				return;
			}
			m_AppVersion = value;
			
			// Every accepted set also refreshes the on-screen version label, so setting this
			// property requires the UIStartmanager instance to exist.
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetUIVersion(GetConstText("VersionText") + m_AppVersion);
		}
	}

	public string PackAppVersion
	{
		get { return m_PackAppVersion; }
	}

	public void Init(UIRoot uiRoot)
	{
		// Step order matters here. The start text must be loaded before InitLocalVersion, because
		// the AppVersion setter formats the label through GetConstText. An exception skips all
		// later steps, for example leaving m_InstallData null, and the install methods then log an
		// error and return.
		try
		{
			GameConfig.Load();
			m_LogIndex = 0; 
			InitAllFile();
			m_IniValue.Clear();
			m_VersionInfoList.Clear();
			
			m_UpgradeList.Clear();
			m_UnZipList.Clear();

			InitLocalVersion();
		
            m_InstallData = gameObject.GetComponent<InstallDataControl>();
			if (m_InstallData == null)
			{
				m_InstallData = gameObject.AddComponent<InstallDataControl>();
			}
		}
		catch (Exception e)
		{
			Debug.LogError("StartManger::Init hit Exception " + e.ToString());
		}
	}

	public void Final()
	{
		Clear();
	}
	
	/// <summary>
	/// Returns the state machine and all parsed settings to their initial values. m_PackAppVersion,
	/// RetryTime and m_InstallFiles are kept. The version fields are assigned directly, so the UI
	/// label is not refreshed here.
	/// </summary>
	public override void Clear()
	{
		RetryServerListTime = 0;
		RetryGameDefTime = 0;

		m_OnAcqServerInfoFinished = null;
		m_OnUpgradeFinished = null;
		m_IsExecuteFunc = false;
		m_IsUpgradeRunning = false;
		m_UpgradeResult = EUpgradeResult.Success;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		
		m_IniValue.Clear();
		m_VersionInfoList.Clear();
		m_UpgradeList.Clear();
		m_UnZipList.Clear();

		m_GameTextDic.Clear();
		m_DefConfigDic.Clear();
		m_PlatDiffDic.Clear();
		m_URLDic.Clear();

		m_AppVersion = "0.0.0.0";
		m_TmpAppVersion = "0.0.0.0";

		SingletonMonoBehaviour<UIStartmanager>.Instance.Clear();
	}
	
	//客户端打开时加载
	public void InitAllFile()
	{
		//客户端打开时加载
		LoadDefFile(m_CommonDefFile,m_DefConfigDic);

		// Loads the start text after url_define. Until it has run, GetConstText returns every key
		// unchanged.
		InitConstText();
	}
	//客户端安装完成后再次加载
	public void InstallLoad()
	{
		// Re-reads url_define after installation. Once a copy exists under RootPath it replaces
		// the built-in fallback values.
		LoadDefFile(m_CommonDefFile,m_DefConfigDic);
	}
	
	#region CONFIG_FILE
	/// <summary>
	/// Parses the key,value lines of the start text, splitting on every comma and keeping only the
	/// first two fields. Example: "Title, Hello, World" stores "Title" → "Hello". A repeated key
	/// keeps its last value.
	/// </summary>
	private void InitConstText()
	{
		m_GameTextDic.Clear();
		
		TextAsset ta = Resources.Load<TextAsset>(m_StartTextRes);
		string[] lines = ta.text.Split('\n');
		if(lines!= null)
		{
			for(int i=0;i<lines.Length;i++)
			{
				string line = lines[i];
				line = line.Trim();
				if(line.Length == 0)
				{
					continue;
				}

				string[] keyValue = line.Split(',');
				if (keyValue.Length < 2)
				{
					GameLog.LogError(String.Format("Parse const_text.txt faile,line:{0}", i));
					continue;
				}
				// Requests every value's characters in the label's dynamic font up front, so the
				// text renders fully when it is later shown.
				m_GameTextDic[keyValue[0].Trim()] = keyValue[1].Trim();
			}
		}

		UILabel label = SingletonMonoBehaviour<UIStartmanager>.Instance.GetLabel();
		if (label != null && label.trueTypeFont != null)
		{
			Font font = label.trueTypeFont;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			if (m_GameTextDic != null)
			{
				foreach (KeyValuePair<string, string> i in m_GameTextDic)
				{
					sb.Append(i.Value);
				}
			}
			if (sb.Length > 0)
			{
				string chars = sb.ToString();
				font.RequestCharactersInTexture(chars, font.fontSize);
			}
		}
	}
	
	/// <summary>
	/// Prefers the copy under RootPath. Without one, the built-in url_define resource is parsed,
	/// whatever fileName was asked for. If neither exists, the content is empty and the dictionary
	/// simply ends up cleared.
	/// </summary>
	public void LoadDefFile(string fileName, Dictionary<string, string> dicName)
	{
		string filePath = (PluginTool.Instance.RootPath+fileName);
		string content = string.Empty;

		if (File.Exists(filePath))
		{
			content = File.ReadAllText(filePath, System.Text.Encoding.Default);
		}
		else
		{
			Resources.Load<TextAsset>(m_StartTextRes);
			TextAsset ta = Resources.Load(m_ResouceDefFile, typeof(TextAsset)) as TextAsset; 
			if (ta != null)
			{
				content = ta.text;
			}
			else
			{
				GameLog.LogError("StartManager:LoadPlatInfo faild, no exist buildin xml!" + fileName);
			}
		}
		LoadDefConfig(content,dicName);
	}

	/// <summary>
	/// Clears the target and then fills it from key=value lines. Each line is split only at its
	/// first '=', so values may contain '='. Example: "a_url = x?y=1" stores "a_url" → "x?y=1". A
	/// repeated key keeps its last value, and exceptions are logged rather than thrown.
	/// </summary>
	public void LoadDefConfig(string content, Dictionary<string, string> dicName)
	{
		dicName.Clear();
		try
		{
			string[] lines =content.Split('\n');
			if(lines!= null)
			{
				for(int i=0;i<lines.Length;i++)
				{
					string line = lines[i];
					line = line.Trim();
					if(line.Length == 0)
					{
						continue;
					}
					
					string[] keyValue = line.Split(new char[] { '=' }, 2);
					if (keyValue.Length < 2)
					{
						GameLog.LogError(String.Format("Parse const_text.txt faile,line:{0}", i));
						continue;
					}
					dicName[keyValue[0].Trim()] = keyValue[1].Trim();
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
	}
	#endregion
	
	/// <summary>
	/// On Android, iOS and Windows players the version comes from the packaged resource and also
	/// becomes m_PackAppVersion. In every other environment EditorLoadVersion builds it from two
	/// files on disk. If the resource is missing, AppVersion keeps its previous value.
	/// </summary>
	private void InitLocalVersion()
	{
        if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.WindowsPlayer)
		{
			TextAsset version = Resources.Load<TextAsset>(m_VersionPath);
			if(version == null)
			{
				GameLog.LogError("cannot find Version.txt in Start dir!");
				return;
			}
			AppVersion = version.text.Trim();
			m_PackAppVersion = AppVersion;
		}
	    else
	    {
	        EditorLoadVersion();
	    }
	}

	
	#region UI_SHOW
	/// <summary>
	/// Each value selects the text and the OK/NO handlers that OpenStartNote attaches to the note
	/// dialog.
	/// </summary>
	private enum NoteState
	{
		None = -1,
		InstallFailed,
		StorageFreeSizeNotEnough,
		OpenUpgradeStartNote,
		OpenDownloadPackNote,
		OpenUrlNote,
		OpenNoteUpgradeRetry,
		OpenNoteReInstall,
		OpenNoteReDownLoadServerList,
		OpenNoteReDownLoadGameDef,
	}
	
	/// <summary>
	/// Shows both buttons, then each case binds handlers and text; some cases hide NO again. The
	/// handlers are bound by method-name string, so renaming any StartNote* method silently
	/// disconnects its button.
	/// </summary>
	private void OpenStartNote(NoteState noteState)
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.ShowStartNote();
		SingletonMonoBehaviour<UIStartmanager>.Instance.ClearStartNoteBtn();
		SingletonMonoBehaviour<UIStartmanager>.Instance.ShowNOBtn();
		SingletonMonoBehaviour<UIStartmanager>.Instance.ShowOKBtn();
		
		switch (noteState)
		{
		case NoteState.InstallFailed:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteInstallOk"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("InstallFailed"));
			break;
		}
		case NoteState.StorageFreeSizeNotEnough:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteInstallOk"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("StorageFreeSizeNotEnough"));
			break;
		}
		case NoteState.OpenUpgradeStartNote:
		{
			string strMinVers = AppVersion;
			// The MB still to download: every version newer than AppVersion, minus whatever
			// already sits in Tmp from an earlier attempt.
			float totalMB = GetTotalUpgradeMB(strMinVers) - GetTmpDirSize();
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteUpgradeOk"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(string.Format(GetConstText("UpgradeCelluarNet"), totalMB));
			break;
		}
		case NoteState.OpenDownloadPackNote:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteDownloadPackOk"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			float packSize = 16;
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(string.Format(GetConstText("DownloadPackNet"), packSize));
			break;
		}
		case NoteState.OpenUrlNote:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteUrlOk"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.HideNOBtn();
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("UpgradeFailLowVers"));
			break;
		}
		case NoteState.OpenNoteUpgradeRetry:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteRetry"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			// FailFatal shows the network-failure text. Any other result shows the unknown-failure
			// text.
			if(m_UpgradeResult == EUpgradeResult.FailFatal)
			{
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("UpgradeNetFailed"));
			}
			else
			{
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("UpgradeFailUnknown"));
			}
			break;
		}
		case NoteState.OpenNoteReInstall:
		{
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartReInstallNoteQuit"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNOBtnDelegate(new EventDelegate(this, "StartNoteQuit"));
			SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("InstallNetFailed"));
			break;
		}

		case NoteState.OpenNoteReDownLoadServerList:
			{
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteRetryServerList"));
				SingletonMonoBehaviour<UIStartmanager>.Instance.HideNOBtn();
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("UpgradeNetFailed"));
				break;
			}
		case NoteState.OpenNoteReDownLoadGameDef:
			{
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetOKBtnDelegate(new EventDelegate(this, "StartNoteRetryGameDef"));
				SingletonMonoBehaviour<UIStartmanager>.Instance.HideNOBtn();
				SingletonMonoBehaviour<UIStartmanager>.Instance.SetNoteLable(GetConstText("UpgradeNetFailed"));
	
				break;
			}
		}
		SingletonMonoBehaviour<UIStartmanager>.Instance.ResetGrid();
	}
	
	public void SetShowFinishDelegate(UIStartmanager.VoidDelegate func)
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.SetShowFinishDelegate(func);
	}
	
	//本地安装进度百分比更新
	private void InstallProgressNotify(float rate)
	{
		// rate is expected in 0..1 and is truncated to a whole percent. Example: 0.457 shows
		// "45%". SetLabelText returns the composed string unchanged because it is not a text key.
		string strDes = GetConstText("InstallDesc");
		string label = String.Format("{0} {1}%", strDes, (int)(rate * 100));
		SetLabelText(label);
	}
	#endregion
	
	//本地安装完成回调函数
	public void SetInstallFinishDelegate(VoidDelegate finishFunc)
	{
		if (m_InstallData == null)
		{
			GameLog.LogError("StartManager:SetInstallFinishDelegate error, m_InstallData is null!");
			return;
		}
		if (finishFunc == null)
		{
			GameLog.LogError("StartManager:SetInstallFinishDelegate error, func is null!");
		}
		// The delegate is stored even when null, after logging. InstallFinishNotify invokes it on
		// success.
		m_LocalFinishFunc = finishFunc;

		// Attaches install callbacks to the shared InstallDataControl. A later SetUnZipDelegate
		// replaces them with the upgrade ones.
		m_InstallData.SetDelegate(InstallFinishNotify,InstallProgressNotify);
	}
	
	/// <summary>
	/// On success, Version.txt is written with the current AppVersion so CompareSetupVers finds it
	/// on the next start. On failure, a note is shown whose OK button restarts InstallBegin.
	/// </summary>
	private void InstallFinishNotify(bool isSuccess)
	{
		if(isSuccess)
		{
			GenerateVersionFile(AppVersion);
			m_LocalFinishFunc.Invoke();
		}
		else
		{
			OpenStartNote(NoteState.InstallFailed);
		}
	}

	public void SetInstallParam(string[] param)
	{
		if(m_InstallData == null)
		{
			GameLog.LogError("StartManager:SetInstallParam error, m_InstallData is null!");
			return;
		}
		if(param == null)
		{
			GameLog.LogError("StartManager:SetInstallParam error, param is null!");
			return;
		}
		// The install list must already be loaded, because the storage check and the parameters
		// both depend on it.
		if(m_InstallFiles == null || m_InstallFiles.Count == 0)
		{
			GameLog.LogError("StartManager:SetInstallParam error, m_InstallFiles is empty");
			return;
		}
		
		m_InstallData.SetParam(param);
	}

	/// <summary>
	/// Loads the list first so that StorageMinSize has data. The file names then go to
	/// InstallDataControl, and the copy itself starts from the coroutine.
	/// </summary>
	public void InstallBegin()
	{
        if (!LoadInstallList())
        {
			Debug.LogError("StartManager::InstallBegin LoadInstallList faild");
            return;
        }

		if(m_InstallData == null)
		{
			Debug.LogError("StartManager::InstallBegin m_InstallData is null");
			return;
		}
		List<string> install_files = new List<string>(m_InstallFiles.Keys);
		m_InstallData.SetParam(install_files.ToArray());
		StartCoroutine(StartInstall());
	}

	/// <summary>
	/// On Android the coroutine waits one frame, then compares the SD free space reported by the
	/// plugin with StorageMinSize. If space is short, it shows a note whose OK retries
	/// InstallBegin, and copying does not start.
	/// </summary>
	private IEnumerator StartInstall()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			yield return null;
			//exec on other frame
			long mbFreeSize = PluginTool.Instance.GetSDFreeSize();
			if (mbFreeSize < StorageMinSize)
			{
				OpenStartNote(NoteState.StorageFreeSizeNotEnough);
				GameLog.LogWarning("StartManager:InstallBegin warning, Storage Not Enough!");
				yield break;
			}
		}
		
		if(m_InstallData == null)
		{
			GameLog.LogError("StartManager:InstallBegin error, m_InstallData is null!");
			yield break;
		}

        m_InstallData.ToBegin();
	}
	#region UI_LABEL_SET
	
	public void ShowUI(string texName)
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.ShowUI(texName);
	}
	
	public void HideUI()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.HideUI();
	}
	
	public void ClearCacheLoopBg()
	{
		// Stops the background rotation that Update drives, before the cached sprites are
		// released.
		m_IsLoopBgSprite = false;
		SingletonMonoBehaviour<UIStartmanager>.Instance.ClearCacheLoopBg();
	}
	
	public void SetLabelText(string str)
	{
		// Every label string passes through GetConstText: a known key is replaced by its text, and
		// any other string is shown unchanged.
		SingletonMonoBehaviour<UIStartmanager>.Instance.SetLabelText(GetConstText(str));
	}
	#endregion
	//获取本地文字配置
	public string GetConstText(string key)
	{
		string str = key;
		if(m_GameTextDic != null)
		{
			// TryGetValue sets str to null when the key is missing, so the key is restored as the
			// fallback.
			if(false == m_GameTextDic.TryGetValue(key, out str))
			{
				str = key;
			}
		}
		return str;
	}
	//获取提审文字配置
	public string GetDefValue(string key)
	{
		// Returns "" rather than null for keys missing from url_define, so callers test with
		// IsNullOrEmpty.
		string str = "";
		if(m_DefConfigDic != null)
		{
			if(false == m_DefConfigDic.TryGetValue(key, out str))
			{
				str = "";
			}
		}
		return str;
	}

	public string GetPlatDiffValue(string key)
	{
		string str = "";
		if (m_PlatDiffDic != null)
		{
			if (false == m_PlatDiffDic.TryGetValue(key, out str))
			{
				str = "";
			}
		}
		return str;
	}
	
	public string GetUrlValue(string key)
	{
		string str = "";
		if (m_URLDic != null)
		{
			if (false == m_URLDic.TryGetValue(key, out str))
			{
				str = "";
			}
		}
		return str;
	}
	
	#region VERSION_CHECK
	public bool CompareSetupVers()
	{
		try
		{
            if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.WindowsPlayer)
			{
				string fileName = PluginTool.Instance.GetDataDir() + m_VersionFile;

				if (string.IsNullOrEmpty(AppVersion))
				{
					GameLog.LogError(String.Format("@ No App Version File, Error!"));
					return false;
				}

				if (!File.Exists(fileName))
				{
					GameLog.Log(String.Format("@ No SDCard Version File, Normal!"));
					return true;
				}

				FileStream fileStream = new FileStream(fileName, FileMode.Open);
				StreamReader strReader = new StreamReader(fileStream);
				// The file content is used untrimmed. GenerateVersionFile writes it without a
				// newline, so the two stay comparable.
				string sdCardVersions = strReader.ReadToEnd();
				strReader.Close();
				fileStream.Close();

				GameLog.Log(string.Format("@ App Version: {0}", AppVersion));
				GameLog.Log(string.Format("@ SDCard Version: {0}", sdCardVersions));
				int res = CompareVers(AppVersion, sdCardVersions);
				if (res == 1)
				{
					return true;
				}
				else
				{
					AppVersion = sdCardVersions;
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		catch (Exception e)
		{
			GameLog.LogError(String.Format("@ StartManager:CompareVersion hit exception --- {0}", e.ToString()));
			return false;
		}
	}

	public int CompareVers(string ver1, string ver2)
	{
		//Ver1 is apk page localfile ,ver2 is sd file(new version)
		string[] arrInfo1 = ver1.Split('.');
		if(arrInfo1 == null || arrInfo1.Length < 4)
		{
			GameLog.LogWarning("Appversion is null or version length less 4");
			return -1;
		}
		int testNumber = CheckNumber(arrInfo1[arrInfo1.Length - 1]);
		if (testNumber == -1)
		{
			GameLog.LogWarning("you version file is wrong");
			return -1;
		}
		
		string[] arrInfo2 = ver2.Split('.');
		if(arrInfo2 == null || arrInfo2.Length < 4)
		{
			GameLog.LogWarning("SDCardversion is null or version length less 4");
			return -1;
		}
		int testNumber2 = CheckNumber(arrInfo2[arrInfo2.Length - 1]);
		if (testNumber2 == -1)
		{
			GameLog.LogWarning("you version file is wrong");
			return -1;
		}
		
		int v1 = 0;		
		int v2 = 0;		
		int p = 1000000;	
		
		for(int i = 0; i <= arrInfo1.Length - 2; i++)
		{
			v1 += CheckNumber(arrInfo1[i]) * p;
			v2 += CheckNumber(arrInfo2[i]) * p;
			if(v1 == -1)
			{
				GameLog.LogWarning("you version file is wrong");
				return -1;
			}
			if(v1 == -1)
			{
				GameLog.LogWarning("you version file is wrong");
				return -1;
			}	
			p /=1000;
		}
		
		if(v1 == v2)
		{
			if(testNumber > testNumber2)
			{
				return 1;
			}
			else if(testNumber == testNumber2)
			{
				return 0;
			}
			return -1;
		}
		else if(v1 < v2)
		{
			return -2;
		}
		return 1;
	}

	/// <summary>
	/// Returns -1 for any text Int32.Parse rejects, including null and empty strings.
	/// </summary>
	private int CheckNumber(string chechnum)
	{
		int num = -1;
		try
		{
			num = Int32.Parse(chechnum);
		}
		catch
		{
		}
		return num;
	}
	
	private void EditorLoadVersion()
	{
		string versionPath = string.Format("{0}/../../s2-assetbundle-win/{1}", Application.dataPath, "BuildVersion.txt");
		versionPath = Util.RemoveUpFolder(versionPath);

		string mainVersionPath = PluginTool.Instance.GetDataDir() + "MainVersion.txt";

		try
		{
			if (File.Exists(versionPath) && File.Exists(mainVersionPath))
			{
				FileStream fileStream = new FileStream(versionPath, FileMode.Open);
				StreamReader strReader = new StreamReader(fileStream);
				
				FileStream mainVerStream = new FileStream(mainVersionPath, FileMode.Open);
				StreamReader mainVerReader = new StreamReader(mainVerStream);
				
				string curMainVer = mainVerReader.ReadToEnd().TrimEnd();
				curMainVer += ".";
				curMainVer += strReader.ReadToEnd().TrimEnd();
			
				AppVersion = curMainVer;
				
				strReader.Close();
				fileStream.Close();
				
				mainVerReader.Close();
				mainVerStream.Close();
			}
		}
		catch (Exception e)
		{
			GameLog.LogError(String.Format("@ StartManager:EditorLoadVersion hit exception --- {0}", e.ToString()));
		}
	}
	
	private bool ParseKeyValuePair(string sline, ref string skey, ref string svalue)
	{
		int idxOfEqueue = -1;
		if ((idxOfEqueue = sline.IndexOf('=')) <= 0)
		{
			return false;
		}
		int lenOfValueStr = sline.Length - idxOfEqueue - 1;
		skey = sline.Substring(0, idxOfEqueue).Trim();
		if (skey.Length <= 0)
		{
			return false;
		}
		svalue = (lenOfValueStr > 0) ? (sline.Substring(idxOfEqueue+1, lenOfValueStr).Trim()):("");
		return true;
	}
	
	/// <summary>
	/// Clears m_IniValue first, so a missing or unreadable file leaves it empty and later lookups
	/// return null. For a repeated key the first occurrence wins, unlike LoadDefConfig. Returns
	/// true only when the file existed and was read.
	/// </summary>
	public bool LoadIniFile(string fullPath)
	{
		try
		{
			m_IniValue.Clear();
			if(File.Exists(fullPath))
			{
				string fileStr = File.ReadAllText(fullPath);
				StringReader strReader = new StringReader(fileStr);
				
				string tmpLine = null;
				string tmpKey = null, tmpStr = null;
				while ((tmpLine=strReader.ReadLine()) != null)
				{
					tmpLine = tmpLine.Trim();
					if(ParseKeyValuePair(tmpLine, ref tmpKey, ref tmpStr) && !m_IniValue.ContainsKey(tmpKey))
					{
						m_IniValue.Add(tmpKey, tmpStr);
					}
				}
				if (strReader != null)
				{
					strReader.Close();
					strReader = null;
				}
				return true;
			}
		}
		catch (Exception e)
		{
			GameLog.LogError(String.Format("@ StartManager:LoadUpVersFile hit exception --- {0}", e.ToString()));
		}
		return false;
	}

	/// <summary>
	/// Returns null, not "", for unknown keys and for a null or empty key.
	/// </summary>
	public string GetIniValue(string skey)
	{
		string retStr = null;
		if (!string.IsNullOrEmpty(skey))
		{
			if (m_IniValue.ContainsKey(skey))
			{
				retStr = m_IniValue[skey];
			}
		}
		else
		{
			GameLog.LogWarning("@ StartManager:GetIniValue error, param key is null or empty!");
		}
		return retStr;
	}
	
	public bool GetVersionList(string strVersList)
	{
		try
		{
			m_VersionInfoList.Clear();
			if (string.IsNullOrEmpty(strVersList))
			{
				return false;
			}
			strVersList = strVersList.Trim();
			string[] arrVersionList = strVersList.Split(new char[]{'@'});
			if (arrVersionList == null)
			{
				return false;
			}
			string verInfo = null;
			for (int i = 0; i < arrVersionList.Length; i++)
			{
				verInfo = arrVersionList[i].Trim();
				if (string.IsNullOrEmpty(verInfo))
				{
					return false;
				}
				string[] verData = verInfo.Split(new char[]{'-'});
				if (verData == null)
				{
					return false;
				}
				if (verData.Length != 2)
				{
					return false;
				}
				VersionInfo vInfo = new VersionInfo();
				vInfo.m_Version = verData[0];
				vInfo.m_KbSize = float.Parse(verData[1]);
				m_VersionInfoList.Add(vInfo);
			}
			return true;
		}
		catch (Exception e)
		{
			GameLog.LogError(String.Format("@ StartManager:LoadVersionList hit exception --- {0}", e.ToString()));
		}
		return false;
	}
	
	private float GetTotalUpgradeMB(string curVers)
	{
		float fTotalSize = 0.0f;
		int index = 0;
		for (int i = 0; i < m_VersionInfoList.Count; i++)
		{
			VersionInfo vInfo = m_VersionInfoList[i];
			if (curVers == vInfo.m_Version)
			{
				index = i;
				break;
			}
		}
		for (int i = m_VersionInfoList.Count - 1; i >= 0; i--)
		{
			if (i < index)
			{
				fTotalSize += m_VersionInfoList[i].m_KbSize;
			}
		}
		return fTotalSize / 1024;
	}
	
	public string GetNextVersion(string curVersion)
	{
		string nextVers = null;
		if (!string.IsNullOrEmpty(curVersion))
		{
			curVersion = curVersion.Trim();
			for (int i = 0; i < m_VersionInfoList.Count; i++)
			{
				VersionInfo vInfo = m_VersionInfoList[i];
				string localVer = vInfo.m_Version;
				int idxOfNextVer = i - 1;
				if (localVer == curVersion && idxOfNextVer >= 0)
				{
					nextVers = m_VersionInfoList[idxOfNextVer].m_Version;
					break;
				}
			}
		}
		else
		{
			GameLog.LogWarning("@ StartManager:GetNextVersion error, param curVersion is null or empty!");
		}
		return nextVers;
	}
	
	/// <summary>
	/// Keeps every non-empty trimmed line. DownloadByList and UnZipUpgradeData read each as
	/// fileName,md5,kbSize. Cleared first, so a failed load leaves no entries from an earlier
	/// version.
	/// </summary>
	public bool LoadUpgradeList(string filePath)
	{
		try
		{
			m_UpgradeList.Clear();
			if(File.Exists(filePath))
			{
				string fileStr = File.ReadAllText(filePath);
				StringReader strReader = new StringReader(fileStr);
				
				string line = null;
				while ((line=strReader.ReadLine()) != null)
				{
					line = line.Trim();
					if (!string.IsNullOrEmpty(line))
					{
						m_UpgradeList.Add(line);
					}
				}
				if (strReader != null)
				{
					strReader.Close();
					strReader = null;
				}
				return true;
			}
		}
		catch (Exception e)
		{
			GameLog.LogError(String.Format("@ StartManager:LoadUpgradeList hit exception --- {0}", e.ToString()));
		}
		return false;
	}
	
	public string GetUpgradeInfoByIndex(int idx)
	{
		string line = null;
		// Out-of-range indexes return null instead of throwing.
		if(idx>=0 && idx<m_UpgradeList.Count)
		{
			line = m_UpgradeList[idx];
		}
		return line;
	}
	
	public int GetUpgradeInfoCount()
	{
		return m_UpgradeList.Count;
	}

	/// <summary>
	/// Queues names for the next UnZipBegin, which hands the whole queue to InstallDataControl and
	/// then empties it.
	/// </summary>
	public void RequestUnZipFile(string zipFile)
	{
		if (!string.IsNullOrEmpty(zipFile))
		{
			m_UnZipList.Add(zipFile);
		}
		else
		{
			GameLog.LogWarning("StartManager:AddUpgradeUnZip error, zipFile is null or empty!");
		}
	}

	public void UnZipBegin()
	{
		// SetUnZipDelegate must be called before this, or the finish notice goes to whatever
		// delegate was set last.
		if (m_UnZipList.Count != 0)
		{
			m_InstallData.SetParam(m_UnZipList.ToArray());
			m_InstallData.ToUpgradeBegin();
			m_UnZipList.Clear();
		}
		else
		{
			GameLog.LogWarning("StartManager:UnZipUpgradeBegin error, m_UnZipList is empty!");
		}
	}

	/// <summary>
	/// Replaces the install callbacks on the shared InstallDataControl with func and the upgrade
	/// progress label.
	/// </summary>
	public void SetUnZipDelegate(InstallDataControl.FinishDelegate func)
	{
		if (m_InstallData == null)
		{
			GameLog.LogError("StartManager:SetUpgradeDelegate error, m_InstallData is null!");
			return;
		}
		if (func == null)
		{
			GameLog.LogError("StartManager:SetUpgradeDelegate error, func is null!");
		}
		m_InstallData.SetDelegate(func, UpgradeProgressNotify);
	}
	
	public void DeleteDirectory(string dirPath)
	{
		if (string.IsNullOrEmpty(dirPath))
		{
			GameLog.LogError("StartManager:DeleteDirectory error, dirPath is null or empty!");
			return;
		}
		// Recursive delete. A directory that does not exist is ignored.
		if (Directory.Exists(dirPath))
		{
			Directory.Delete(dirPath, true);
		}
	}
	#endregion

	#region NET_CODE
	//下载升级版本号文件更新
	public void RequestUpVersionInfo(CheckUpgradeDelegate callback)
	{
		// A standalone version check that reports through the callback instead of the Update state
		// machine. Download or parse errors give Failed, being below min_version gives ToManual,
		// being below cur_version gives ToUpgrade, and otherwise Continue. m_URLDic must already
		// hold upgrade_server. Every download in this class follows the same order: queue the
		// request, set the delegates, then call ToBegin.
		string downloadUrl = GetFullURL(m_UpVersFileName);
		string upVersTmpPath = GetTmpPath(m_UpVersFileName);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_UpVersFileName, downloadUrl, upVersTmpPath);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:CheckUpgrade() error, download up version file failed!");
				callback((int)ECheckResultCode.Failed);
				return;
			}
			bool isLoadOK = LoadIniFile(upVersTmpPath);
			if (!isLoadOK)
			{
				GameLog.LogError("StartManager:CheckUpgrade() error, cannot load up version file!");
				callback((int)ECheckResultCode.Failed);
				return;
			}
			string curVer = AppVersion;
			string minVer = GetIniValue(m_RemoteMinVersionKey);
			int ret1 = CompareVers(curVer, minVer);
			// Any negative result counts as older, so -1 (last part older, or malformed) and -2
			// (leading parts older) are handled the same way.
			if (ret1 < 0)
			{
				callback((int)ECheckResultCode.ToManual);
				return;
			}
			else
			{
				string maxVer = GetIniValue(m_RemoteMaxVersionKey);
				int ret2 = CompareVers(curVer, maxVer);
				if (ret2 < 0)
				{
					callback((int)ECheckResultCode.ToUpgrade);
					return;
				}
			}
			callback((int)ECheckResultCode.Continue);
		});

		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}

	//下载服务器列表更新
	public void RequestServerlist(DownLoadServerList callback)
	{
		// Unlike AcqServerInfoBegin, failures here only increase the counter. Retrying is left to
		// the caller via the -1 result.
		string strUserType = GetPlatDiffValue("usertype");
		string serverlistUrl = GetServerListUrl(strUserType);
		string localTmpPath = GetTmpPath(m_ServerlistXml);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_ServerlistXml, serverlistUrl, localTmpPath);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:AcqServerInfoBegin() download server info files failed!");

				RetryServerListTime++;
				callback(-1);
				return;
			}
			string tmpPath = GetTmpPath(m_ServerlistXml);
			string dstPath = GetDstDir(m_ServerlistXml);
			// server_list.xml has no '/', so GetDstDir returns the data directory itself as the
			// copy target.
			CopyHelper.DirectCopy(tmpPath, dstPath);
			callback(1);
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}

	/// <summary>
	/// Downloads the whole package from apk_server into Tmp/minpack.apk. Success schedules PackApp
	/// through Update, and failure ends the upgrade as FailFatal.
	/// </summary>
	public void RequestMinPack()
	{
		string packServer = GetUrlValue("apk_server");
		string downloadUrl = packServer;
		string localTmpPath = GetTmpPath(m_UpMinPack);

		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_UpMinPack, downloadUrl, localTmpPath);

		string strDesc = GetConstText("PackDownload");

        string packSize = GetIniValue(m_packSizeKey);
        if (string.IsNullOrEmpty(packSize))
            packSize = "unknow";
        packSize.ToLower();

		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
            // Shows one file of one, the downloaded bytes converted to MB (5,242,880 gives
            // "5.0MB"), and pack_size. pack_size is a string, so the F1 format does not change it.
            SetLabelText(string.Format("{0} {1}/{2} ({3:F1}MB/{4:F1}MB)", strDesc, curFileCount, 1, curSize / 1024.0f / 1024.0f,packSize));
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:DownloadByList() error, download min package failed!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			StartUpgradeFunc(EUpgradeFunc.PackApp);
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();

	}

	//从服务器下载小包资源
	public void DownloadPack()
	{
		// Each step method first clears the pending step so that Update does not start it again on
		// the next frame.
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
			
		// iOS opens the ipa_server address. On Android, plat_diff is reloaded and a usertype from
		// 2000 up to but excluding 2100 opens apk_server, while any other value downloads the
		// package inside the client.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string ipaURL = GetUrlValue("ipa_server");
			
			if (string.IsNullOrEmpty(ipaURL))
			{
				GameLog.LogError("StartManager:DownloadPack() error, no url for ios");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			Application.OpenURL(ipaURL);
			
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			LoadDefFile(m_PlatDiff, m_PlatDiffDic);

			string strUserType = GetPlatDiffValue("usertype");

			int nusertype = Int32.Parse(strUserType);

			if(nusertype >= 2000 && nusertype < 2100)
			{
				string apkURL = GetUrlValue("apk_server");
			
				if (string.IsNullOrEmpty(apkURL))
				{
					GameLog.LogError("StartManager:DownloadPack() error, no url for android");
					DoUpgradeFinish(EUpgradeResult.FailFatal);
					return;
				}
				Application.OpenURL(apkURL);
			}
			else
			{
				SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();
				RequestMinPack();
			}
		}
	}
	
	/// <summary>
	/// Requires androidapk_md5 from the last loaded up_version.txt. A missing value or a mismatch
	/// ends the upgrade as FailFatal; a match hands the file to the plugin for installation.
	/// </summary>
	public void PackApp()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		
		string apkPath = GetTmpPath(m_UpMinPack);
		string md5Str = GetIniValue(m_RemoteMd5).ToLower();

		if (string.IsNullOrEmpty(md5Str))
		{
			GameLog.LogError("StartManager:DownloadPack() error, no subFileMd5 for ios");
			DoUpgradeFinish(EUpgradeResult.FailFatal);
			return;
		}
		
		string realMd5 = Util.md5file(apkPath).ToLower();
			
		if (md5Str != realMd5)
		{
			GameLog.LogError("StartManager:DownloadByList() error, download min package min!");
			DoUpgradeFinish(EUpgradeResult.FailFatal);
			return;
		}

		PluginTool.Instance.InstallApp(apkPath);
	}
	#endregion

	private void Update()
	{
		// Rotates the start background every m_DeltaLoopTime seconds while rotation is on,
		// independent of any upgrade step.
		if (m_IsLoopBgSprite)
		{
			m_CurDeltaLoopTime += Time.deltaTime;
			if (m_CurDeltaLoopTime > m_DeltaLoopTime)
			{
				m_CurDeltaLoopTime = 0;
				ChangeBgSprite();
			}
		}
		// Runs at most one scheduled step per frame. This defers each step out of the callback
		// that scheduled it instead of nesting steps inside one another.
		if (!m_IsExecuteFunc)
		{
			return;
		}
		switch (m_NextUpgradeFunc)
		{
		case EUpgradeFunc.CheckUpgrade:
			CheckUpgrade();
			break;
		case EUpgradeFunc.DoUpgrade:
			DoUpgrade();
			break;
		case EUpgradeFunc.GetUpgradeList:
			GetUpgradeList();
			break;
		case EUpgradeFunc.DownloadByList:
			DownloadByList();
			break;
		case EUpgradeFunc.UnZipUpgrade:
			UnZipUpgradeData();
			break;
		case EUpgradeFunc.Finish:
			UpgradeDataFinish();
			break;
		case EUpgradeFunc.DownloadPackOk:
			DownloadPack();
			break;
		case EUpgradeFunc.PackApp:
			PackApp();
			break;
		case EUpgradeFunc.ReDownloadServerList:
			ReDownloadServerList();
			break;
		case EUpgradeFunc.DownloadGameDef:
			DownloadGamedefXml();
			break;
		case EUpgradeFunc.DownloadAnoucement:
			DownloadAnoucementXml();
			break;

		case EUpgradeFunc.ReDownloadGameDef:
			ReDownloadGamedefXml();
			break;
		default:break;
		}
	}
	/// <summary>
	/// Only records the step; Update runs it on the next frame. A later call before then overwrites
	/// an earlier one.
	/// </summary>
	private void StartUpgradeFunc(EUpgradeFunc next)
	{
		m_IsExecuteFunc = true;
		m_NextUpgradeFunc = next;
	}
	
	//升级过程完成回调函数
	public void SetUpgradeFinishDelegate(VoidDelegate func)
	{
		// A null delegate is rejected and the previous one kept. UpgradeDataFinish calls the
		// delegate once and then clears it.
		if (func == null)
		{
			GameLog.LogError("StartManager:SetInstallFinishDelegate error, func is null!");
			return;
		}
		m_OnUpgradeFinished = func;
	}
	public void SetAcqServerInfoFinishDelegate(VoidDelegate func)
	{
		if (func == null)
		{
			GameLog.LogError("StartManager:SetAcqServerInfoFinishDelegate error, func is null!");
			return;
		}
		m_OnAcqServerInfoFinished = func;
	}
	/// <summary>
	/// Starts a run: the checks proceed only on device builds, when is_begin_upgrade from
	/// game_def.xml parses as true, and when server_list.xml loads with all required URLs.
	/// Otherwise it finishes at once as Success, which still writes Version.txt, deletes Tmp and
	/// calls the finish delegate on the next frame.
	/// </summary>
	public void UpgradeBegin()
	{
		m_IsUpgradeRunning = true;
		m_UpgradeResult = EUpgradeResult.Success;
		bool canUpgrade = bool.Parse(m_IsBeginUpgrade);
		bool needToUpgrade = false;

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
        Application.platform == RuntimePlatform.Android ||
        Application.platform == RuntimePlatform.WindowsPlayer)
		{
			if (canUpgrade)
			{
				needToUpgrade = true;
			}
		}
		// Called even when no upgrade will run, so m_URLDic is always refreshed here.
		bool isLoadServerOK = LoadServerInfo();
		m_TmpAppVersion = AppVersion;
		if(needToUpgrade && isLoadServerOK)
		{
			StartUpgradeFunc(EUpgradeFunc.CheckUpgrade);
		}
		else
		{

			DoUpgradeFinish(EUpgradeResult.Success);
		}
	}
	
	private string GetFullURL(string relativeStr)
	{
		string fullURL = string.Empty;
		if(string.IsNullOrEmpty(relativeStr))
		{
			GameLog.LogError("StartManager:GetFullURL() error, relativeStr is null or empty!");
			return fullURL;
		}
		string platformMainKey = GetPlatformMainKey();
		string upgradeServer = GetUrlValue("upgrade_server");
		fullURL = string.Format("{0}/{1}/{2}", upgradeServer, platformMainKey, relativeStr);
		return fullURL;
	}
	
	/// <summary>
	/// Builds the url_define key: "win_serverlist_url" plus "_&lt;userType&gt;" if given, or
	/// "outside_…" on iOS and Android. Example: Android with type 2005 looks up
	/// "outside_serverlist_url_2005". A missing key logs an error and returns "".
	/// </summary>
	public string GetServerListUrl(string userType = null)
	{
		string strHead = "_serverlist_url";
		string strHost = "win";
		string strType = string.Empty;
		
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			strHost = "outside";
		}
		
		if(string.IsNullOrEmpty(userType))
		{
			strType = string.Format("{0}{1}", strHost, strHead);
		}
		else
		{
			strType = string.Format("{0}{1}_{2}", strHost, strHead, userType);
		}
		
		string url = GetDefValue(strType);
		
		if(string.IsNullOrEmpty(url))
		{
			GameLog.LogError(string.Format("url is null key not find {0}",strType));
		}
		return url;
	}
	private string GetTmpPath(string relativeStr)
	{
		string tmpPath = string.Empty;
		if(string.IsNullOrEmpty(relativeStr))
		{
			GameLog.LogError("StartManager:GetTmpPath() error, relativeStr is null or empty!");
			return tmpPath;
		}
		string dataDir = PluginTool.Instance.GetDataDir();
		tmpPath = string.Format("{0}{1}/{2}", dataDir, m_LocalTmpDir, relativeStr);
		return tmpPath;
	}
	
	/// <summary>
	/// Returns a directory, not a file path: the data directory plus the relative path's folder
	/// part, including its trailing '/'. Example: "ui/a.ab" gives "&lt;data&gt;ui/", and
	/// "server_list.xml" gives "&lt;data&gt;". GetZipPath appends the file name itself.
	/// </summary>
	private string GetDstDir(string relativeStr)
	{
		string dstDir = string.Empty;
		if(string.IsNullOrEmpty(relativeStr))
		{
			GameLog.LogError("StartManager:GetDstDir() error, relativeStr is null or empty!");
			return dstDir;
		}
		dstDir = PluginTool.Instance.GetDataDir();
		int srcSlashIndex = relativeStr.LastIndexOf('/');
		if(srcSlashIndex != -1)
		{
			string subDir = relativeStr.Substring(0, srcSlashIndex+1);
			dstDir = string.Format("{0}{1}", dstDir, subDir);
		}
		
		return dstDir;
	}
	
	/// <summary>
	/// Only records the result and schedules Finish. The note or the finish delegate appears when
	/// UpgradeDataFinish runs on the next frame.
	/// </summary>
	private void DoUpgradeFinish(EUpgradeResult result)
	{
		m_UpgradeResult = result;
		StartUpgradeFunc(EUpgradeFunc.Finish);
	}
	
	private void UpgradeProgressNotify(float rate)
	{
		string strDesc = GetConstText("UpgradeInstall");
		string label = String.Format("{0} {1}%", strDesc, (int)(rate * 100));
		SetLabelText(label);
	}

	/// <summary>
	/// Folder name used inside upgrade URLs. Every platform other than iOS and Android, including
	/// the editor, maps to "win".
	/// </summary>
	public string GetPlatformMainKey()
	{
		string os = "win";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			os = "ios";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			os = "android";
		}
		return os;
	}

	public string GetPlatformSubKey()
	{
		string os = "win";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			os = "ios";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			os = "android";
		}
		return os;
	}

	/// <summary>
	/// Reads attribute attr from a child of xmlNode tagged name. Returns "" when the node, the
	/// child or the attribute is missing, so callers only need an IsNullOrEmpty check.
	/// </summary>
	static private string ReadXMLValue(SecurityElement xmlNode, string name, string attr)
	{
		if (xmlNode == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(attr))
		{
			return string.Empty;
		}
		string strValue = string.Empty;
		SecurityElement versions = xmlNode.SearchForChildByTag(name);
		if (versions != null)
		{
			string val = versions.Attribute(attr);
			if (val != null)
			{
				strValue = val;
			}
		}
		return strValue;
	}

	/// <summary>
	/// Reads attribute attr directly from xmlNode, with the same "" fallback.
	/// </summary>
	static private string ReadXMLValue(SecurityElement xmlNode, string attr)
	{
		if (xmlNode == null || string.IsNullOrEmpty(attr))
		{
			return string.Empty;
		}
		string strValue = string.Empty;
		string val = xmlNode.Attribute(attr);
		if (val != null)
		{
			strValue = val;
		}
		return strValue;
	}

	/// <summary>
	/// Reads RootPath/game_def.xml and requires a gamedef root with a non-empty is_begin_upgrade.
	/// If is_open_log or use_sdk_update does not parse, the error is only logged, and bool.TryParse
	/// leaves the field false.
	/// </summary>
	public bool LoadGameDefXml()
	{
		try
		{
			string xmlContent = null;

			string platpath = PluginTool.Instance.RootPath + "game_def.xml";

			if (File.Exists(platpath))
			{
				xmlContent = File.ReadAllText(platpath,System.Text.Encoding.Default);
				if (xmlContent == null)
				{
					Debug.Log(" not find " + platpath);
					return false;
				}
			}

			SecurityElement xmlRoot = Engine.Common.XmlParser.LoadXml(xmlContent);
			if (xmlRoot != null && xmlRoot.Tag == "gamedef")
			{
				m_IsBeginUpgrade = ReadXMLValue(xmlRoot, "is_begin_upgrade", "val");
				if (string.IsNullOrEmpty(m_IsBeginUpgrade))
				{
					GameLog.LogError("StartManager:LoadGameDef faild, xml lack of nodes!");
					return false;
				}
                string strOpenLog = ReadXMLValue(xmlRoot, "is_open_log", "val");
                if (!bool.TryParse(strOpenLog, out m_OutLog))
                {
					GameLog.LogError("StartManager:LoadGameDef faild, is_open_log " + strOpenLog);
                }

				string strUseSdkUpdate = ReadXMLValue(xmlRoot, "use_sdk_update", "val");
				if (!bool.TryParse(strUseSdkUpdate, out m_useSdkUpdate))
				{
					GameLog.LogError("StartManager:LoadGameDef faild, use_sdk_update:" + strUseSdkUpdate);
				}
				else
				{
					GameLog.LogError("m_useSdkUpdate:" + m_useSdkUpdate);
				}
			}
			else
			{
				GameLog.LogError("StartManager:LoadGameDef() error, no exist [platinfo] node!");
				return false;
			}
		}
		catch (Exception e)
		{
			GameLog.LogError("StartManager:LoadGameDef() hit Exception, " + e.ToString());
			return false;
		}
		return true;
	}
	//load serverlist.xml
	public bool LoadServerInfo()
	{
		// Cleared before parsing, so any failure leaves every URL empty and GetUrlValue returns
		// "".
		m_URLDic.Clear();
		try
		{
			string xmlContent = null;

			string platpath = PluginTool.Instance.RootPath + "server_list.xml";

			if (File.Exists(platpath))
			{
				xmlContent = File.ReadAllText(platpath, System.Text.Encoding.Default);
				if (xmlContent == null)
				{
					GameLog.LogError(" not find " + platpath);
					return false;
				}
			}
			else
			{
				GameLog.LogError("StartManager:LoadServerInfo faild, not find xml file!");
				return false;
			}
			SecurityElement xmlRoot = Engine.Common.XmlParser.LoadXml(xmlContent);
			if (xmlRoot != null && xmlRoot.Tag == "serverlist")
			{
				// These are attributes of the serverlist root element itself. upgrade, anoucement,
				// apk, gamedef and ipa are required; gameconfig, comment and shareinfo may be
				// empty.
				m_URLDic["upgrade_server"] = ReadXMLValue(xmlRoot, "upgrade_server");
				m_URLDic["anoucement_server"] = ReadXMLValue(xmlRoot, "anoucement_server");
				m_URLDic["apk_server"] = ReadXMLValue(xmlRoot, "apk_server");
				m_URLDic["ipa_server"] = ReadXMLValue(xmlRoot, "ipa_server");
				m_URLDic["gamedef_server"] = ReadXMLValue(xmlRoot, "gamedef_server");
				m_URLDic["gameconfig_server"] = ReadXMLValue(xmlRoot, "gameconfig_server");
				m_URLDic["comment_server"] = ReadXMLValue(xmlRoot, "comment_server");
                m_URLDic["shareinfo_server"] = ReadXMLValue(xmlRoot, "shareinfo_server");

				if (string.IsNullOrEmpty(m_URLDic["upgrade_server"]) || string.IsNullOrEmpty(m_URLDic["anoucement_server"])
					|| string.IsNullOrEmpty(m_URLDic["apk_server"]) || string.IsNullOrEmpty(m_URLDic["gamedef_server"])
					|| string.IsNullOrEmpty(m_URLDic["ipa_server"]))
				{
					GameLog.LogError("StartManager:LoadServerInfo faild, xml lack of nodes!");
					return false;
				}
			}
			else
			{
				GameLog.LogError("StartManager:LoadServerInfo() error, no exist [serverlist] node!");
				return false;
			}
		}
		catch (Exception e)
		{
			GameLog.LogError("StartManager:LoadServerInfo() hit Exception, " + e.ToString());
			return false;
		}
		return true;
	}
	
	private bool ChangeBgSprite()
	{

		// Advances cyclically through m_LoopBgSprites. The index starts at 0, so the first change
		// shows entry 1, and after entry 5 it wraps back to 0.
		m_LoopCount = (m_LoopCount + 1) % m_LoopBgSprites.Length;
		ShowUI(m_LoopBgSprites[m_LoopCount]);
		return true;
	}
	
	/// <summary>
	/// Downloads up_version.txt and decides the path. Below min_version, the package must be
	/// replaced, unless the difference is in the leading parts, SDK update is enabled and the
	/// platform is Android, which skips straight to Success. Below cur_version, the client patches.
	/// Otherwise the run finishes as Success.
	/// </summary>
	private void CheckUpgrade()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		
		SetLabelText(GetConstText("CheckVersion"));
		
		string downloadUrl = GetFullURL(m_UpVersFileName);
		string upVersTmpPath = GetTmpPath(m_UpVersFileName);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_UpVersFileName, downloadUrl, upVersTmpPath);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:CheckUpgrade() error, download up version file failed!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			bool isLoadOK = LoadIniFile(upVersTmpPath);
			if (!isLoadOK)
			{
				GameLog.LogError("StartManager:CheckUpgrade() error, cannot load up version file!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			string verLists = GetIniValue(m_RemoteVersionListKey);
			// Refills m_VersionInfoList, which DoUpgrade and the size shown in the notes rely on.
			bool isGetVerOk = GetVersionList(verLists);
			if(!isGetVerOk)
			{
				GameLog.LogError("StartManager:CheckUpgrade() error, cannot read up version file!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			string curVer = AppVersion;

			string minVer = GetIniValue(m_RemoteMinVersionKey);
			int ret1 = CompareVers(curVer, minVer);
			Debug.LogError("vsMin:" + ret1);
			if (ret1 < 0)
			{
				if(ret1 == -2 && m_useSdkUpdate && Application.platform == RuntimePlatform.Android)
				{
					Debug.LogError("[harmless]m_useSdkUpdate true,so skip update and go to login.");
					DoUpgradeFinish(EUpgradeResult.Success);
				}
				else
				{
					// Any state other than ReachableViaLocalAreaNetwork, including no connection,
					// shows a note that asks for confirmation. On LAN the URL note is shown; its
					// OK button also leads to DownloadPack.
					if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
					{
						OpenStartNote(NoteState.OpenDownloadPackNote);
					}
					else
					{
						OpenStartNote(NoteState.OpenUrlNote);
					}
				}
			}
			else
			{
				string maxVer = GetIniValue(m_RemoteMaxVersionKey);
				int ret2 = CompareVers(curVer, maxVer);
				if (ret2 < 0)
				{
					// Off a local network the player confirms the download size first. On LAN the
					// client patches straight away.
					if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
					{
						OpenStartNote(NoteState.OpenUpgradeStartNote);
					}
					else
					{
						StartUpgradeFunc(EUpgradeFunc.DoUpgrade);
					}
				}
				else
				{
					DoUpgradeFinish(EUpgradeResult.Success);
				}
			}
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}
	
	private void DoUpgrade()
	{
		string nextTmpVers = GetNextVersion(m_TmpAppVersion);
		if (!string.IsNullOrEmpty(nextTmpVers))
		{
			GenerateVersionFile(m_TmpAppVersion);
			m_TmpAppVersion = nextTmpVers;
			StartUpgradeFunc(EUpgradeFunc.GetUpgradeList);
		}
		else
		{
			DoUpgradeFinish(EUpgradeResult.Success);
		}
	}
	
	/// <summary>
	/// Fetches "&lt;version&gt;/upgrade_list.txt" for the version now being applied, into the
	/// matching path under Tmp.
	/// </summary>
	private void GetUpgradeList()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		
		string curTmpVers = m_TmpAppVersion;
		
		string relativeUpgradeList = string.Format("{0}/{1}", curTmpVers, m_UpgradeListName);
		string upgradeListUrl = GetFullURL(relativeUpgradeList);
		string upgradeListTmpPath = GetTmpPath(relativeUpgradeList);
		SetLabelText(GetConstText("UpgradeDownload"));
		
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_UpgradeListName, upgradeListUrl, upgradeListTmpPath);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:GetUpgradeList() error, download upgrade list file failed!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			bool isLoadOK = LoadUpgradeList(upgradeListTmpPath);
			if(!isLoadOK)
			{
				GameLog.LogError("StartManager:GetUpgradeList() error, cannot load upgrade list file!!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}
			StartUpgradeFunc(EUpgradeFunc.DownloadByList);
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}
	
	/// <summary>
	/// Queues every listed file, adds up the third field in KB for the label, and moves to unzip
	/// once all files arrive. Example: 512 + 1536 KB shows 2.0MB. An empty list skips straight to
	/// the next version.
	/// </summary>
	private void DownloadByList()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		int count = GetUpgradeInfoCount();
		if (count > 0)
		{
			string curTmpVers = m_TmpAppVersion;
			float totalKbSize = 0.0f;
			for (int i = 0; i < count; i++)
			{
				string line = GetUpgradeInfoByIndex(i);
				if (!string.IsNullOrEmpty(line))
				{
					string[] uFileInfo = line.Split(new char[]{','});
					string fileName = uFileInfo[0];
					totalKbSize += float.Parse(uFileInfo[2]);
					string relativeUpgradeFile = string.Format("{0}/{1}", curTmpVers, fileName);
					string upgradeFileUrl = GetFullURL(relativeUpgradeFile);
					string upgradeFileTmpPath = GetTmpPath(relativeUpgradeFile);
					SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(fileName, upgradeFileUrl, upgradeFileTmpPath);
				}
			}
			
			float mbTotalSize = totalKbSize / 1024;
			
			// AppVersion is still the version before this hop and m_TmpAppVersion the target, so
			// the label shows from → to.
			string strDesc = string.Format(GetConstText("UpgradeDownLoadByVer"), AppVersion, m_TmpAppVersion);
			SetLabelText(string.Format("{0} ({1:F1}MB)", strDesc, mbTotalSize));
			
			SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
			delegate (long curSize, int curFileCount)
			{
				SetLabelText(string.Format("{0} ({1:F1}MB/{2:F1}MB)", strDesc, curSize/1024.0f/1024.0f, mbTotalSize));
			},
			delegate (bool isSuccess)
			{
				if (!isSuccess)
				{
					GameLog.LogError("StartManager:DownloadByList() error, download files in list failed!");
					DoUpgradeFinish(EUpgradeResult.FailFatal);
					return;
				}
				StartUpgradeFunc(EUpgradeFunc.UnZipUpgrade);
			});
			SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
		}
		else
		{
			StartUpgradeFunc(EUpgradeFunc.DoUpgrade);
		}
	}
	
	/// <summary>
	/// Works in three passes. First every MD5 is checked, so nothing is copied if any file is bad.
	/// Then each file is copied from Tmp to the same relative folder under the data directory.
	/// Finally, names containing ".zip" anywhere are queued for extraction. When extraction
	/// finishes, ModifyLKFileSys decides whether the next version may start.
	/// </summary>
	private void UnZipUpgradeData()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;
		
		int count = GetUpgradeInfoCount();
		if (count > 0)
		{
			SetLabelText(GetConstText("UpgradeInstall"));
			string curTmpVers = m_TmpAppVersion;
			for (int i = 0; i < count; i++)
			{
				string line = GetUpgradeInfoByIndex(i);
				if (!string.IsNullOrEmpty(line))
				{
					string[] uFileInfo = line.Split(new char[]{','});
					string fileName = uFileInfo[0];
					string fileMd5 = uFileInfo[1].ToLower();
					fileMd5 = fileMd5.ToLower();
					string relativeUpgradeFile = string.Format("{0}/{1}", curTmpVers, fileName);
					string upgradeFileTmpPath = GetTmpPath(relativeUpgradeFile);
					string fileMD5 = Util.md5file(upgradeFileTmpPath).ToLower();
					if(fileMd5 != fileMD5)
					{
						GameLog.LogError(String.Format("StartManager:UnZipUpgradeData() error, file name: {0} md5 wrong, desc: {1}, file: {2}!", relativeUpgradeFile, fileMd5, fileMD5));
						DoUpgradeFinish(EUpgradeResult.FailFatal);
						return;
					}
				}
			}

			for (int i = 0; i < count; i++)
			{
				string line = GetUpgradeInfoByIndex(i);
				if (!string.IsNullOrEmpty(line))
				{
					string[] uFileInfo = line.Split(new char[]{','});
					string fileName = uFileInfo[0];

					string relativeUpgradeFile = string.Format("{0}/{1}", curTmpVers, fileName);
					string upgradeFileTmpPath = GetTmpPath(relativeUpgradeFile);
					
					// The version prefix is dropped here, so files land at their listed relative
					// path directly under the data directory.
					string upgradeFileDstDir = GetDstDir(fileName);

					CopyHelper.DirectCopy(upgradeFileTmpPath, upgradeFileDstDir);
				}
			}
			
			
			for(int i=0;i<count;i++)
			{
				string line = GetUpgradeInfoByIndex(i);
				if (!string.IsNullOrEmpty(line))
				{
					string[] uFileInfo = line.Split(new char[]{','});
					string fileName = uFileInfo[0];

					int idxOfDot = fileName.IndexOf(".zip");
					if (idxOfDot != -1)
					{
						RequestUnZipFile(fileName);
					}
				}
			}

			InstallDataControl.FinishDelegate func = delegate(bool isSuccess)
			{
				if(!isSuccess)
				{
					GameLog.LogError("StartManager:UnZipUpgradeData() error, unzip files failed!");
					DoUpgradeFinish(EUpgradeResult.FailFatal);
					return;
				}
				ModifyLKFileSys();
			};
			SetUnZipDelegate(func);
			UnZipBegin();

		}
		else
		{
			StartUpgradeFunc(EUpgradeFunc.DoUpgrade);
		}

	}

	/// <summary>
	/// Full path of new_res.zip at the data directory root.
	/// </summary>
	public string GetZipPath()
	{
		return GetDstDir(m_ZipName) + m_ZipName;
	}

	/// <summary>
	/// Runs outside the Update state machine. It unzips new_res.zip and then inserts LKUpdate into
	/// LKFile. On success it takes the new version from the first line of up_version.txt, writes
	/// Version.txt and deletes up_version.txt. An insert failure is only logged; an unzip failure
	/// is reported through DoUpgradeFinish.
	/// </summary>
	public void UpgradeByZip()
	{
		string UpversionPath = GetDstDir(m_UpVersFileName) + m_UpVersFileName;
		RequestUnZipFile(m_ZipName);
		InstallDataControl.FinishDelegate func = delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:UnZipUpgradeData() error, unzip files failed!");
				DoUpgradeFinish(EUpgradeResult.FailFatal);
				return;
			}

			string sourceDir = PluginTool.Instance.GetClientDir("LKFile");
			string stream = PluginTool.Instance.GetClientDir("LKUpdate");
			bool islog = false;
			if (UseLANVENIXInserLKVersion)
			{
				if (!Directory.Exists(stream))
				{
					islog = true;
				}
				else
				{
					islog = InsertLKFiles(stream, sourceDir);
				}
			}
			else
			{
				islog = InsertLKFiles(stream, sourceDir);
			}
			if (islog)
			{
				string netx_version = NetxVersion(UpversionPath);
				GenerateVersionFile(netx_version);
				m_TmpAppVersion = netx_version;
				if (File.Exists(UpversionPath))
				{
					File.Delete(UpversionPath);
				}
				Debug.LogError("Install lk scuess");
			}
			else
			{
				Debug.LogError("Install lk fail");
			}
		};
		SetUnZipDelegate(func);
		UnZipBegin();
	}

	public string NetxVersion(string upVersionPath)
	{
		string versionDate = File.ReadAllText(upVersionPath);
		string[] verGroup = versionDate.Split('\n');

		string[] updateVersion = verGroup[0].Trim().Split('=');
		return updateVersion[1];
	}

	/// <summary>
	/// Puts every file under insertDir into the LK store at lkPath. Each key is the file's path
	/// relative to insertDir's parent, using '/'. For folders not in ms_ABWihtFolderName the
	/// folder's own name is removed. Example: LKUpdate/Art/ui/a.ab becomes key "ui/a.ab", while
	/// LKUpdate/Define/x.txt keeps "Define/x.txt". Returns false if listing fails or any file
	/// fails.
	/// </summary>
	public bool InsertDirToLKFile(string lkPath, DirectoryInfo insertDir)
	{
		if (string.IsNullOrEmpty(lkPath) || insertDir == null)
		{
			return false;
		}
		FileInfo[] files = null;
		try
		{
			files = insertDir.GetFiles("*.*", SearchOption.AllDirectories);
		}
		catch (Exception e)
		{
			string fmt = "InsertDirToLKFile Hit Exception " + e.ToString();
			GameLog.LogError(fmt);
			files = null;
			return false;
		}
		if (files == null)
		{
			return true;
		}
		int cur = 0;
		string fullName = string.Empty;
		DirectoryInfo di = insertDir.Parent;
		FileInfo fi = null;
		bool errorLog = true;
		for (int i = 0; i < files.Length; i++)
		{
			fi = files[i];
			if (fi != null)
			{
				if (!string.IsNullOrEmpty(fi.FullName))
				{
					int startIndex = fi.FullName.IndexOf(di.FullName);
					if (startIndex == -1)
					{
						Debug.LogError("InsertData exception,impossible");
						continue;
					}
					else
					{
						string keyName = string.Empty;
						// The +1 skips the separator after the parent path, so the key starts with
						// insertDir's own name.
						int subStartIndex = startIndex + di.FullName.Length + 1;
						keyName = fi.FullName.Substring(subStartIndex);
						keyName = keyName.Replace('\\', '/');
						fullName = fi.FullName.Replace('\\', '/');
						try
						{
							if(!ms_ABWihtFolderName.Contains(insertDir.Name))
							{
								int slashIndex = keyName.IndexOf('/');
								if (slashIndex>=0)
								{
									slashIndex+=1;
									keyName = keyName.Substring(slashIndex);
								}
								else {
									Debug.LogError("InsertData exception,impossible.");
								}
							}
						}
						catch (Exception e)
						{
							string fmt = String.Format("InsertDirToLKFile:Substring Exception {0}, {1}, {2}", fullName, lkPath.Length, e.ToString());
							Debug.LogError(fmt);
							keyName = string.Empty;
							errorLog = false;
							continue;
						}
						if (string.IsNullOrEmpty(keyName))
						{
							Debug.LogError(String.Format("InsertDirToLKFile keyName is empty {0}", keyName));
							continue;
						}
						try
						{
							using (FileStream fs = new FileStream(fullName, FileMode.Open))
							{
								// Empty files are skipped without error and are not counted in
								// cur.
								if (fs != null && fs.Length != 0)
								{
									byte[] data = new byte[fs.Length];
									fs.Read(data, 0, (int)fs.Length);
									fs.Close();
									cur += 1;
									bool isSuccess = LKFileSystemMgr.InsertData(lkPath, keyName, data);
									if (isSuccess)
									{
										if (Debug.isDebugBuild)
											Debug.LogError(String.Format("-----LkInsert {0}, {1}, {2}", lkPath, keyName, data.Length));
									}
									else
									{
										GameLog.LogError(String.Format("InsertFile faild {0} {1}", keyName, fullName));
										errorLog = false;
									}
								}
							}
						}
						catch (Exception e)
						{
							string fmt = String.Format("InsertDirToLKFile Hit Exception {0}, {1}, {2}", fullName, keyName, e.ToString());
							GameLog.LogError(fmt);
							errorLog = false;
							continue;
						}
					}
				}
			}
		}
		// Flushes only when at least one file was handed to the store.
		if (cur > 0)
		{
			LKFileSystemMgr.Flush(lkPath);
		}
		return errorLog;
	}

    
	/// <summary>
	/// Inserts each top-level folder of lkFrom into a store named lkTo plus that folder's name,
	/// between one LKFileSystemMgr Init/Final pair. Returns false if lkFrom is missing. The source
	/// tree is deleted after the loop even if some files failed. Any failure is also reported via
	/// DefaultNetLog.
	/// </summary>
	public bool InsertLKFiles(string lkFrom, string lkTo)
    {
		bool errorLog = true;
        try
        {
			string lkPath = lkTo, sourceDir = lkFrom;
			if (!Directory.Exists(sourceDir))
			{
				return false;
			}

			if (Debug.isDebugBuild)
			{
				Debug.Log("LKFile:" + lkPath);
				Debug.Log("LKUpdate:" + sourceDir);
			}
			if (!Directory.Exists(lkPath)) Directory.CreateDirectory(lkPath);

            if (GameConfig.Configs != null)
            {
                string tmpName = string.Empty;
                if (GameConfig.Configs.TryGetValue(ms_StrABWihtFolderName, out tmpName) && !string.IsNullOrEmpty(tmpName))
                {
                    string[] tmpStr = tmpName.Split(',');
                    if (tmpStr != null && tmpStr.Length > 0)
                    {
                        // Replaced only when the config value is non-empty. Example:
                        // "Define,Script,Lua" gives three names. Entries are not trimmed, so a
                        // space after a comma becomes part of the name.
                        ms_ABWihtFolderName.Clear();
                        ms_ABWihtFolderName.InsertRange(0, tmpStr);
					}
				}
			}
			DirectoryInfo mainDir = new DirectoryInfo(sourceDir);
			if (mainDir != null)
			{
				DirectoryInfo[] dirInfos = mainDir.GetDirectories();
				if (dirInfos != null)
				{
			LKFileSystemMgr.Init(false);

					string keyName = string.Empty, dirName = string.Empty;
					DirectoryInfo dirInfo = null;
					for (int i = 0; i < dirInfos.Length; i++)
					{
						dirInfo = dirInfos[i];
						if (dirInfo != null)
						{
							dirName = lkPath + dirInfo.Name;
					dirName = dirName.Replace('\\', '/');
							// The &= keeps processing every folder but remembers any failure.
							errorLog &= InsertDirToLKFile(dirName, dirInfo);
						}
					}
            LKFileSystemMgr.Final();
				}
                Directory.Delete(sourceDir, true);
			}
			else {
				GameLog.LogError("InsertLKFiles Directory not Exists " + lkPath);
				errorLog = false;
			}
		}
        catch (Exception e)
        {
			GameLog.LogError("InsertLKFiles hit Exception " + e.ToString());
			DefaultNetLog("InsertLKFiles faild " + e.ToString() );
			errorLog = false;
		}
		if (!errorLog)
		{
			DefaultNetLog("InsertLKFiles faild");
		}

		return errorLog;
        
    }

	/// <summary>
	/// Runs after an upgrade unzip. It continues to the next version when insertion succeeded or
	/// errors are ignored, and otherwise ends as FailFatal, which leads to the retry note.
	/// </summary>
	public void ModifyLKFileSys()
	{

		string sourceDir = PluginTool.Instance.GetClientDir("LKFile");
        string stream = PluginTool.Instance.GetClientDir("LKUpdate");
		bool islog = false;
        if (UseLANVENIXInserLKVersion)
        {
            if (!Directory.Exists(stream))
            {
                islog = true;
            }
            else
            {
				islog = InsertLKFiles(stream, sourceDir);
            }
        }
        else
        {
			islog = InsertLKFiles(stream, sourceDir);
        }

        if (islog || IgronLKInsertError)
        {
            StartUpgradeFunc(EUpgradeFunc.DoUpgrade);
        }
        else
        {
			Debug.LogError("StartManager::UpgradeDataFinish ModifyLKFileSys.FailFatal");
            DoUpgradeFinish(EUpgradeResult.FailFatal);
        }

	}
	
	private void UpgradeDataFinish()
	{
		// The m_IsUpgradeRunning guard makes this act once per run. AcqServerInfoBegin and
		// AcqGameDefXml also set the flag, so their fatal results end up here as well.
		if (m_IsUpgradeRunning)
		{
			m_IsExecuteFunc = false;
			m_NextUpgradeFunc = EUpgradeFunc.None;
			m_IsUpgradeRunning = false;
			if (m_UpgradeResult == EUpgradeResult.FailFatal)
			{
				Debug.LogError("StartManager::UpgradeDataFinish EUpgradeResult.FailFatal");
				OpenStartNote(NoteState.OpenNoteUpgradeRetry);
			}
			else if (m_UpgradeResult == EUpgradeResult.ServerListFailFatal)
			{
				Debug.LogError("StartManager::ServerListFailFatal EUpgradeResult.ServerListFailFatal");
				OpenStartNote(NoteState.OpenNoteReDownLoadServerList);
			}
			else if (m_UpgradeResult == EUpgradeResult.GameDefFailFatal)
			{
				Debug.LogError("StartManager::GameDefFailFatal EUpgradeResult.GameDefFailFatal");
				OpenStartNote(NoteState.OpenNoteReDownLoadGameDef);
			}
			else if (m_UpgradeResult == EUpgradeResult.Success)
			{
				// Only the Success branch resets the retry counters, writes the final version,
				// removes Tmp and calls the one-shot finish delegate.
				RetryTime = 0;
				RetryServerListTime = 0;
				RetryGameDefTime = 0;

				GenerateVersionFile(m_TmpAppVersion);
				DeleteTempDir();
				SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();
				if (m_OnUpgradeFinished != null)
				{
					m_OnUpgradeFinished();
					m_OnUpgradeFinished = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Total size of all files under Tmp in MB. Bytes are first divided into whole KB by integer
	/// division. Example: 3,000,000 bytes → 2929 KB → about 2.86 MB. A missing folder returns 0.
	/// </summary>
	private float GetTmpDirSize()
	{
		long size = 0;
		string dataDir = PluginTool.Instance.GetDataDir();
		string tmpDir = string.Format("{0}{1}", dataDir, m_LocalTmpDir);
		if(!Directory.Exists(tmpDir))
		{
			return 0;
		}
		string[] filesList = Directory.GetFiles(tmpDir, "*.*", SearchOption.AllDirectories);
		string filePath = string.Empty;
		
		
		int idx = 0;
		int count = filesList.Length;
		for(;idx < count; idx ++)
		{
			FileStream fs = File.OpenWrite(filesList[idx]);
			size += fs.Length;
			fs.Close();
		}  
		
		float tmpSize = size / 1024;
		
		return (float)(tmpSize / 1024.0F);
		
	}
	public void DeleteTempDir()
	{
		string dataDir = PluginTool.Instance.GetDataDir();
		string tmpDir = string.Format("{0}{1}", dataDir, m_LocalTmpDir);
		DeleteDirectory(tmpDir);
	}

	public void ModVersionFile(string vers)
	{
		GenerateVersionFile(vers);
	}
	/// <summary>
	/// Device builds only: replaces Version.txt with exactly vers, with no newline, then updates
	/// AppVersion and the label. Elsewhere nothing is written. Exceptions are logged, not thrown.
	/// </summary>
	private void GenerateVersionFile(string vers)
	{
		try
		{
            if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.WindowsPlayer)
			{
				if (string.IsNullOrEmpty(vers))
				{
					Debug.LogError("StartManager:GenerateVersionFile failed, vers is null!");
					return;
				}
				string fileName = PluginTool.Instance.GetDataDir() + m_VersionFile;
				
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
				
				FileStream fileStream = new FileStream(fileName, FileMode.Create);
				StreamWriter strWriter = new StreamWriter(fileStream);
				strWriter.Write(vers);
				strWriter.Flush();
				strWriter.Close();
				fileStream.Close();
				
				AppVersion = vers;
			}
			
		}
		catch (Exception ex)
		{
			GameLog.LogError(ex.ToString());
		}
		
	}
	
	#region STARTNOTE_DELEGATE
	/// <summary>
	/// Restarts the whole install, including reloading the list and rechecking storage.
	/// </summary>
	private void StartNoteInstallOk()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();
		InstallBegin();
	}
	
	private void StartNoteUpgradeOk()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();
		// Resumes only while the run is still active; otherwise the note just closes.
		if(m_IsUpgradeRunning)
		{
			StartUpgradeFunc(EUpgradeFunc.DoUpgrade);
		}
	}

	private void StartNoteDownloadPackOk()
	{
		// Both this handler and StartNoteUrlOk lead to DownloadPack on the next frame.
		if(m_IsUpgradeRunning)
		{
			StartUpgradeFunc(EUpgradeFunc.DownloadPackOk);
		}
	}

	private void StartNoteUrlOk()
	{
		if(m_IsUpgradeRunning)
		{
			StartUpgradeFunc(EUpgradeFunc.DownloadPackOk);
		}
	}
	private void StartNoteRetry()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();

		// Example with ms_UpgradeTime 3: the first two presses restart UpgradeBegin, and the third
		// resets the count and offers a reinstall instead.
		if(ms_UpgradeTime > 0)
		{
			RetryTime++;
			if(RetryTime >= ms_UpgradeTime)
			{
				RetryTime = 0;
				Debug.LogError("StartNoteRetry OpenNoteReInstall " + RetryTime + " " +  ms_UpgradeTime);
				OpenStartNote(NoteState.OpenNoteReInstall);
				return;
			}
		}

		UpgradeBegin();
	}

	private void StartNoteRetryServerList()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();

		// Called directly rather than through Update, and it restarts the full server-list,
		// game_def and announcement chain.
		ReDownloadServerList();
	}

	private void StartNoteRetryGameDef()
	{
		SingletonMonoBehaviour<UIStartmanager>.Instance.CloseStartNote();

		ReDownloadGamedefXml();
	}
	
	private void StartReInstallNoteQuit()
	{
		m_TmpAppVersion="0.0.0.0";
		GenerateVersionFile(m_TmpAppVersion);
		Application.Quit();
	}
	
	private void StartNoteQuit()
	{
		Application.Quit();
	}
	#endregion 

	/// <summary>
	/// The pending step that Update runs. m_IsExecuteFunc false means nothing is scheduled.
	/// </summary>
	private bool m_IsExecuteFunc = false;
	/// <summary>
	/// True from UpgradeBegin, AcqServerInfoBegin or AcqGameDefXml until UpgradeDataFinish runs.
	/// The note handlers check it before resuming.
	/// </summary>
	private bool m_IsUpgradeRunning = false;

	private EUpgradeResult m_UpgradeResult = EUpgradeResult.Success;
	private EUpgradeFunc m_NextUpgradeFunc = EUpgradeFunc.None;
	
	private VoidDelegate m_OnUpgradeFinished = null;
	private VoidDelegate m_OnAcqServerInfoFinished = null;
	
	/// <summary>
	/// Contents of the last up_version.txt read by LoadIniFile, used by CheckUpgrade,
	/// RequestMinPack and PackApp.
	/// </summary>
	private Dictionary<string, string> m_IniValue = new Dictionary<string, string>();
	
	/// <summary>
	/// Newest first, as the remote version_list gives it.
	/// </summary>
	private List<VersionInfo> m_VersionInfoList = new List<VersionInfo>();

	/// <summary>
	/// Lines of the upgrade_list.txt for the version currently being applied.
	/// </summary>
	private List<string> m_UpgradeList = new List<string>();
	private List<string> m_UnZipList = new List<string>();

	private class VersionInfo
	{
		public string m_Version;
		public float m_KbSize;
	}
	
	/// <summary>
	/// Passed to CheckUpgradeDelegate as an int.
	/// </summary>
	private enum ECheckResultCode
	{
		Failed = 0,
		ToManual = 1,
		ToUpgrade = 2,
		Continue = 3,
	}
	/// <summary>
	/// The steps Update can dispatch. None means nothing is pending.
	/// </summary>
	private enum EUpgradeFunc
	{
		None = 0,
		CheckUpgrade = 1,
		DoUpgrade = 2,
		GetUpgradeList = 3,
		DownloadByList = 4,
		UnZipUpgrade = 5,
		Finish = 6,
		DownloadPackOk = 7,		//下载小包更新确定
		PackApp = 8,
		ReDownloadServerList = 9,
		DownloadGameDef = 10,			//下载游戏配置
		DownloadAnoucement = 11,		//下载公告文件
		ReDownloadGameDef = 12,
	}
	
	/// <summary>
	/// UpgradeDataFinish uses this to pick the retry note or the success path.
	/// </summary>
	private enum EUpgradeResult
	{
		Success = 0,
		FailFatal = 1,
		ServerListFailFatal = 2,
		GameDefFailFatal = 3,
	}
	
	private string[] m_LoopBgSprites = new string[]{ "start_bg", "start_bg01", "start_bg02", "start_bg03", "start_bg04", "start_bg05" };
	private bool m_IsLoopBgSprite = false;
	/// <summary>
	/// Seconds between background changes.
	/// </summary>
	private const float m_DeltaLoopTime = 4.0f;
	private float m_CurDeltaLoopTime = 0;
	private int m_LoopCount = 0;

	/// <summary>
	/// Sequence number placed in each DefaultNetLog message; Init resets it.
	/// </summary>
	public int m_LogIndex = 0;
	private StringBuilder m_StrBuilder = new StringBuilder();
	/// <summary>
	/// Sends msg to the log server only when NetLog.EnableLog is on and the log URL key
	/// ("win_logserver_url", or "outside_…" on iOS and Android) exists in url_define. Exceptions
	/// thrown while building or sending are swallowed.
	/// </summary>
	public void DefaultNetLog(string msg)
	{
        if (!NetLog.EnableLog) return;
		try
		{
			string url = GetLogServerUrl();
			if (string.IsNullOrEmpty(msg) || string.IsNullOrEmpty(url))
			{
				return;
			}
			NetLog.Package info = new NetLog.Package();
			info.deviceUniqueId = SystemInfo.deviceUniqueIdentifier;
			info.phoneType = SystemInfo.deviceModel;
			NetLog.GameInfo g = new NetLog.GameInfo();
			g.appVersion = AppVersion;
			g.packAppVersion = m_PackAppVersion;
			info.gameInfo = g.ToString();
			m_StrBuilder.Length = 0;
			// The shared builder is emptied first, then filled as "<DefaultNetLog n><seconds since
			// start><msg>".
			m_StrBuilder.AppendFormat("<DefaultNetLog {0}><{1}><{2}>", m_LogIndex++, Time.realtimeSinceStartup, msg);
			info.stackInfo = m_StrBuilder.ToString();
			NetLog.Log(info, url);
		}
		catch { }
	}

    public static string[] InstallList { get { return m_InstallCopys; } }
	
    /// <summary>
    /// Parses the packaged install list as name,size lines. Bad lines are logged and skipped, and a
    /// repeated name keeps its last size. Returns true only when at least one entry was read.
    /// </summary>
    public bool LoadInstallList()
    {
        TextAsset ta = Resources.Load<TextAsset>(ms_InstallList);
        if (ta == null)
        {
            Debug.LogError("StartManager::GetInstallFiles faild load asset faild");
            return false;
        }
        string str = ta.text;
        if (string.IsNullOrEmpty(str))
        {
            Debug.LogError("StartManager::GetInstallFiles faild textAsset.text is empty");
            return false;
        }
        string[] linesInfo = str.Split('\n');
        if (linesInfo == null || linesInfo.Length == 0)
        {
            Debug.LogError("StartManager::GetInstallFiles faild lines error");
            return false;
        }
        if (m_InstallFiles == null)
        {
            m_InstallFiles = new Dictionary<string, long>();
        }
        else
        {
            m_InstallFiles.Clear();
        }

        for (int i = 0; i < linesInfo.Length; i++)
        {
            if (!string.IsNullOrEmpty(linesInfo[i]))
            {
                string[] data = linesInfo[i].Split(',');
                if (data == null || data.Length < 2)
                {
                    Debug.LogError("StartManager::GetInstallFiles line error " + linesInfo[i]);
                    continue;
                }
                string name = data[0];
                long size = 0;
				if (!long.TryParse(data[1], out size))
				{
					Debug.LogError("StartManager::GetInstallFiles filesize error " + data[1]);
					continue;

				}
                m_InstallFiles[name] = size;
			}
        }

        return m_InstallFiles.Count != 0;
    }

	public void OpenCommentUrl()
	{
		// Does nothing but log when comment_server is absent from server_list.xml.
		string commentURL = GetUrlValue("comment_server");
		if (string.IsNullOrEmpty(commentURL))
		{
			GameLog.LogError("StartManager:DownloadPack() error, no url for ios");
			return;
		}
		Application.OpenURL(commentURL);
	}

	#region GAME_DEF_XML
	/// <summary>
	/// Downloads game_def.xml, plus share_info.xml when a URL exists. A failure is retried through
	/// Update up to UpgradeServerListTime times before GameDefFailFatal. On success both files are
	/// copied to the data directory and the announcement step is scheduled.
	/// </summary>
	public void AcqGameDefXml()
	{
		m_IsUpgradeRunning = true;
		SetLabelText(GetConstText("AcqServerInfo"));

		string gameDefUrl = GetUrlValue("gamedef_server");
		string gameDefTmpPath = GetTmpPath(m_PlatGameDefXml);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_PlatGameDefXml, gameDefUrl, gameDefTmpPath);

		string shareInfoUrl = GetUrlValue("shareinfo_server");
		if (!string.IsNullOrEmpty(shareInfoUrl))
		{
			string shareInfoTmpPath = GetTmpPath(m_ShareInfoXML);
			SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_ShareInfoXML, shareInfoUrl, shareInfoTmpPath);
		}

		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:AcqGameDefXml() xml server info files failed!");
				RetryGameDefTime++;
				if (RetryGameDefTime > UpgradeServerListTime)
				{
					RetryGameDefTime = 0;
					DoUpgradeFinish(EUpgradeResult.GameDefFailFatal);
				}
				else
				{
					StartUpgradeFunc(EUpgradeFunc.ReDownloadGameDef);
				}
				return;
			}
			
			string tmpPath = GetTmpPath(m_PlatGameDefXml);
			string dstPath = GetDstDir(m_PlatGameDefXml);
			CopyHelper.DirectCopy(tmpPath, dstPath);

			string shareInfoTmpPath = GetTmpPath(m_ShareInfoXML);
			// share_info is copied only if its temporary file exists, because the download is
			// optional.
			if (File.Exists(shareInfoTmpPath))
			{
				string shareInfoDstPath = GetDstDir(m_ShareInfoXML);
				CopyHelper.DirectCopy(shareInfoTmpPath, shareInfoDstPath);
			}

			StartUpgradeFunc(EUpgradeFunc.DownloadAnoucement);
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}
	#endregion


	#region SERVER_INFO

	/// <summary>
	/// Start of the server-info chain: server list → (Update) LoadServerInfo and game_def →
	/// announcement and game_config → DoAcqXmlInfoFinish. plat_diff is reloaded first because its
	/// usertype selects which server-list URL to use.
	/// </summary>
	public void AcqServerInfoBegin()
	{
		m_IsUpgradeRunning = true;
		SetLabelText(GetConstText("AcqServerInfo"));


		//find available server from plat_diff.txt
		LoadDefFile(m_PlatDiff, m_PlatDiffDic);
		string strUserType = GetPlatDiffValue("usertype");

		string serverlistUrl = GetServerListUrl(strUserType);
		string localTmpPath = GetTmpPath(m_ServerlistXml);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_ServerlistXml, serverlistUrl, localTmpPath);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:AcqServerInfoBegin() download server info files failed!");

				RetryServerListTime++;

				// Example with a cap of 10: failures 1 to 10 retry automatically, and the eleventh
				// shows the re-download note.
				if (RetryServerListTime > UpgradeServerListTime)
				{
					RetryServerListTime = 0;
					DoUpgradeFinish(EUpgradeResult.ServerListFailFatal);
				}
				else
				{
					StartUpgradeFunc(EUpgradeFunc.ReDownloadServerList);
				}
				return;
			}
			string tmpPath = GetTmpPath(m_ServerlistXml);
			string dstPath = GetDstDir(m_ServerlistXml);
			CopyHelper.DirectCopy(tmpPath, dstPath);
			StartUpgradeFunc(EUpgradeFunc.DownloadGameDef);
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}

	private void DownloadGamedefXml()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;

		// Refreshes m_URLDic before requesting game_def, so gamedef_server and shareinfo_server
		// are available to AcqGameDefXml. The result is not checked.
		LoadServerInfo();
		AcqGameDefXml();
	}

	private void ReDownloadServerList()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;

		AcqServerInfoBegin();
	}

	private void ReDownloadGamedefXml()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;

		AcqGameDefXml();
	}

	private void DownloadAnoucementXml()
	{
		m_IsExecuteFunc = false;
		m_NextUpgradeFunc = EUpgradeFunc.None;

		AcqAnoucementInfo();
	}

	/// <summary>
	/// Downloads the announcement and game_config together. A failure is not fatal: the chain still
	/// finishes through DoAcqXmlInfoFinish, just without copying.
	/// </summary>
	public void AcqAnoucementInfo()
	{
		SetLabelText(GetConstText("AcqServerInfo"));
		string xmlUrl = GetUrlValue("anoucement_server");
		string localTmpPath = GetTmpPath(m_AnoucementFileName);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_AnoucementFileName, xmlUrl, localTmpPath);

		string gameConfigUrl = GetUrlValue("gameconfig_server");
		string gameConfigTmpPath = GetTmpPath(m_GameConfigFileName);
		SingletonMonoBehaviour<CustomHttpManager>.Instance.AsyncRequestFile(m_GameConfigFileName, gameConfigUrl, gameConfigTmpPath);

		SingletonMonoBehaviour<CustomHttpManager>.Instance.SetDelegate(
		delegate (long curSize, int curFileCount)
		{
		},
		delegate (bool isSuccess)
		{
			if (!isSuccess)
			{
				GameLog.LogError("StartManager:AcqAnoucementInfo() xml server info files failed!");
				DoAcqXmlInfoFinish();
				return;
			}

			string tmpPath = GetTmpPath(m_AnoucementFileName);
			string dstPath = GetDstDir(m_AnoucementFileName);
			CopyHelper.DirectCopy(tmpPath, dstPath);

			gameConfigTmpPath = GetTmpPath(m_GameConfigFileName);
			string gameConfigPath = GetDstDir(m_GameConfigFileName);
			CopyHelper.DirectCopy(gameConfigTmpPath, gameConfigPath);

			DoAcqXmlInfoFinish();
		});
		SingletonMonoBehaviour<CustomHttpManager>.Instance.ToBegin();
	}

	private void DoAcqXmlInfoFinish()
	{

		// Parses game_def.xml before the caller is notified, so m_IsBeginUpgrade and the log and
		// SDK flags are current by then. The delegate is called once and then cleared.
		LoadGameDefXml();
		if (m_OnAcqServerInfoFinished != null)
		{
			m_OnAcqServerInfoFinished();
			m_OnAcqServerInfoFinished = null;
		}
	}
	#endregion
	
	#region LOG_URL
	public string GetLogServerUrl()
	{
		return GetDiffPlatUrl("_logserver_url");
	}
	#endregion

	#region UIINUPT_URL
	public string GetUIInputUrl()
	{
		return GetDiffPlatUrl("_uiinput_url");
	}
	#endregion

    #region LOG_URL
    /// <summary>
    /// Prefixes type with "win", or with "outside" on iOS and Android. Example: "_logserver_url" on
    /// Android looks up "outside_logserver_url". A missing key logs an error and returns "".
    /// </summary>
    public string GetDiffPlatUrl(string type)
    {
        string strHead = type;
        string strHost = "win";
        string strType = string.Empty;

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            strHost = "outside";
        }


        strType = string.Format("{0}{1}", strHost, strHead);


        string url = GetDefValue(strType);

        if (string.IsNullOrEmpty(url))
        {
            GameLog.LogError(string.Format("url is null key not find {0}", strType));
        }
        return url;
    }
    #endregion

	/// <summary>
	/// 获取游戏内活动链接
	/// </summary>
	/// <returns></returns>
	public string GetActivityUrl()
	{
		// This key and those of the next three methods are looked up as-is, without any platform
		// prefix, and return "" when absent.
		string strType = "activity_url";
		string url = GetDefValue(strType);
		if (string.IsNullOrEmpty(url))
		{
			GameLog.LogError(string.Format("url is null key not find {0}", strType));
		}
		return url;
	}

	public string GetBindPhoneCodeUrlPrefix()
	{
		string strType = "bindPhoneGetCode_url";
		string url = GetDefValue(strType);
		if (string.IsNullOrEmpty(url))
		{
			GameLog.LogError(string.Format("url is null key not find {0}", strType));
		}
		return url;
	}


	public string GetBindPhoneRequestUrlPrefix()
	{
		string strType = "bindPhoneRequest_url";
		string url = GetDefValue(strType);
		if (string.IsNullOrEmpty(url))
		{
			GameLog.LogError(string.Format("url is null key not find {0}", strType));
		}
		return url;
	}

	public string GetRolesInfoUrlPrefix()
	{
		string strType = "getRolesInfo_url";
		string url = GetDefValue(strType);
		if (string.IsNullOrEmpty(url))
		{
			GameLog.LogError(string.Format("url is null key not find {0}", strType));
		}
		return url;
	}

	private static bool m_useLANVENIXInserLKVersion = true;
	
	/// <summary>
	/// Set from is_open_log in game_def.xml; a value that fails to parse leaves it false.
	/// </summary>
	public bool m_OutLog = true;
	private bool m_useSdkUpdate = false; //是否使用sdk 的升级功能

	private static bool ms_IgronLKInsertError = false;

	/// <summary>
	/// Text from is_begin_upgrade in game_def.xml, parsed with bool.Parse in UpgradeBegin.
	/// </summary>
	private string m_IsBeginUpgrade = "true";
	
	//游戏平台切换SDK界面需要
	public enum PlatformFlagEnum	// 平台
	{
		/// <summary>
		/// Numbers match the fourth '_'-separated part of url_define keys, as mapped in
		/// InitPlatform2UrlDic.
		/// </summary>
		UNDEFINED		= -1,
		WINDOWS			= 0,
		APPSTORE		= 1,
		CLOUDTEST		= 2,
		LK				= 4,
		LKTEST			= 5,
		UC				= 6,
		TENCENT			= 7,
		MI				= 8,
		WDJ				= 9,
		OPPO			= 10,
		COOLPAD			= 11,
		MZ				= 12,
		BAIDU			= 13,
	}
	
	/// <summary>
	/// The selection last applied by SetPlatformFlag. It does not come from the file;
	/// GetCurrentPlatformType reads that separately.
	/// </summary>
	private PlatformFlagEnum m_platformFlag = PlatformFlagEnum.UNDEFINED;
	/// <summary>
	/// The url_define key rewritten by WritePlatformChangeToFile and read by
	/// GetCurrentPlatformType. Both match it as a substring of the whole line.
	/// </summary>
	private string m_urlNameAtFile = "win_serverlist_url_5";
	private Dictionary<PlatformFlagEnum, string> m_platformFlag2UrlDic = null;
	//游戏平台切换SDK界面需要
	public void SetPlatformFlag(int flag)
	{
		GameLog.LogError("!!!!!!! SetPlatformFlag Entered:" + flag);
		// The map is built on first use. The file is rewritten only when the flag differs from the
		// current one, so repeating the same flag does nothing. Any int is accepted by the cast.
		if (m_platformFlag2UrlDic == null)
		{
			InitPlatform2UrlDic();
		}
		if(m_platformFlag2UrlDic != null)
		{
			PlatformFlagEnum pfEnum = (PlatformFlagEnum)flag;
			if (m_platformFlag != pfEnum)
			{
				m_platformFlag = pfEnum;
				GameLog.LogError("!!!!!!!SetFlag:" + pfEnum);
				WritePlatformChangeToFile();
				return;
			}
		}
		else
		{
			GameLog.LogError("m_platformFlag2UrlDic null Error!");
		}
		
	}
	
	/// <summary>
	/// Rewrites url_define under RootPath, replacing each line containing m_urlNameAtFile with "key
	/// = url" and keeping every other line. Nothing is written when the flag has no URL or the file
	/// is missing. m_DefConfigDic is not reloaded here.
	/// </summary>
	private void WritePlatformChangeToFile()
	{
		if (m_platformFlag2UrlDic != null)
		{
			string urlValue = null;
			m_platformFlag2UrlDic.TryGetValue(m_platformFlag, out urlValue);
			GameLog.LogError("!!!!!!!TryGetValue url:" + urlValue);
			if (!string.IsNullOrEmpty(urlValue))
			{

				string commonDefPath = PluginTool.Instance.RootPath + m_CommonDefFile;
				GameLog.LogError("!!!!!!!commonDefPath" + commonDefPath);
				string lineStr = string.Empty;
				string strBuilder = string.Empty;
				if (File.Exists(commonDefPath))
				{
					StreamReader strReader = new StreamReader(commonDefPath, System.Text.Encoding.Default);
					GameLog.LogError("!!!!!!!StreamReader Created");
					string strLine = strReader.ReadLine();
					while (strLine != null)
					{
						if(strLine.IndexOf(m_urlNameAtFile)>=0)
						{
							strLine = m_urlNameAtFile + " = " + urlValue;
							GameLog.LogError("!!!!!!!Line found! line text:" + strLine);
						}
						strBuilder = strBuilder + strLine + System.Environment.NewLine;
						strLine = strReader.ReadLine();
					}
					strReader.Close();
					if (!string.IsNullOrEmpty(strBuilder))
					{
						GameLog.LogError("!!!!!!!StreamWriter write:");
						StreamWriter strWriter = new StreamWriter(commonDefPath);
						strWriter.Write(strBuilder);
						strWriter.Flush();
						strWriter.Close();
					}
					else {
						GameLog.LogError("!!!!!!!text empty error:" + strBuilder);
					}
				}
				else
				{
					GameLog.Log(" File Not Exist,path:" + commonDefPath);
				}

			}
			else {
				GameLog.Log("url empty,value:" + urlValue + " platformType:" + m_platformFlag);
			}

		}
		else {
			GameLog.Log("m_platformFlag2UrlDic null Error");
		}
	}
	//游戏平台切换SDK界面需要
	private void InitPlatform2UrlDic()
	{
		// Re-reads url_define so the map reflects the current file.
		if (m_DefConfigDic != null)
		{
			LoadDefFile(m_CommonDefFile, m_DefConfigDic);
		}
		m_platformFlag2UrlDic = new Dictionary<PlatformFlagEnum, string>();
		foreach(KeyValuePair<string, string> kv in m_DefConfigDic)
		{
			if(kv.Key!=null && kv.Key.Length>0)
			{
				if(kv.Key == "win_serverlist_url")
				{
					m_platformFlag2UrlDic.Add(PlatformFlagEnum.WINDOWS, kv.Value);
					continue;
				}
				// Keys with more than three '_' parts, not starting with "win", use the fourth
				// part as the flag number. Example: "outside_serverlist_url_6" maps flag 6, while
				// "outside_logserver_url" has only three parts and is skipped. A non-numeric part
				// or a duplicate flag throws, and the exception is logged and skipped.
				string[] info = kv.Key.Split('_');
				if (info != null && info.Length > 3)
				{
					if (info[0] == "win")
					{
						continue;
					}
					try
					{
						int tmpInt = int.Parse(info[3]);
						m_platformFlag2UrlDic.Add((PlatformFlagEnum)tmpInt, kv.Value);
					}
					catch (Exception e)
					{

						GameLog.Log(e.ToString());
					}
				}
			}
		}
		
	}
	
	
	/// <summary>
	/// Finds the first line containing m_urlNameAtFile, takes its value and returns the flag mapped
	/// to that same URL; if several match, the last match wins. A missing file, a missing line or
	/// an unmatched URL gives UNDEFINED.
	/// </summary>
	public PlatformFlagEnum GetCurrentPlatformType()
	{
		PlatformFlagEnum retVal = PlatformFlagEnum.UNDEFINED;
		string commonDefPath = PluginTool.Instance.RootPath + m_CommonDefFile;
		if(File.Exists(commonDefPath))
		{
			StreamReader strReader = new StreamReader(commonDefPath,System.Text.Encoding.Default);
			string strLine = strReader.ReadLine();
			while (strLine != null)
			{
				if(strLine.IndexOf(m_urlNameAtFile)>=0)
				{
					string[] keyValue = strLine.Split(new char[] { '=' }, 2);
					if (keyValue.Length < 2)
					{
						GameLog.LogError(String.Format("Parse m_CommonDefFile failed! At GetCurrentPlatformType()"));
						break;
					}

					string urlValue = keyValue[1].Trim();
					if (m_platformFlag2UrlDic == null)
					{
						InitPlatform2UrlDic();
					}
					
					if (m_platformFlag2UrlDic == null)
					{
						break;
					}
					bool isSuccess = false;
					foreach(KeyValuePair<PlatformFlagEnum, string> kv in m_platformFlag2UrlDic)
					{
						if(urlValue == kv.Value)
						{
							isSuccess = true;
							retVal = kv.Key;
						}
					}
					if(isSuccess==true)
					{
						break;
					}
					GameLog.Log("doesn't find key of url:"+urlValue);
					break;
				}		
				strLine = strReader.ReadLine();
			}
			strReader.Close();
		}
		return retVal;
	}
}
