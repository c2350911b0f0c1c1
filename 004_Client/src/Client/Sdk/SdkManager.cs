/*
 * Most calls become OKSdk calls, and game events are reported through OKSdk.Submit as a string tag
 * followed by their values in order; the user-centre and forum links open in the browser instead.
 * Nothing is returned to the caller.
 */
namespace Engine.Sdk
{
    // The game's bridge to the platform SDK: calls go to the SDK, which answers SdkReceive on game_main.
    public class SdkManager
    {
        public static readonly SdkManager Instance = new SdkManager();
        /// <summary>
        /// Callback target handed to OKSdk.Init; Startup's boot object is game_main and adds
        /// SdkReceive in its Awake.
        /// </summary>
        const string Receiver = "game_main";

        public void Init(string gameId, string appKey, string packageChannel, string channelPackageName)
        {
            // Only the receiver, game id and app key are handed to the SDK.
            OKSdk.Init(Receiver, gameId, appKey);
        }

        public void GM(string id, string token, string sid, string level, string channel, string channelPackageName)
        {
            OKSdk.Submit("GM", id, sid, level, channel, channelPackageName);
        }

        public void Login(string serverAddr, string userCenterUrl)
        {
            OKSdk.Login();
        }

        public void CreateRole(string roleId, string roleName, string roleLevel, string level, string serverId, string serverName)
        {
            OKSdk.Submit("CreateRole", roleId, roleName, roleLevel, level, serverId, serverName);
        }

        public void EnertGame(string roleId, string roleName, string roleLevel, string vipLevel, string gameUid, string serverId,
            string serverName, string callBackUrl, string pay, string level, string isTest)
        {
            // Tagged "EnterGame"; the eleven values follow in parameter order.
            OKSdk.Submit("EnterGame", roleId, roleName, roleLevel, vipLevel, gameUid, serverId, serverName, callBackUrl, pay, level, isTest);
        }

        public void Logout(string token)
        {
            OKSdk.Logout(token);
        }

        public void UserCenter(string userCenterUrl)
        {
            // Handled by Unity's Application.OpenURL, not the SDK, as EnterBBS is too.
            UnityEngine.Application.OpenURL(userCenterUrl);
        }

        public void EnterBBS(string bbsUrl)
        {
            UnityEngine.Application.OpenURL(bbsUrl);
        }

        public void LevelUp(string level, string upLevelUrl)
        {
            OKSdk.Submit("LevelUp", level, upLevelUrl);
        }

        public void Exit()
        {
            OKSdk.Exit();
        }

        public void Pay(string level, string serverId, string productId, string amount, string gameUid, string tradeRequestUrl,
            string exProductInfo, string cpTradeSn)
        {
            // The SDK receives the product id, amount and trade serial, in that order.
            OKSdk.Pay(productId, amount, cpTradeSn);
        }

        public void BindAccount(string bindUrl)
        {
            OKSdk.BindAccount();
        }

        public void Share(string title, string content, string imageUrl, string url)
        {
            OKSdk.Share(url);
        }
    }
}
