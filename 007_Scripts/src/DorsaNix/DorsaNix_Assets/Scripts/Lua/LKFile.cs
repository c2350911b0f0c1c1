/*
 * Wraps a native library's packed-file API: a global LKFileEx layer that mounts root directories,
 * and a per-handle LKFile layer that reads, lists and writes entries. Each mounted root's handle
 * is cached in a static dictionary keyed by the root path string, so later calls look the handle
 * up instead of mounting again. Init must succeed before mounting. Final clears that cache and
 * shuts the native layer down, and Reload replays the cached roots after a fresh Init. Reads use
 * either a two-call TryGet/FillData path or an older GetData/FreeData path, chosen by a static
 * flag. Writes are refused while Init's readOnly flag, true by default, is set.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

using Debug = UnityEngine.Debug;
using PlatformPlugin;

public class LKFileSystemMgr
{
    /// <summary>
    /// 控制只读打开方式
    /// </summary>
    private static bool m_Readonly = false;

    public static bool Readonly
    {
        get
        {
            return m_Readonly;
        }
    }

    /// <summary>
    /// When true, GetData(IntPtr, string) goes through GetData_Old instead of TryGet followed by
    /// FillData.
    /// </summary>
    public static bool UseOldLKGetData
    {
        get
        {
            return mUseOldLKGetData;
        }
        set
        {
            mUseOldLKGetData = value;
        }
    }

    private static bool mUseOldLKGetData = false;

    // BEGIN Native Interface

    const string LibCoreDLL = "libCore";
    /// <summary>
    /// Each pointer returned by a GetData or GetFileList entry point is passed to the matching
    /// FreeData call in this class once its contents are copied out.
    /// </summary>
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_Init")]
    static extern IntPtr LKFile_Init(string path);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_UnInit")]
    static extern void LKFile_UnInit(IntPtr lkFilePtr);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_Flush")]
    static extern bool LKFile_Flush(IntPtr lkFilePtr);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_GetFileList")]
    static extern IntPtr LKFile_GetFileList(IntPtr lkFilePtr, ref int size);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_DeleteFile")]
    static extern void LKFile_DeleteFile(IntPtr lkFilePtr, string path);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_PutData")]
    static extern bool LKFile_PutData(IntPtr lkFilePtr, string name, byte[] data, int len);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_GetData")]
    static extern IntPtr LKFile_GetData(IntPtr lkFilePtr, string name, ref int len);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_FreeData")]
    public static extern void LKFile_FreeData(IntPtr lkFilePtr, IntPtr data);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_GetDataOffset")]
    public static extern int LKFile_GetDataOffset(IntPtr lkFilePtr, string name);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_Init")]
    static extern bool LKFileEx_Init();
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_UnInit")]
    static extern bool LKFileEx_UnInit();
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_AddFileSystem")]
    static extern IntPtr LKFileEx_AddFileSystem(string rootDir);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_GetFileList")]
    static extern IntPtr LKFileEx_GetFileList(ref int size);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_GetData")]
    static extern IntPtr LKFileEx_GetData(string name, ref int len);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_GetDataInPackage")]
    static extern IntPtr LKFileEx_GetDataInPackage(string package, string name, ref int len);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFileEx_FreeData")]
    static extern void LKFileEx_FreeData(IntPtr data);
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_Regist_Lua")]
    public static extern void LKFile_Regist_Lua(IntPtr l);

    // 新版GetData(大文件优化，只有2次native操作，不用做封包)
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_TryGet")]
    public static extern int LKFile_TryGet(IntPtr lkPtr, string key, ref int len);
    /// <summary>
    /// Takes no key and no length, so the caller must pass a buffer sized from the length that the
    /// preceding LKFile_TryGet call on the same handle reported, as GetData does.
    /// </summary>
    [DllImport(LibCoreDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LKFile_FillData")]
    public static extern unsafe int LKFile_FillData(IntPtr lkPtr, byte* data);

    // -------LKFileEx

    /// <summary>
    /// 初始化
    /// </summary>
    public static bool LKFileExInit()
    {
        return LKFileEx_Init();
    }
    public static bool LKFileExUnInit()
    {
        // The cache is cleared before native shutdown, so GetLKFile can no longer hand out any
        // handle from the old native state.
        ms_LKFiles.Clear();
        return LKFileEx_UnInit();
    }
    /// <summary>
    /// Creates the directory if it is missing, then returns the cached handle for this exact path
    /// string, or mounts the path natively and caches the result if it is non-zero. An exception is
    /// logged and the handle found so far is returned, which is IntPtr.Zero when directory creation
    /// fails.
    /// </summary>
    public static IntPtr LKFileExAddSystem(string rootDir)
    {
        IntPtr hndl = IntPtr.Zero;
        try
        {
            DirectoryInfo dir = new DirectoryInfo(rootDir);
            if (!dir.Exists)
            {
                dir.Create();
            }
            // Dictionary keys are compared ordinally as raw strings, so "a/b" and "a/b/" are
            // mounted and cached separately.
            hndl = GetLKFile(rootDir);
            if (hndl == IntPtr.Zero)
            {
                hndl = LKFileEx_AddFileSystem(rootDir);
                if (hndl != IntPtr.Zero)
                {
                    ms_LKFiles[rootDir] = hndl;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LKFileSystemMgr:LKFileExAddSystem hit Exception " + e.ToString());
        }
        return hndl;
    }

    public static string[] LKFileExGetFileList()
    {
        int size = 0;
        IntPtr data = LKFileEx_GetFileList(ref size);
        // The array is sized from the native count, so an empty result gives a zero-length array
        // rather than null.
        string[] fileLists = new string[size];

        if (size > 0)
        {
            IntPtr[] names = new IntPtr[size];
            // The native block is read as size pointers to ANSI strings, and each string is copied
            // into managed memory before the block is freed below.
            Marshal.Copy(data, names, 0, size);
            for (int i = 0; i < size; i++)
            {
                string name = Marshal.PtrToStringAnsi(names[i]);
                fileLists[i] = name;
            }
        }

        LKFileEx_FreeData(data);
        return fileLists;
    }

    // End Native Interface

    protected static LKFileSystemMgr mInst = null;
    /// <summary>
    /// Created on first access. The instance holds no fields of its own, because all state in this
    /// class is static.
    /// </summary>
    public static LKFileSystemMgr Instance
    {
        get
        {
            if (mInst == null)
            {
                mInst = new LKFileSystemMgr();
            }
            return mInst;
        }
    }

    /// <summary>
    /// readOnly defaults to true, so a caller that needs PutData or Flush must pass false. The flag
    /// is stored even if native init fails.
    /// </summary>
    public static bool Init(bool readOnly = true)
    {
        m_Readonly = readOnly;
        if (!LKFileExInit())
        {
            Debug.LogWarning("Init LKFileSystemEx Failed");
            return false;
        }
        return true;
    }
    public static bool Final()
    {
        return LKFileExUnInit();
    }
    /// <summary>
    /// Keys are copied first because Final clears ms_LKFiles. Each saved root is then mounted
    /// again, and a failed remount does not change the return value.
    /// </summary>
    public bool Reload()
    {
        List<string> keys = new List<string>(ms_LKFiles.Keys);
        // 释放
        if (!Final())
        {
            return false;
        }
        // 重新初始化
        if (!Init(m_Readonly))
        {
            return false;
        }
        // 重新添加
        for (int i = 0; i < keys.Count; ++i)
        {
            LKFileExAddSystem(keys[i]);
        }
        return true;
    }

    public string GetDataAsString(string key)
    {
        int outLen = 0;
        IntPtr data = LKFileEx_GetData(key, ref outLen);
        // Reads the native buffer as a zero-terminated ANSI string, so outLen is ignored and
        // anything after the first zero byte is dropped.
        string ret = Marshal.PtrToStringAnsi(data);
        LKFileEx_FreeData(data);
        return ret;
    }
    public byte[] GetData(string key)
    {
        byte[] buff = null;
        int outLen = 0;
        IntPtr data = LKFileEx_GetData(key, ref outLen);
        // Returns null, not an empty array, when the entry is missing or empty. The native buffer
        // is freed in both cases.
        if (outLen > 0)
        {
            buff = new byte[outLen];
            Marshal.Copy(data, buff, 0, outLen);
        }
        LKFileEx_FreeData(data);
        return buff;
    }

    // -------- LKFile
    public static string GetDataAsString(IntPtr lkPtr, string key)
    {
        // Decodes with Encoding.Default. A missing or empty entry, or an exception, is logged and
        // gives string.Empty.
        string ret = string.Empty;
        try
        {
            byte[] buff = GetData(lkPtr, key);
            if (buff == null || buff.Length == 0)
            {
                Debug.LogError(string.Format("LKFileSystemMgr::GetDataAsString file is null {0}", key));
            }
            else
            {
                ret = Encoding.Default.GetString(buff);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("LKFileSystemMgr::GetDataAsString hit Exception {0}, {1}", key, e.ToString()));
        }
        return ret;
    }

    public static byte[] m_DataPool = null;
    /// <summary>
    /// Native code reports the entry length first, a managed array of exactly that size is
    /// allocated, and native code then fills it; if either step fails, the result is null. Example:
    /// a 1024-byte entry gives len 1024 and a 1024-byte array filled in place, with no FreeData
    /// call needed.
    /// </summary>
    public static byte[] GetData(IntPtr lkPtr, string key)
    {
        if (UseOldLKGetData)
        {
            return GetData_Old(lkPtr, key);
        }

        int len = 0;
        if (!TryGet(lkPtr, key, ref len))
        {
            return null;
        }
        byte[] ret = new byte[len];
        if (!FillData(lkPtr, ret))
        {
            return null;
        }

        return ret;
    }

    /// <summary>
    /// Returns null for a zero handle, for a missing or empty entry, or after a logged exception.
    /// </summary>
    public static byte[] GetData_Old(IntPtr lkPtr, string key)
    {
        byte[] buff = null;
        try
        {
            int outLen = 0;
            if (lkPtr != IntPtr.Zero)
            {
                IntPtr data = LKFile_GetData(lkPtr, key, ref outLen);
                if (outLen > 0)
                {
                    buff = new byte[outLen];
                    Marshal.Copy(data, buff, 0, outLen);
                }
                LKFile_FreeData(lkPtr, data);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("LKFileSystemMgr::GetData hit Exception {0}, {1}", key, e.ToString()));
        }
        return buff;
    }

    public static string[] GetAllFileList()
    {
        return LKFileExGetFileList();
    }

    /// <summary>
    /// Lists only roots already mounted through this class. An unknown path returns null; it is not
    /// mounted here.
    /// </summary>
    public static string[] GetFileList(string rootPath)
    {
        IntPtr hndl = GetLKFile(rootPath);
        if (hndl == IntPtr.Zero)
        {
            return null;
        }
        return GetFileList(hndl);
    }

    public static bool TryGet(IntPtr lkPtr, string key, ref int len)
    {
        // Native code signals success with 1, and any other value is treated as failure.
        return 1 == LKFile_TryGet(lkPtr, key, ref len);
    }

    public static unsafe bool FillData(IntPtr lkPtr, byte[] data)
    {
        // The array stays pinned only for the duration of the native call, so native code must not
        // keep the pointer.
        fixed (byte* mydata = data)
        {
            bool result = (1 == LKFile_FillData(lkPtr, mydata));
            return result;
        }
    }

    /// <summary>
    /// 获取指定Lk包内的所有文件列表
    /// </summary>
    public static string[] GetFileList(IntPtr lkPtr)
    {
        if (lkPtr == IntPtr.Zero)
        {
            return null;
        }
        int size = 0;
        // Unlike LKFileExGetFileList, this returns null for a zero handle but an empty array for
        // an empty pack.
        List<string> files = new List<string>();
        IntPtr data = LKFile_GetFileList(lkPtr, ref size);
        if (size > 0)
        {
            IntPtr[] names = new IntPtr[size];
            Marshal.Copy(data, names, 0, size);
            for (int i = 0; i < size; i++)
            {
                string name = Marshal.PtrToStringAnsi(names[i]);
                files.Add(name);
            }
        }

        LKFile_FreeData(lkPtr, data);
        return files.ToArray();
    }

    /// <summary>
    /// 将指定目录下的所有指定后缀的文件写入lk文件 fileRoot:要导入的文件目录 rootPath:lk所在目录 searchPatterns：按'|'分割的要导入的后缀
    /// </summary>
    public static bool BuildFileAtPath(string fileRoot, string rootPath, string searchPatterns)
    {
        DirectoryInfo dirRoot = new DirectoryInfo(rootPath);
        if (!dirRoot.Exists)
        {
            dirRoot.Create();
        }
        IntPtr hndl = GetLKFile(rootPath);
        if (hndl == IntPtr.Zero)
        {
            hndl = LKFileExAddSystem(rootPath);
        }
        bool result = true;

        DirectoryInfo root = new DirectoryInfo(fileRoot);
        FileInfo[] files = root.GetFiles("*.*", SearchOption.AllDirectories);
        string[] extFilter = null;
        // Patterns are compared exactly and case-sensitively against FileInfo.Extension, which
        // includes the leading dot. So ".lua" matches, while "lua" and "*.lua" do not. A null or
        // empty pattern string imports every file.
        if (!string.IsNullOrEmpty(searchPatterns))
        {
            extFilter = searchPatterns.Split('|');
        }

        foreach (FileInfo fi in files)
        {
            bool skip = false;
            if (extFilter != null && extFilter.Length > 0)
            {
                foreach (string ext in extFilter)
                {
                    if (fi.Extension == ext)
                    {
                        skip = true;
                        break;
                    }
                }
            }
            else
            {
                skip = true;
            }

            // Only files flagged above, by an extension match or by the absence of any filter, are
            // read and written.
            if (skip)
            {
                FileStream fs = new FileStream(fi.FullName, FileMode.Open);
                string key = fi.FullName.Substring(root.FullName.Length + 1, fi.FullName.Length - root.FullName.Length - 1);
                byte[] data = new byte[fi.Length];
                fs.Read(data, 0, (int)(fi.Length));
                string keyLK = Path.Combine(root.Name, key);
                keyLK = keyLK.Replace('\\', '/');
                // result stays true only if every PutData succeeds, and one failure does not stop
                // the remaining files. In read-only mode every PutData fails, so the method
                // returns false if any file is selected.
                result &= PutData(hndl, keyLK, data);
                fs.Close();
            }
        }

        return result;
    }

    /// <summary>
    /// buff must not be null, since its Length is passed as the native length.
    /// </summary>
    public static bool PutData(IntPtr lk, string path, byte[] buff)
    {
        if (LKFileSystemMgr.Readonly)
        {
            Debug.LogWarning("LKFileSys Init as ReadOnly");
            return false;
        }

        return LKFile_PutData(lk, path, buff, buff.Length);
    }

    public static bool InsertFile(string rootPath, string key, string path)
    {
        // Checks run in this order: an empty key or path, then mounting rootPath if needed, then
        // whether the file exists. An empty file is rejected as an error.
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
        {
            Debug.LogError("LKFileSys::InsertFile key or path is empty");
            return false;
        }
        IntPtr p = GetLKFile(rootPath);
        if (p == IntPtr.Zero)
        {
            p = LKFileExAddSystem(rootPath);
        }
        if (!File.Exists(path))
        {
            Debug.LogError("LKFileSys::InsertFile file not exist " + path);
            return false;
        }
        bool ret = false;
        try
        {
            FileStream sr = new FileStream(path, FileMode.Open);
            if (sr == null || sr.Length == 0)
            {
                Debug.LogError("LKFileSys::InsertFile open file faild " + path);
                return false;
            }
            byte[] buff = new byte[sr.Length];
            sr.Read(buff, 0, (int)(sr.Length));
            sr.Close();

            ret = PutData(p, key, buff);
            if (!ret)
            {
                Debug.LogError(string.Format("LKFileSys::InsertFile LKFile_PutData faild "));
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("LKFileSys::InsertFile hit Exception " + ex.ToString());
        }
        return ret;
    }

    public static bool InsertData(string rootPath, string key, byte[] dataBuff)
    {
        // Null or empty data returns false before rootPath is looked up or mounted.
        if (dataBuff == null || dataBuff.Length == 0)
        {
            return false;
        }
        IntPtr p = GetLKFile(rootPath);
        if (p == IntPtr.Zero)
        {
            p = LKFileExAddSystem(rootPath);
        }
        bool ret = false;
        try
        {
            ret = PutData(p, key, dataBuff);
        }
        catch (Exception e)
        {
            Debug.LogWarning("LKFileSys::InsertFile hit Exception " + e.ToString());
        }
        return ret;
    }

    public static bool Flush(string path)
    {
        // Returns false without calling native code in read-only mode or when the path has no
        // cached handle.
        if (LKFileSystemMgr.Readonly)
        {
            Debug.LogWarning("LKFileSys Init as ReadOnly");
            return false;
        }

        IntPtr hndl = GetLKFile(path);
        if (hndl == IntPtr.Zero)
        {
            return false;
        }
        return LKFile_Flush(hndl);
    }

    private static Dictionary<string, IntPtr> ms_LKFiles = new Dictionary<string, IntPtr>();
    /// <summary>
    /// Returns IntPtr.Zero for any path not mounted through LKFileExAddSystem.
    /// </summary>
    public static IntPtr GetLKFile(string rootPath)
    {
        IntPtr hndl = IntPtr.Zero;
        ms_LKFiles.TryGetValue(rootPath, out hndl);
        return hndl;
    }

    public static int GetDataOffset(IntPtr lkPtr, string key)
    {
        // -1 marks a zero handle, and any other value comes straight from native code.
        if (lkPtr != IntPtr.Zero)
        {
            return LKFile_GetDataOffset(lkPtr, key);
        }
        return -1;
    }

    public static int GetDataOffset(string rootPath, string key)
    {
        // Same as the handle overload, but the handle is looked up from the cache; an unmounted
        // root gives -1.
        IntPtr lk = GetLKFile(rootPath);
        if (lk != IntPtr.Zero)
        {
            return LKFile_GetDataOffset(lk, key);
        }
        return -1;
    }
}
