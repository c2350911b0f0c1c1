/*
 * Init registers this object's name with the SDK, and upload and delete requests go out through
 * OKSdk. The three private handlers forward each result string to the matching callback when one
 * is set.
 */
using System;
using UnityEngine;

namespace Engine.Sdk
{
    // The game's bridge to the SDK's head-image picker and uploader; the SDK answers this object by message.
    public class UserIconManager : SingletonMonoBehaviour<UserIconManager>
    {
        public Action<string> onSelectPhotoFinishCb;
        public Action<string> onDeletePhotoFinishCb;
        public Action<string> onSelectPhotoActivityFinishCb;

        public void Init()
        {
            // The SDK is given this GameObject's name, read at the moment of the call, as where to
            // send replies.
            OKSdk.InitHeadImage(name);
        }

        public void SDKStartUploadHeadImage(bool useCamera, string fileName)
        {
            OKSdk.UploadHeadImage(fileName);
        }

        public void SDKDeleteHeadImage(string fileName)
        {
            OKSdk.DeleteHeadImage(fileName);
        }

        void onSelectPhotoFinish(string fileName)
        {
            // With no callback set, the reply is ignored.
            if (onSelectPhotoFinishCb != null) onSelectPhotoFinishCb(fileName);
        }

        void onDeletePhotoFinish(string fileName)
        {
            if (onDeletePhotoFinishCb != null) onDeletePhotoFinishCb(fileName);
        }

        void onSelectPhotoActivityFinish(string msg)
        {
            if (onSelectPhotoActivityFinishCb != null) onSelectPhotoActivityFinishCb(msg);
        }

        public override void Clear()
        {
            // All three callbacks are set to null; the SDK registration made in Init is left as it
            // is.
            onSelectPhotoFinishCb = onDeletePhotoFinishCb = onSelectPhotoActivityFinishCb = null;
        }
    }
}
