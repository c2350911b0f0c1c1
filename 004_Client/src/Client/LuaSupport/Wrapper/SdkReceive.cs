/*
 * Receives SDK completion messages as JSON strings and forwards them to LuaSdkManager. Each
 * handler can log the raw message, parses it, and pulls out the fields its event needs. It then
 * passes them on as strings together with the original text, so later code can still read fields
 * not pulled out here. A single static flag switches the optional logging for all handlers at
 * once.
 */
using UnityEngine;
using Engine.Sdk;

public class SdkReceive : MonoBehaviour
{
    /// <summary>
    /// Static, so one setting through SDKLog covers every handler; it is off by default.
    /// </summary>
    private static bool OutPutSDKLog = false;
    public static bool SDKLog
    {
        get
        {
            return OutPutSDKLog;
        }
        set
        {
            OutPutSDKLog = value;
        }
    }

    public void onInitFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            // Written through LogError only when the flag is on, which makes the raw message easy
            // to find in the log.
            Debug.LogError(string.Format("----SdkReceive::onInitFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);

        //code 初始化返回码
        string code = resObject["code"].Value;

        //UI控制
        string music = resObject["isMusic"].Value;
        // These flags are passed on as their raw JSON string values and are not turned into
        // booleans here.
        string logout = resObject["hasLogoutUI"].Value;
        string exit = resObject["hasExitUI"].Value;
        string userCenter = resObject["hasUserCenter"].Value;
        string bbs = resObject["hasBBS"].Value;

        // Argument order must match LuaSdkManager.InitFinish: code, the five flags, then the raw
        // message.
        LuaSdkManager.Instance.InitFinish(code, music, logout, exit, userCenter, bbs, msg);
    }

    public void onLoginFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onLoginFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);

        //code 登录返回码
        string code = resObject["code"].Value;

        //渠道用户ID
        string userId = resObject["userId"].Value;

        //token、Session标识
        string token = resObject["token"].Value;

        //账户类型
        JSONNode extPara = resObject["extPara"];
        // Stays empty when the message has no extPara object, so LoginFinish always receives a
        // string.
        string userType = "";
        if (null != extPara)
        {
            userType = extPara["userType"].Value;
        }

        LuaSdkManager.Instance.LoginFinish(code, userId, token, userType, msg);
    }

    public void onLogoutFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onLogoutFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);

        //code 注销返回码
        string code = resObject["code"].Value;
        LuaSdkManager.Instance.LogoutFinish(code, msg);
    }

    public void onPayFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onPayFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);

        // code 支付返回码
        string code = resObject["code"].Value;

        // 充值额
        string amount = resObject["amount"].Value;

        // The amount goes on as text; any numeric handling is left to LuaSdkManager.
        LuaSdkManager.Instance.PayFinish(code, amount, msg);
    }

    public void onExitFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onExitFinish {0}", msg));
        }

        JSONNode resObject = JSON.Parse(msg);

        //code 退出返回码
        string code = resObject["code"].Value;
        LuaSdkManager.Instance.ExitFinish(code, msg);
    }

    public void onSwitchAccountFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onSwitchAccountFinish {0}", msg));
        }

        JSONNode resObject = JSON.Parse(msg);

        //code 切换账户返回码
        string code = resObject["code"].Value;

        //渠道用户ID
        string userId = resObject["userId"].Value;

        //token、Session标识
        string token = resObject["token"].Value;
        // Carries the same user ID and token fields as login, but with no user type.
        LuaSdkManager.Instance.SwitchAccountFinish(code, userId, token, msg);
    }

    /**
     * 检测返回接口数据
     */
    public void onCheckFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onCheckFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);
        string code = resObject["code"].Value;
        // Only the code is pulled out; the full message is forwarded for any other data.
        LuaSdkManager.Instance.CheckFinish(code, msg);
    }

    public void onBindFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onBindFinish {0}", msg));
        }
        JSONNode resObject = JSON.Parse(msg);
        string code = resObject["code"].Value;
        
        // This log runs even when the debug flag is off.
        Debug.Log("onBindFinish code: " + code);
        LuaSdkManager.Instance.BindFinish(code, msg);
    }

    public void onShareFinish(string msg)
    {
        if (OutPutSDKLog)
        {
            Debug.LogError(string.Format("----SdkReceive::onShareFinish {0}", msg));
        }

        // The share result is not parsed; LuaSdkManager receives only the raw message.
        Debug.Log("onShareFinish msg: " + msg);
        LuaSdkManager.Instance.ShareFinish(msg);
    }
}
