/*
 * Holds one clip request: the loaded clip, its name, play duration, loop flag, channel and
 * resource type; Clear drops only the clip.
 */
using UnityEngine;

using Engine.Resource;

namespace Engine.Audio
{

    public class AudioInfo
    {
      
        public AudioClip clip;

        public string name;

        public float duration;

        public bool loop;

        public int channel;

        public EResType resType;

      
        public void Clear()
        {
            clip = null;
        }
    }
}
