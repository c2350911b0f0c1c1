/*
 * Sends one HTTP request synchronously and passes the response body, or "-2" on any failure, to a
 * single callback. BeginRequest runs on whatever thread calls it. RequestHttpInfo sets the method
 * and timeouts, and WebResponseGet reads the whole body as text.
 */
using System.Net;
using System.IO;
using UnityEngine;

public class CustomHttpReq
{
    public delegate void FinishCallback(string resultCode);

    private FinishCallback m_OnFinishCallback = null;

    string Url;
    string Method;

    public void SetDelegate(FinishCallback finishCallback)
    {
        m_OnFinishCallback = finishCallback;
    }

    public CustomHttpReq(string url, string method)
    {
        Url = url;
        Method = method;
    }

    private string WebResponseGet(HttpWebRequest webRequest)
    {
        StreamReader responseReader = null;
        string responseData = "";
        try
        {
            responseReader = new StreamReader(webRequest.GetResponse().GetResponseStream());
            responseData = responseReader.ReadToEnd();
        }
        catch
        {
            return "-2";
        }
        finally
        {
            var response = webRequest.GetResponse();
            response.GetResponseStream().Close();
            responseReader.Close();
            response.Close();
            responseReader = null;
        }

        return responseData;
    }

    private string RequestHttpInfo(string url)
    {
        HttpWebRequest httpRequest = null;
        string resultStr = "";
        try
        {
            httpRequest = (HttpWebRequest)WebRequest.Create(url);
            // A null method falls back to GET, and the GET is stored back into Method.
            if (Method == null)
            {
                Method = "GET";
            }
            httpRequest.Method = Method;
            httpRequest.KeepAlive = false;
            // Two-second limits for the response and for each read.
            httpRequest.Timeout = 2000;
            httpRequest.ReadWriteTimeout = 2000;
            resultStr = WebResponseGet(httpRequest);
            httpRequest = null;
        }
        catch
        {
            // Anything thrown while creating or sending the request, including anything escaping
            // WebResponseGet, becomes "-2".
            return "-2";
        }

        return resultStr;
    }

    public void BeginRequest()
    {
        string resultStr = RequestHttpInfo(Url);
        if(m_OnFinishCallback != null)
		{
			m_OnFinishCallback(resultStr);
		}
    }
	
}
