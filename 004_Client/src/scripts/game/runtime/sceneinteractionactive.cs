/*
 * Shows its own GameObject on interaction, then switches on each listed target once that target's
 * delay has counted down frame by frame. Stopping hides this object and every target, and because
 * Update only runs while this object is active, hiding it also freezes the countdowns.
 */
using System;
using UnityEngine;

public class DelayActive : SceneInteractionBase
{
    [SerializeField]
    public DelayTask[] taskList = null;

    [Serializable]
    public class DelayTask
    {
        public GameObject target = null;
        [Range(0f, 10f)]
        public float delay = 0f;

        [HideInInspector]
        public float coutner = 0f;
    }

    void Awake ()
    {
        DisactiveAll();
    }

    public override void Interact()
    {
        gameObject.SetActive(true);

        if (taskList == null)
            return;

        for (int i = 0; i < taskList.Length; ++i)
        {
            DelayTask task = taskList[i];
            // Arms each countdown; a delay of 0 turns the target on at the next Update.
            task.coutner = task.delay;
        }
    }

    public override void InteractStop()
    {
        gameObject.SetActive(false);
        DisactiveAll();
    }

	void Update ()
    {
        if (taskList == null)
            return;

        float elapse = Time.deltaTime;
        for(int i = 0; i < taskList.Length; ++i)
        {
            DelayTask task = taskList[i];
            if(task.coutner <= 0f)
            {
                // A finished countdown keeps the target on until InteractStop hides it again.
                if (!task.target.activeSelf)
                    task.target.SetActive(true);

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
            task.target.SetActive(false);
        }
    }
}
