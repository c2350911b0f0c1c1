/*
 * Plays music and sound clips by name through a pool of AudioPlayer objects keyed by channel,
 * loading clips on demand through AssetSpawnManager. A play request first looks for a cached
 * AudioInfo in m_Unused; otherwise it records the request in m_Loadings and asks for the asset,
 * and PlayAudioCallback later matches the loaded clip to that entry by name and plays it. Stopping
 * or reusing a player that still holds a clip returns its AudioInfo to m_Unused, so the clip can
 * be replayed without loading, and UnloadUnused hands those clips back to AssetSpawnManager.
 * Pausing and resuming only change player volume.
 */
using UnityEngine;

using System;

using Engine.Resource;

namespace Engine.Audio
{

    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
      
        /// <summary>
        /// Switch read by the stop paths: when true, a held clip's info is returned to m_Unused and
        /// the player stopped in one step, and StopChannel and Stop(string) leave their loop
        /// without a second stop.
        /// </summary>
        public static bool Temp9_2 { get; set; } = true;

        /// <summary>
        /// AudioInfo entries whose clip is loaded but not on a player; Play and Preload search here
        /// by name before requesting a load, and UnloadUnused unspawns their clips.
        /// </summary>
        PList<AudioInfo> m_Unused = new PList<AudioInfo>();

        /// <summary>
        /// Requests waiting for their asset; both load callbacks match entries by name, so two
        /// pending entries with the same name are served one per callback, earliest added first.
        /// </summary>
        PList<AudioInfo> m_Loadings = new PList<AudioInfo>();

        /// <summary>
        /// Every player created by AddView, in creation order; all channel lookups take the first
        /// match.
        /// </summary>
        PList<AudioPlayer> m_ListAudio = new PList<AudioPlayer>();

        bool m_SoundOn = true;

        bool m_MusicOn = true;

        public bool SoundOn
        {
            get { return m_SoundOn; }
            set { m_SoundOn = value; }
        }
        public bool MusicOn
        {
            get { return m_MusicOn; }
            set { m_MusicOn = value; }
        }
      
        /// <summary>
        /// Stops everything, destroys each player's GameObject and empties m_ListAudio, then
        /// unloads cached clips. The removal loop always takes index 0 and runs at most as many
        /// times as the list had entries at the start.
        /// </summary>
        public override void Clear()
        {
            StopAll();
            if (m_ListAudio != null)
            {
                for (int i = m_ListAudio.Size; m_ListAudio.Size > 0 && i > 0; --i)
                {
                    if (m_ListAudio[0] != null && m_ListAudio[0].gameObject != null)
                    {
                        DestroyImmediate(m_ListAudio[0].gameObject);
                    }
                    m_ListAudio.RemoveAt(0);
                }
            }
            // Runs after the player list is emptied, so only the unspawning of m_Unused clips does
            // any work here.
            UnloadUnused();

        }
      
        /// <summary>
        /// Picks the player for a channel. For channel &gt;= 0 it takes the first player with
        /// exactly that channel, playing or not, so a new request replaces what that channel plays.
        /// For -1 it takes the first idle player with a negative channel; auto channels start at
        /// -2, so -1 never matches directly. Example: players on 0 and -2, with -2 idle; a request
        /// for -1 returns the -2 player, a request for 3 creates a new player on channel 3.
        /// </summary>
        AudioPlayer GetAvaliablePlayer(int channel = -1)
        {
            AudioPlayer audioPlayer = null;
            if (m_ListAudio != null)
            {
                for (int i = 0; i < m_ListAudio.Size; i++)
                {
                    var p = m_ListAudio[i];
                    if (p.GetChanel == channel)
                    {
                        audioPlayer = p;
                        break;
                    }
                    else if (!p.IsPlaying && channel < 0 && p.GetChanel < 0)
                    {
                        audioPlayer = p;
                        break;
                    }
                }
            }
            //未发现合适player，添加player
            if (audioPlayer != null)
            {
                // A reused player may still hold the clip it last played; its AudioInfo goes back
                // to m_Unused so that clip stays cached for later Play calls and is reached by
                // UnloadUnused.
                if (audioPlayer.Clip != null)
                {
                    m_Unused.Add(audioPlayer.Info);
                    if (Temp9_2)
                    {
                        audioPlayer.Stop();
                    }

                }
                return audioPlayer;
            }
            else
            {
                return AddView(channel);
            }
        }
       
        /// <summary>
        /// Creates a child GameObject under the manager with an AudioPlayer on it and registers it.
        /// A negative channel is replaced by a fresh one from AudioPlayer.GetNewChannel, so the
        /// first auto player is named Engine.Audio.AudioPlayer_Channel[-2]. On an exception it logs
        /// and returns whatever was built so far, which may be null or unregistered.
        /// </summary>
        AudioPlayer AddView(int chanel)
        {
            AudioPlayer audioPlayer = null;
            try
            {
                GameObject go = new GameObject();
                audioPlayer = go.AddComponent<AudioPlayer>();
                audioPlayer.Init(gameObject, chanel);
                go.name = string.Format("{0}_Channel[{1}]", typeof(AudioPlayer), audioPlayer.GetChanel);
                if (m_ListAudio == null)
                {
                    m_ListAudio = new PList<AudioPlayer>();
                }
                m_ListAudio.Add(audioPlayer);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return audioPlayer;
        }
        
        /// <summary>
        /// Load callback for Play: attaches the clip to the first pending entry with the handle's
        /// name, plays it on that entry's channel and removes the entry. A load that yields no
        /// AudioClip only logs, leaving the entry in m_Loadings.
        /// </summary>
        void PlayAudioCallback(ResHandle handle,object obj)
        {
            AudioClip clip = obj as AudioClip;
            if (clip == null)
            {
                Debug.LogWarning($"AndioManager::PlayAudioCallcack exception: Load Audio faild,Res = {handle.Name}");
                return;
            }

            if (m_Loadings == null)
            {
                Debug.LogError("PlayAudioCallback::m_Loadings is null");
                return;
            }

            bool played = false;
            try
            {
                for (int i = 0; i < m_Loadings.Size; i++)
                {
                    var info = m_Loadings[i];

                    if (info.name == handle.Name)
                    {
                       
                        info.clip = clip;
                        var ap = GetAvaliablePlayer(info.channel);
                        ap.Play(info);
                        played = true;
                        
                        m_Loadings.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (!played)
            {
                Debug.LogError("PlayAudioCallback Load a Clip but not play");
            }

            // While music is off, the channel stored under the PlayMusicChannel preference (0 if
            // unset) is muted after every completed load, sounds included.
            if (!MusicOn)
            {
                var chanel = PlayerPrefs.GetInt("PlayMusicChannel");
                PauseMusic(chanel);
            }
        }
       
        /// <summary>
        /// Load callback for Preload: moves the matching pending entry, now holding its clip, from
        /// m_Loadings to m_Unused, where the next Play with that name finds it without loading.
        /// </summary>
        void PreloadCallback(ResHandle handle,object obj)
        {
            AudioClip clip = obj as AudioClip;
            if (clip == null)
            {
                Debug.LogWarning("Preload Audio faild " + handle.Name);
                return;
            }
            try
            {
                if (m_Unused == null)
                {
                    m_Unused = new PList<AudioInfo>();
                }

                if (m_Loadings != null)
                {
                    for (int i = 0; i < m_Loadings.Size; i++)
                    {
                        var info = m_Loadings[i];
                        if (info.name == handle.Name)
                        {
                            info.clip = clip;
                            m_Loadings.RemoveAt(i);
                            m_Unused.Add(info);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        
        /// <summary>
        /// Does nothing while music is off; channel selects the player as described for
        /// GetAvaliablePlayer.
        /// </summary>
        public void PlayMusic(string clipName, bool loop, float duration, int channel)
        {
            if (!MusicOn)
                return;
            Play(clipName, loop, duration, EResType.Music, channel);
        }
      
        public void PlaySound(string clipName, bool loop, float duration, int channel)
        {
            if (!SoundOn)
                return;
            Play(clipName, loop, duration, EResType.Sound, channel);
        }
        
        /// <summary>
        /// Plays from cache when m_Unused has an entry with this name: the entry is refilled with
        /// the new settings, played and taken out of the cache. Otherwise a new entry is queued in
        /// m_Loadings and the asset is requested with PlayAudioCallback, which plays it once
        /// loaded.
        /// </summary>
        void Play(string clipName, bool loop, float duration, EResType resType,int channel = -1)
        {
            if (string.IsNullOrEmpty(clipName))
            {
                Debug.LogWarning("AudioManager::Play clipName is empty");
                return;
            }
            try
            {
                bool isNeedLoad = false;
                if (m_Unused != null)
                {
                    for (int i = 0; i < m_Unused.Size; i++)
                    {
                        if (clipName == m_Unused[i].name)
                        {
                            // If no player can be had because AddView failed, the loop still ends
                            // with isNeedLoad false, so the clip is requested through a load
                            // instead.
                            var p = GetAvaliablePlayer(channel);
                            if (p != null)
                            {
                                var info = m_Unused[i];
                                info.name = clipName;
                                info.loop = loop;
                                info.duration = duration;
                                info.channel = channel;
                                info.resType = resType;

                                p.Play(info);

                                m_Unused.RemoveAt(i);
                                // True here means the clip was played from cache, which skips the
                                // load below.
                                isNeedLoad = true;
                            }
                            break;
                        }
                    }
                }

                if (!isNeedLoad)
                {
                   
                    var info = new AudioInfo();
                    info.name = clipName;
                    info.loop = loop;
                    info.duration = duration;
                    info.channel = channel;
                    info.resType = resType;

                    if (m_Loadings == null)
                    {
                        m_Loadings = new PList<AudioInfo>();
                    }
                    m_Loadings.Add(info);
                    AssetSpawnManager.Instance.SpawnAsset(ResHandle.CreateResHandle(info.name, resType), PlayAudioCallback);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
      
        /// <summary>
        /// Acts on the first player with this non-negative channel. Its clip info, if any, returns
        /// to m_Unused; with Temp9_2 true the player is stopped only when it held a clip, otherwise
        /// it is always stopped.
        /// </summary>
        public void StopChannel(int chanel)
        {
            if (chanel < 0)
                return;
            if (m_ListAudio == null)
                return;

            for (int i = 0; i < m_ListAudio.Size; i++)
            {
                var p = m_ListAudio[i];
                if (p.GetChanel == chanel)
                {
                    if (p.Clip != null)
                    {
                        m_Unused.Add(p.Info);
                        if (Temp9_2)
                        {
                            p.Stop();
                        }

                    }
                    if (Temp9_2)
                        break;
                    p.Stop();
                    return;
                }
            }
           
        }
        /// <summary>
        /// Restores full volume on the first player of the channel; PauseMusic only muted it, so
        /// playback has kept running and is heard from its current position.
        /// </summary>
        public void RePlayMusic(int channel)
        {
            if (m_ListAudio == null)
                return;

            for (int i = 0; i < m_ListAudio.Size; i++)
            {
                var p = m_ListAudio[i];
                if (p == null)
                {
                    Debug.LogWarning("AudioPlayer player exist null ");
                    continue;
                }
                if (p.GetChanel == channel)
                {
                    p.RePlay();
                    return;
                }
            }
        }

        /// <summary>
        /// Mutes the first player on the channel; the AudioSource keeps playing, so the timed stop
        /// in AudioPlayer.Update still fires.
        /// </summary>
        public void PauseMusic(int channel)
        {
            if (m_ListAudio == null)
                return;

            for (int i = 0; i < m_ListAudio.Size; i++)
            {
                var p = m_ListAudio[i];
                if (p == null)
                {
                    Debug.LogWarning("AudioPlayer player exist null ");
                    continue;
                }
                if (p.GetChanel == channel)
                {
                    p.Pause();
                    return;
                }
            }
        }

        /// <summary>
        /// Restores volume on every player except those on the given channel, which is how sounds
        /// are told apart from the music channel.
        /// </summary>
        public void RePlaySound(int channel)
        {
            if (m_ListAudio == null)
                return;

            for (int i = 0; i < m_ListAudio.Size; i++)
            {
                var p = m_ListAudio[i];
                if (p == null)
                {
                    Debug.LogWarning("AudioPlayer player exist null ");
                    continue;
                }
                if (p.GetChanel != channel)
                {
                    p.RePlay();
                }
            }
        }

        /// <summary>
        /// Mutes every player not on the given channel. AudioPlayer.Play does not reset volume, so
        /// a muted player stays silent when reused until RePlaySound or RePlayMusic runs.
        /// </summary>
        public void PauseSound(int channel)
        {
            if (m_ListAudio == null)
                return;

            for (int i = 0; i < m_ListAudio.Size; i++)
            {
                var p = m_ListAudio[i];
                if (p == null)
                {
                    Debug.LogWarning("AudioPlayer player exist null ");
                    continue;
                }
                if (p.GetChanel != channel)
                {
                    p.Pause();
                    
                }
            }
        }
       
        /// <summary>
        /// Stops the first player whose current clip name equals audioPath and returns its info to
        /// m_Unused, following the same Temp9_2 rules as StopChannel.
        /// </summary>
        public void Stop(string audioPath)
        {
            if (m_ListAudio == null)
                return;
            try
            {
                for (int i = 0; i < m_ListAudio.Size; i++)
                {
                    if (m_ListAudio[i] != null && m_ListAudio[i].ClipName == audioPath)
                    {
                        if (m_ListAudio[i].Clip != null)
                        {
                            m_Unused.Add(m_ListAudio[i].Info);
                            if (Temp9_2)
                            {
                                m_ListAudio[i].Stop();
                            }
                        }
                        if (Temp9_2)
                            break;
                        m_ListAudio[i].Stop();

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
      
        /// <summary>
        /// Returns the info of every player holding a clip to m_Unused. With Temp9_2 true those
        /// players are stopped; with it false, only players still playing are stopped.
        /// </summary>
        public void StopAll()
        {
            if (m_ListAudio == null)
                return;
            try
            {
                for (int i = 0; i < m_ListAudio.Size; i++)
                {
                    if (m_Unused == null)
                    {
                        m_Unused = new PList<AudioInfo>();
                    }
                    if (m_ListAudio[i].Clip != null)
                    {
                        m_Unused.Add(m_ListAudio[i].Info);
                        if (Temp9_2)
                        {
                            m_ListAudio[i].Stop();
                        }
                    }
                    if (Temp9_2)
                        continue;
                    if (m_ListAudio[i].IsPlaying)
                        m_ListAudio[i].Stop();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        }
       
        /// <summary>
        /// True when any player is currently playing a clip with this name; a clip that ended or
        /// was cut by its timer counts as not playing.
        /// </summary>
        public bool IsPlaying(string audioPath)
        {
            if (m_ListAudio != null)
            {
                for (int i = 0; i < m_ListAudio.Size; i++)
                {
                    var a = m_ListAudio[i];
                    if(a.IsPlay(audioPath))
                        return true;
                }
            }
            return false;
        }
     
        /// <summary>
        /// True while a request with this name waits in m_Loadings, whether it came from Play or
        /// Preload.
        /// </summary>
        public bool IsLoading(string name)
        {
            if (m_Loadings == null)
                return false;
            bool loading = false;
            for (int i = 0; i < m_Loadings.Size; i++)
            {
                if (m_Loadings[i].name == name)
                {
                    loading = true;
                    break;
                }
            }
            return loading;
        }
       
        /// <summary>
        /// Unlike PreloadSound, this runs even when the matching switch is off.
        /// </summary>
        public void PreloadMusic(string clipName)
        {
            Preload(clipName, EResType.Music);
        }
       
        public void PreloadSound(string clipName)
        {
            if (!SoundOn)
                return;
            Preload(clipName, EResType.Sound);
        }
      
        /// <summary>
        /// Requests the clip only if it is neither cached in m_Unused nor already pending, so
        /// repeated preloads cause a single load. The pending entry carries just the name; Play
        /// fills in channel, loop and duration when it takes the cached entry.
        /// </summary>
        void Preload(string clipName, EResType resType)
        {

            try
            {
                bool isNeedLoad = false;
                if (m_Unused != null)
                {
                    for (int i = 0; i < m_Unused.Size; i++)
                    {
                        if (clipName == m_Unused[i].name)
                        {
                            isNeedLoad = true;
                            break;
                        }
                    }
                }
                if (!isNeedLoad)
                {
                    isNeedLoad = IsLoading(clipName);
                }

                if (!isNeedLoad)
                {
                    
                    var info = new AudioInfo();
                    info.name = clipName;
                    
                    m_Loadings.Add(info);
                    AssetSpawnManager.Instance.SpawnAsset(ResHandle.CreateResHandle(clipName, resType), PreloadCallback);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        
        /// <summary>
        /// Walks players from the end and, for each idle one still holding a clip, returns its info
        /// to m_Unused and stops it; then unspawns the clip of every cached entry and releases the
        /// cache. Players that are still playing keep their clips.
        /// </summary>
        public void UnloadUnused()
        {
            for (int i = m_ListAudio.Size - 1; i >= 0; --i)
            {
                if (!m_ListAudio[i].IsPlaying)
                {
                    if (m_ListAudio[i].Clip != null)
                    {
                        m_Unused.Add(m_ListAudio[i].Info);
                        if (Temp9_2)
                        {
                            m_ListAudio[i].Stop();
                        }
                    }
                    if (Temp9_2)
                        continue;
                    m_ListAudio[i].Stop();
                }
            }
            

            if (m_Unused == null)
                return;

            try
            {

                for (int i = 0; i < m_Unused.Size; i++)
                {
                    AssetSpawnManager.Instance.UnspawnAsset(m_Unused[i].clip);
                }
                m_Unused.Release();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

    }

}
