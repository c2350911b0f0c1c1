/*
 * Plays each listed Animation after its own delay once interaction starts. Unlike the activating
 * variant, this object stays active, so an active flag gates the per-frame countdown. Stopping
 * rewinds every animation to its first frame and disables it.
 */
using System;
using UnityEngine;

public class DelayAnimation : SceneInteractionBase
{
    [SerializeField]
    public DelayTask[] taskList = null;

    [Serializable]
    public class DelayTask
    {
        public Animation target;
        [Range(0f, 10f)]
        public float delay = 0f;

        [HideInInspector]
        public float coutner = 0f;
    }

    /// <summary>
    /// Set by Interact and cleared by InteractStop; while it is false, Update leaves the coutner
    /// values untouched.
    /// </summary>
    private bool active = false;

    void Start()
    {
        DisactiveAll();
    }

    public override void Interact()
    {
        active = true;

        if (taskList == null)
            return;

        for (int i = 0; i < taskList.Length; ++i)
        {
            DelayTask task = taskList[i];
            task.coutner = task.delay;
        }
    }

    public override void InteractStop()
    {
        active = false;
        DisactiveAll();
    }

    void Update()
    {
        if (!active)
            return;

        if (taskList == null)
            return;

        float elapse = Time.deltaTime;
        for (int i = 0; i < taskList.Length; ++i)
        {
            DelayTask task = taskList[i];
            if (task.coutner <= 0f)
            {
                // The enabled flag marks a task as already started, so Play runs once per Interact
                // rather than every frame.
                if(!task.target.enabled)
                {
                    task.target.enabled = true;
                    task.target.Play();
                }

                continue;
            }

            task.coutner -= elapse;
        }
    }

    void DisactiveAll()
    {
        if (taskList == null)
            return;

        for (int i = 0; i < taskList.Length; ++i)
        {
            DelayTask task = taskList[i];
            // Rewinding, playing, sampling and stopping poses the target at its starting frame
            // before it is disabled.
            task.target.Rewind();
            task.target.Play();
            task.target.Sample();
            task.target.Stop();
            task.target.enabled = false;
        }
    }
}
