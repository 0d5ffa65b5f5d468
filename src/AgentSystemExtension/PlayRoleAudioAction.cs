/*
 * Plays one sound on the owner's AudioSource as an asynchronous action that finishes when the
 * sound stops by itself. OnStart reads Param, preferring a resource id (resolved and loaded
 * through ResFactory before playing) over a direct clip. OnUpdate watches the source to mark the
 * action finished, and OnStop halts playback.
 */
using AgentSystemAction;
using UnityEngine;
using HDAvatarEditer;
using VLResFactory;

namespace AgentSystemExtension
{
    internal class PlayRoleAudioAction : GOAsyncActionBase
    {
        public class Param : ParamBase
        {
            public string resId;
            public AudioClip clip;
            public bool isLoop;
        }

        private Param m_Param => GetParam<Param>();

        AudioSource m_Audio;
        /// <summary>
        /// True from the moment playback begins until OnUpdate sees it end; it keeps the action
        /// from finishing while a clip is still loading.
        /// </summary>
        protected bool _lastPlayState = false;

        public PlayRoleAudioAction(GameObject owner) : base(owner)
        {
            m_Audio = owner.GetComponentInChildren<AudioSource>();
            if (m_Audio == null)
            {
                m_Audio = owner.AddComponent<AudioSource>();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // A non-empty resId wins even when a clip is also set; with neither, nothing plays.
            if (!string.IsNullOrEmpty(m_Param.resId))
            {
                PlayAudio(m_Param.resId, m_Param.isLoop);
            }
            else if (m_Param.clip != null)
            {
                PlayAudioClip(m_Param.clip, m_Param.isLoop);
            }
        }

        private void PlayAudioClip(AudioClip clip, bool isLoop)
        {
            m_Audio.clip = clip;
            m_Audio.loop = isLoop;
            m_Audio.Play();
            _lastPlayState = true;
        }

        private void PlayAudio(string resId, bool isLoop)
        {
            // Playback happens only in the load callback, so it starts whenever loading completes;
            // a null clip logs a warning and leaves the action running.
            VLResFactory.ResFactory.Instance.GetAssetFile(resId, (DownloadData x) => {
                VLResFactory.ResFactory.Instance.LoadRes(LoaderResType.Audio, resId, (baseData) =>
                {
                    AudioClip audioClip = baseData.Get() as AudioClip;
                    if (audioClip == null)
                    {
                        Debug.LogWarning("return Audio Source is unvalird: res:" + resId);
                    }
                    else
                    {
                        PlayAudioClip(audioClip, isLoop);
                    }
                });
            }, null);
        }

        protected override void OnUpdate(float DeltaTime)
        {
            base.OnUpdate(DeltaTime);
            if (m_Audio != null)
            {
                // A looping clip keeps isPlaying true, so looping playback ends only through Stop.
                if (_lastPlayState && !m_Audio.isPlaying)
                {
                    _lastPlayState = false;
                    Status = ActionStatus.Finished;
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (m_Audio != null && m_Audio.isPlaying)
            {
                m_Audio.Stop();
            }
        }
    }
}
