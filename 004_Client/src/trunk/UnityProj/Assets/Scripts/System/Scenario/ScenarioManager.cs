using System;
using Engine.Resource;
using UnityEngine;
using WellFired;

// The game's cut-scene player: a cut-scene is a uSequencer sequence (a USeq prefab through the resource layer) whose
// events reach the game through the adapters; one plays at a time, and its callback is called when it ends.
public class ScenarioManager : Singleton<ScenarioManager>
{
    public ISubtitleAdapter Subtitle { get; private set; }
    public ICameraAdapter Camera { get; private set; }
    public IEntityAdapter Entity { get; private set; }

    ResHandle m_Loading;
    USSequencer m_Sequencer;
    Action m_Finish;

    public override void Clear()
    {
        EndSequencer();
    }

    public void PlaySequencer(string path, Action finish)
    {
        EndSequencer();
        Subtitle = ScenarioSubtitleAdapter.Instance.GetInterface();
        Camera = ScenarioCameraAdapter.Instance.GetInterface();
        Entity = ScenarioEntityAdapter.Instance.GetInterface();
        m_Finish = finish;
        m_Loading = ResHandle.CreateResHandle(path, EResType.USeq);
        ObjSpawnManager.Instance.CreateObject(m_Loading, OnLoaded);
    }

    void OnLoaded(ResHandle handle, UnityEngine.Object obj)
    {
        m_Loading = null;
        GameObject go = obj as GameObject;
        m_Sequencer = go != null ? go.GetComponent<USSequencer>() : null;
        if (m_Sequencer == null)
        {
            Debug.LogError("ScenarioManager: no sequence " + handle.Name);
            if (go != null) ObjSpawnManager.Instance.DestoryObject(go);
            EndSequencer();
            return;
        }
        m_Sequencer.PlaybackFinished += OnFinished;
        m_Sequencer.Play();
    }

    void OnFinished(USSequencer sequencer)
    {
        EndSequencer();
    }

    // stops what plays (or is loading) and calls its callback
    public void EndSequencer()
    {
        if (m_Loading != null) ObjSpawnManager.Instance.CancelObject(m_Loading, OnLoaded);
        m_Loading = null;
        if (m_Sequencer != null)
        {
            m_Sequencer.PlaybackFinished -= OnFinished;
            m_Sequencer.Stop();
            ObjSpawnManager.Instance.DestoryObject(m_Sequencer.gameObject);
            m_Sequencer = null;
        }
        Action finish = m_Finish;
        m_Finish = null;
        if (finish != null) finish();
    }

    public void Suspend()
    {
        if (m_Sequencer != null) m_Sequencer.Pause();
    }

    public void Resume()
    {
        if (m_Sequencer != null) m_Sequencer.Play();
    }

    // loads the sequence into the spawn pool, so that playing it starts at once
    public void PreloadSequencer(string path, Action done)
    {
        ObjSpawnManager.Instance.CreateObject(ResHandle.CreateResHandle(path, EResType.USeq), (handle, obj) =>
        {
            if (obj != null) ObjSpawnManager.Instance.DestoryObject(obj);
            else Debug.LogError("ScenarioManager: no sequence " + path);
            done();
        });
    }
}
