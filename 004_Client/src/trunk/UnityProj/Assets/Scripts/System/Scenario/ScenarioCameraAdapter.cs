/*
 * Scenario camera adapter, a singleton exposed through ICameraAdapter. Camera moves are built as a
 * CameraTrack and handed to CameraManager.FixPathByData. Field-of-view and look-state changes are
 * not applied here; they are forwarded as Lua commands.
 */
using UnityEngine;
using Game.Common;
using Game.CameraCT;

public class ScenarioCameraAdapter : Singleton<ScenarioCameraAdapter>, ICameraAdapter
{
    public override void Clear()
    {
       
    }

    public ICameraAdapter GetInterface()
    {
        return this;
    }

    public Transform GetTransform()
    {
        Camera mainCamera = CameraManager.Instance.Main;

        if (mainCamera != null)
        {
            return mainCamera.transform;
        }

        // Returns null when CameraManager has no main camera, so callers must handle a missing
        // transform.
        return null;
    }

    public void MoveToImmediate(Vector3 pos, Quaternion rot)
    {
        CameraTrack track = ScriptableObject.CreateInstance<CameraTrack>();
        // A single key point with time 0 places the camera at the pose at once.
        track.SetData(-1, pos, rot, 0);

        CameraManager.Instance.FixPathByData(null, track);
    }

    public void MoveToLerp(Vector3[] posArr, Quaternion[] rotArr, float[] timeArr)
    {
        // Null arrays, empty arrays and arrays of unequal length are ignored without error, and
        // the camera is left where it is.
        if (posArr == null || rotArr == null || timeArr == null)
        {
            return;
        }

        int size = posArr.Length;
        if (size <= 0)
        {
            return;
        }

        if ( (rotArr.Length != size) || (timeArr.Length != size))
        {
            return;
        }

        CameraTrack track = ScriptableObject.CreateInstance<CameraTrack>();

        for (int i = 0; i < size; i++)
        {
            // One key point per entry; entry i pairs posArr[i], rotArr[i] and timeArr[i].
            track.SetData(-1, posArr[i], rotArr[i], timeArr[i]);
        }
        // Rotation between key points is interpolated linearly.
        track.m_RotLerpType = TrackLerpType.eLerpTypeLinear;

        CameraManager.Instance.FixPathByData(null, track);
    }

    public void CameraFovEnter(float fov)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_CameraFovEnter, fov);
    }

    public void CameraFovLeave(float fov)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_CameraFovLeave, fov);
    }

    public void SetCameraLookerState(bool isAutoPlay)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_CameraLookState, isAutoPlay);
    }
}
