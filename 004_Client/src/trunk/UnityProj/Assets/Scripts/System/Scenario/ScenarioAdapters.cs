/*
 * ScenarioManager exposes these three interfaces as Subtitle, Camera and Entity. PlaySequencer
 * fills them from the adapter singletons, and the sequence's events call through them with their
 * field values.
 */
using Game.Common;
using UnityEngine;

// what a cut-scene's events ask of the game: subtitles and sounds, the camera, the scene's entities (by mark id)
public interface ISubtitleAdapter
{
    void OpenBlackBorder(bool isSimpleDialog);
    void CloseBlackBorder();
    void PlayText(int dialogId, float duration);
    void PlaySimpleText(int dialogId, float duration);
    void PlayUiEffect(string uiEffectName, float offsetX, float offsetY, float duration);
    void PlaySound(string clipName, bool isLoop, float playDuration, int channel);
}

public interface ICameraAdapter
{
    Transform GetTransform();
    void MoveToImmediate(Vector3 pos, Quaternion rot);
    /// <summary>
    /// Parallel arrays, one entry per key; ScenarioCameraMoveEvent passes its positions, rotations
    /// and times unchanged.
    /// </summary>
    void MoveToLerp(Vector3[] posArr, Quaternion[] rotArr, float[] timeArr);
    void CameraFovEnter(float fov);
    void CameraFovLeave(float fov);
    void SetCameraLookerState(bool isAutoPlay);
}

public interface IEntityAdapter
{
    /// <summary>
    /// markId names the entity for every later call on this interface; tableId picks what gets
    /// created.
    /// </summary>
    void Create(int markId, int tableId);
    void Destroy(int markId);
    Transform GetTransform(int markId);
    void SetVisible(int markId, bool isShow, bool isShadowVisible);
    /// <summary>
    /// Rotation is given as euler angles here, where the camera takes a Quaternion.
    /// </summary>
    void MoveToImmediate(int markId, Vector3 pos, Vector3 rot);
    void MoveToLerp(int markId, Vector3 pos, Vector3 rot, float duration);
    void SetMaterial(int markId, string matName, float lifeTime, EMaterialType matType);
    void PlayAnimation(int markId, int subState, bool fadeIn, bool autoNext);
    void PreloadAvatarAnim(int markId, int subState);
    void PlayEffect(int markId, string effName, string attach, float lifeTime);
    void StopEffect(int markId, string effName);
    void ScenarioPreload(int ty, int idInfo, string strInfo);
    void PreloadResurce(string name, int typeID);
}
