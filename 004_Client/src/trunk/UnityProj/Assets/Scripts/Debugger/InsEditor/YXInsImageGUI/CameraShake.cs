/*
 * Draws one button per ECameraShakeType value in a centred column half the panel's width, each
 * button a fifth of the panel's height; clicking a button starts that shake through CameraManager.
 */
using System;
using UnityEngine;
using Game.CameraCT;

class CameraShake : ConsoleNode
{
    public override void OnDraw(Rect rect)
    {
        Rect o_r = rect;
        o_r.x += rect.width *0.25f;
        o_r.width = rect.width * 0.5f;
        o_r.height = rect.height * 0.2f;

        foreach(Game.Common.ECameraShakeType value in Enum.GetValues(typeof(Game.Common.ECameraShakeType)))
        {
            if (GUI.Button(o_r, value.ToString()))
            {
                CameraManager.Instance.ShakeBegin(value);
            }
            o_r.y += o_r.height;
        }
    }
}
