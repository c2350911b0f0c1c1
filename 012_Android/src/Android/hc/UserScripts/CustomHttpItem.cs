/*
 * Downloads one URL to a file on the calling thread, resuming a partial .zip when breakpoint mode
 * is on. ReadToFile prepares the file and compares its length with the server's Content-Length
 * from GetTotalSize. It then requests the remaining byte range and streams the body in BufferSize
 * chunks, updating m_CurReadSize for GetCurrentReadSize to poll. Every exit goes through ToEnd,
 * which passes the key name and result to the callback once. BufferSize and OpenBreakPoint are
 * static and shared by all instances.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Threading;

public class CustomHttpItem
{
	public delegate void FinishCallback(string keyName, bool isSuccess);
	
    private FinishCallback m_OnFinishCallback = null;

	private string m_KeyName;
	private string m_URL;
	private string m_DstPath;
    /// <summary>
    /// Bytes of the file on disk so far, including any resumed prefix; written by ReadToFile while
    /// another thread may poll it.
    /// </summary>
    private long m_CurReadSize;

	private static int ms_BufferSize = 2048;
    private static bool m_OpenBreakPoint = true;

    /// <summary>
    /// Length of the partial file the download continues from; reset to 0 at the start of each
    /// ReadToFile.
    /// </summary>
    long startPos = 0;
    public static int BufferSize
    {
        get { return CustomHttpItem.ms_BufferSize; }
        set { CustomHttpItem.ms_BufferSize = value; }
    }
    public static bool OpenBreakPoint
    {
        get { return m_OpenBreakPoint; }
        set { m_OpenBreakPoint = value; }
    }

    public CustomHttpItem(string keyName, string url, string dstPath, FinishCallback callback)
	{
		m_KeyName = keyName;
		m_URL = url;
		m_DstPath = dstPath;
		m_OnFinishCallback = callback;
        m_CurReadSize = 0;
	}

    public long GetCurrentReadSize()
    {
        return m_CurReadSize;
    }
    //断点续传代码：
    public void ReadToFile()
    {
        HttpWebRequest httpRequest = null;
        HttpWebResponse httpResponse = null;
        FileStream fileStreamDst = null;
        Stream streamResponse = null;
        startPos = 0;
        try
        {
            if (string.IsNullOrEmpty(m_URL) || string.IsNullOrEmpty(m_DstPath))
            {
                Debug.LogError("HttpHelper:ReadToFile() error, m_URL or m_DstPath is empty!");
                ToEnd(false);
                return;
            }
            string httpURL = m_URL;
            string dstPath = m_DstPath;
            int pos = dstPath.LastIndexOf('/');
            if (pos != -1)
            {
                //Get directory of file then make sure it exist.
                string directory = dstPath.Substring(0, pos + 1);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            if (m_OpenBreakPoint)
            {
                if (File.Exists(dstPath))
                {
                    // Only .zip files are resumed; any other existing file is deleted and
                    // downloaded again from byte 0.
                    if (dstPath.EndsWith(".zip"))
                    {
                        fileStreamDst = File.OpenWrite(dstPath);
                        startPos = fileStreamDst.Length;
                        // Seeking by the length from position 0 puts the stream at its end, so new
                        // bytes are appended.
                        fileStreamDst.Seek(startPos, SeekOrigin.Current);
                    }
                    else
                    {
                        File.Delete(dstPath);
                        fileStreamDst = new FileStream(dstPath, FileMode.OpenOrCreate);
                        startPos = 0;
                    }
                }
                else
                {
                    //Create empty file with write permission.
                    fileStreamDst = new FileStream(dstPath, FileMode.OpenOrCreate);
                    startPos = 0;
                }
                long totalSize = GetTotalSize(httpURL);
                // GetTotalSize sends a separate request first. A match ends with success without a
                // download, and that includes a new empty file against a Content-Length of 0.
                if (totalSize == startPos)//it will not request the same file which size is equal to the server.
                {
                    m_CurReadSize = totalSize;
                    fileStreamDst.Close();
                    ToEnd(true);
                    return;
                }
            }
            else
            {
                if (File.Exists(dstPath))
                {
                    File.Delete(dstPath);
                }
                fileStreamDst = new FileStream(dstPath, FileMode.OpenOrCreate);
            }
            httpRequest = (HttpWebRequest)WebRequest.Create(httpURL);
            if (m_OpenBreakPoint && startPos != 0)
            {
                // Requests bytes from startPos to the end; a 1000-byte partial file gives the
                // range starting at 1000.
                httpRequest.AddRange((int)startPos);
            }
            httpRequest.KeepAlive = false;
            httpRequest.Timeout = 5000;
            httpRequest.ReadWriteTimeout = 5000;
            httpResponse = httpRequest.GetResponse() as HttpWebResponse;
            // A server that ignores the range answers with the whole file instead of 206. The
            // partial file is then truncated and written again from byte 0.
            if (startPos != 0 && httpResponse.StatusCode != HttpStatusCode.PartialContent)
            {
                fileStreamDst.SetLength(0);
                fileStreamDst.Seek(0, SeekOrigin.Begin);
                startPos = 0;
            }

            streamResponse = httpResponse.GetResponseStream();           
            byte[] byteArray = new byte[BufferSize];
            int read = 0;
            read = streamResponse.Read(byteArray, 0, BufferSize);
            int debugRead = read;
            //当m_OpenBreakPoint的时候，执行断点续传
            if (startPos != 0 && m_OpenBreakPoint)
            {
                // Progress counts the kept prefix: resuming at 1000 with a first read of 2048
                // gives 3048.
                m_CurReadSize = startPos + read;
            }
            else
            {
                m_CurReadSize = read;
            }

            // Read returns 0 at the end of the body, which ends the loop; each chunk is written
            // before the next read.
            while (read > 0)
            {
                fileStreamDst.Write(byteArray, 0, read);
                read = streamResponse.Read(byteArray, 0, BufferSize);
                debugRead += read;
                m_CurReadSize += read;
            }
            fileStreamDst.Close();
            streamResponse.Close();
            httpResponse.Close();
            ToEnd(true);
        }
        catch (Exception e)
        {
			Debug.LogError(string.Format("CustomHttpRequest:ReadToFile() error, hit exception: {0}!", e.ToString()));
            ToEnd(false);
        }
        finally
        {
            // Runs after both success and failure. Closing a stream that was already closed above
            // has no further effect, and Abort releases the request.
            if (fileStreamDst != null)
            {
				fileStreamDst.Close();
                fileStreamDst = null;
            }
            if (streamResponse != null)
            {
                streamResponse.Close();
                streamResponse = null;
            }
            if (httpResponse != null)
            {
                httpResponse.Close();
                httpResponse = null;
            }
            if (httpRequest != null)
            {
                httpRequest.Abort();
                httpRequest = null;
            }
        }
    }
    //该方法是得到带要下载文件的总长度
    private long GetTotalSize(string url)
    {
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        // Content-Length is -1 when the server sends none, so it never matches startPos.
        using (WebResponse response = (WebResponse)req.GetResponse())
        {
            return response.ContentLength;
        }
    }

	private void ToEnd(bool isSuccess)
	{
		if(m_OnFinishCallback != null)
		{
			m_OnFinishCallback(m_KeyName, isSuccess);
			// Cleared after the call so that a second ToEnd reports nothing.
			m_OnFinishCallback = null;
		}
	}
}
