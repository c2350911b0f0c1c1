/*
 * Extracts a zip archive with SharpZipLib into a destination folder and keeps byte counters that
 * another thread can poll. Init sums the uncompressed entry sizes into the total. UnZip then
 * writes every entry and adds each chunk it writes to the current count. When it ends, it reports
 * success or failure through the callback. Both counters are read through Interlocked.
 */
using System;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

// unzips one archive under a folder; UnZip is a thread body, progress is read from the main thread
public class ZipHelper
{
    public static string ms_ExtZip = ".zip";

    private string m_ZipPath;
    private string m_DstDir;
    private Action<bool> m_OnFinish;
    /// <summary>
    /// Sum of ZipEntry.Size over the entries, set by Init. It stays 0 if Init could not open the
    /// archive, or holds a partial sum if reading failed partway.
    /// </summary>
    private long m_TotalSize;
    private long m_CurSize;

    public ZipHelper(string zipPath, string dstDir, Action<bool> onFinish)
    {
        m_ZipPath = zipPath;
        m_DstDir = dstDir;
        m_OnFinish = onFinish;
    }

    public void Init()
    {
        m_CurSize = 0;
        m_TotalSize = 0;
        try
        {
            // Init failures are only logged, so GetTotalSize then reports whatever was summed
            // before the error.
            using (ZipFile zip = new ZipFile(m_ZipPath))
                foreach (ZipEntry e in zip)
                    m_TotalSize += e.Size;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("ZipHelper.Init " + m_ZipPath + ": " + e.Message);
        }
    }

    public void UnZip()
    {
        bool ok = true;
        try
        {
            // Full path of the target folder, the prefix that every extracted path must start
            // with.
            string root = Path.GetFullPath(m_DstDir);
            byte[] buff = new byte[64 * 1024];
            using (ZipFile zip = new ZipFile(m_ZipPath))
            {
                foreach (ZipEntry e in zip)
                {
                    string path = Path.GetFullPath(Path.Combine(root, e.Name));
                    // Rejects entry names such as "../x", which would resolve outside the
                    // destination. The whole extraction then counts as failed, and entries written
                    // before it stay on disk.
                    if (!path.StartsWith(root))
                        throw new IOException("entry outside the folder: " + e.Name);
                    if (e.IsDirectory)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream src = zip.GetInputStream(e))
                    using (FileStream dst = File.Create(path))
                    {
                        int n;
                        while ((n = src.Read(buff, 0, buff.Length)) > 0)
                        {
                            dst.Write(buff, 0, n);
                            // Interlocked because the main thread polls this count while the
                            // extracting thread adds to it.
                            Interlocked.Add(ref m_CurSize, n);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("ZipHelper.UnZip " + m_ZipPath + ": " + e.Message);
            ok = false;
        }
        // The callback runs once, on the thread that ran UnZip, after success or after any caught
        // failure.
        if (m_OnFinish != null)
            m_OnFinish(ok);
    }

    public long GetTotalSize() { return Interlocked.Read(ref m_TotalSize); }
    public long GetCurSize() { return Interlocked.Read(ref m_CurSize); }
}
