// Stand-in for the platform SDK behind Engine.Sdk (OKSDK: sign-in, billing, share, user centre, head-image uploader).
// No network or UI: a test account signs in, billing answers unpaid, share is not posted, pages open through OpenURL.
// As the native side does, it answers by UnitySendMessage(object, method, json), delivered on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OKSdk
{
    const string Ok = "0", Failed = "1";
    static readonly List<string[]> ms_Queue = new List<string[]>();
    static string ms_Receiver, ms_IconReceiver, ms_GameId, ms_Token;

    static OKSdk()
    {
        EngineHost.BeforeOnGUI += Deliver;
    }

    public static void UnitySendMessage(string obj, string method, string msg)
    {
        ms_Queue.Add(new[] { obj, method, msg, Time.frameCount.ToString() });
    }

    static void Deliver()
    {
        foreach (string[] m in ms_Queue.FindAll(m => m[3] != Time.frameCount.ToString()))
        {
            ms_Queue.Remove(m);
            GameObject go = GameObject.Find(m[0]);
            if (go == null) Debug.LogWarning("UnitySendMessage: object " + m[0] + " not found");
            else go.SendMessage(m[1], m[2]);
        }
    }

    static string Q(string s)
    {
        return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    static void Answer(string method, string code, string msg, string more = "")
    {
        UnitySendMessage(ms_Receiver, method, "{\"code\":" + Q(code) + ",\"msg\":" + Q(msg) + more + "}");
    }

    public static void Init(string receiver, string gameId, string appKey)
    {
        ms_Receiver = receiver;
        ms_GameId = string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(appKey) ? null : gameId;
        Answer("onInitFinish", ms_GameId != null ? Ok : Failed, ms_GameId != null ? "" : "gameId and appKey required",
            ",\"isMusic\":\"1\",\"hasLogoutUI\":\"0\",\"hasExitUI\":\"0\",\"hasUserCenter\":\"0\",\"hasBBS\":\"0\"");
    }

    public static void Login()
    {
        if (ms_GameId == null) { Answer("onLoginFinish", Failed, "not initialised"); return; }
        ms_Token = Guid.NewGuid().ToString("N");
        Answer("onLoginFinish", Ok, "", ",\"userId\":" + Q("test_" + ms_GameId) + ",\"token\":" + Q(ms_Token) + ",\"extPara\":{\"userType\":\"test\"}");
    }

    public static void Logout(string token)
    {
        bool signedIn = ms_Token != null && token == ms_Token;
        if (signedIn) ms_Token = null;
        Answer("onLogoutFinish", signedIn ? Ok : Failed, signedIn ? "" : "not signed in");
    }

    public static void Pay(string productId, string amount, string cpTradeSn)
    {
        // Billing here always answers Failed, even when signed in, unlike the SDK, whose billing
        // flow can complete a purchase.
        Answer("onPayFinish", Failed, ms_Token == null ? "not signed in" : "unpaid: no billing service",
            ",\"amount\":" + Q(amount) + ",\"productId\":" + Q(productId) + ",\"cpTradeSn\":" + Q(cpTradeSn));
    }

    public static void Exit()
    {
        Answer("onExitFinish", Ok, "");
    }

    public static void BindAccount()
    {
        Answer("onBindFinish", Failed, ms_Token == null ? "not signed in" : "no account service");
    }

    public static void Share(string url)
    {
        // Share always answers Failed and posts nothing, unlike the SDK, which can post the link.
        Answer("onShareFinish", Failed, "not shared: no share service", ",\"url\":" + Q(url));
    }

    public static void Submit(string what, params string[] data)
    {
        // Submit only logs its data here; the SDK passes it to its own service.
        Debug.Log("OKSdk " + what + ": " + string.Join(", ", data));
    }

    public static void InitHeadImage(string receiver)
    {
        ms_IconReceiver = receiver;
    }

    public static void UploadHeadImage(string fileName)
    {
        UnitySendMessage(ms_IconReceiver, "onSelectPhotoActivityFinish", fileName);
        UnitySendMessage(ms_IconReceiver, "onSelectPhotoFinish", fileName);
    }

    public static void DeleteHeadImage(string fileName)
    {
        UnitySendMessage(ms_IconReceiver, "onDeletePhotoFinish", fileName);
    }
}
