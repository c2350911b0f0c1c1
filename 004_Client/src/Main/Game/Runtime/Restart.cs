/*
 * Tears down the running game and reloads the startup scene over three consecutive frames,
 * surviving the scene change itself. Awake marks the object persistent, Start arms the step
 * counter at 0, and each Update runs one step: destroy every other root object, load the startup
 * scene, then destroy this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Game.Common;

internal class Restart : MonoBehaviour
{
    /// <summary>
    /// Steps past 2 match no branch, so nothing more happens while the object waits to be
    /// destroyed.
    /// </summary>
    private int m_Step = -1;
    // Use this for initialization
    void Awake()
    {
        Debug.LogError("Restart Awake " + Time.frameCount, this);
        DontDestroyOnLoad(gameObject);
    }

	void Start ()
    {
        Debug.LogError("Restart Start " + Time.frameCount, this);
        m_Step = 0;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (m_Step == 0)
        {
            Transform[] trans = GameObject.FindObjectsOfType<Transform>();

            List<GameObject> destroy = new List<GameObject>();
            for(int i = 0; i < trans.Length; ++i)
            {
                if (trans[i].parent == null && trans[i].gameObject != gameObject)
                {
                    destroy.Add(trans[i].gameObject);
                }
            }

            for(int i = 0; i < destroy.Count; ++i)
            {
                DestroyImmediate(destroy[i]);
            }

            destroy.Clear();
        }
        else if (m_Step == 1)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(Startup.ms_SceneStartup);
        }
        else if (m_Step == 2)
        {
            DestroyObject(gameObject);
        }

        m_Step++;
    }

    void OnDestroy()
    {
        Debug.LogError("Restart Destroy " + Time.frameCount);
    }
}
