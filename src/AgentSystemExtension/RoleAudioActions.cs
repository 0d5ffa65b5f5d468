/*
 * Implements the audio interface on top of two reusable actions obtained from
 * AgentSystemAction.Common for the owner, one for playback and one for volume changes. Each call
 * writes the action's Param and then calls Play or Stop, returning the resulting operation. Param
 * must be set before Play so that OnStart sees the new values.
 */
using AgentSystemAction;
using UnityEngine;

namespace AgentSystemExtension
{
    internal interface IAudioActions
    {
        ActionOperation PlayAudio(string resId, bool isLoop);
        ActionOperation PlayAudioClip(AudioClip clip, bool isLoop);
        void StopAudio();
        ActionOperation SetVolume(float volume, float time);
    }
    internal class RoleAudioActions : BaseAction, IAudioActions
    {
        PlayRoleAudioAction _playAudio;
        PlayRoleAudioAction m_PlayAudio
        {
            get
            {
                if (_playAudio == null)
                {
                    // Fetched on first use and cached, so every playback call drives the same
                    // action instance.
                    _playAudio = AgentSystemAction.Common.GetAction<PlayRoleAudioAction>(Owner, true);
                }
                return _playAudio;
            }
        }

        AudioSetVolumeAction _audioVolume;
        AudioSetVolumeAction m_AudioVolume
        {
            get
            {
                if (_audioVolume == null)
                {
                    _audioVolume = AgentSystemAction.Common.GetAction<AudioSetVolumeAction>(Owner, true);
                }
                return _audioVolume;
            }
        }

        public RoleAudioActions(GameObject owner) : base(owner)
        {
        }
        public ActionOperation PlayAudio(string resId, bool isLoop)
        {
            // The clip field is left as it was; OnStart ignores it whenever resId is non-empty,
            // but an empty resId falls back to whatever clip was set before.
            m_PlayAudio.GetParam<PlayRoleAudioAction.Param>().resId = resId;
            m_PlayAudio.GetParam<PlayRoleAudioAction.Param>().isLoop = isLoop;
            return m_PlayAudio.Play();
        }

        public ActionOperation PlayAudioClip(AudioClip clip, bool isLoop)
        {
            // resId is cleared because OnStart checks it before the clip.
            m_PlayAudio.GetParam<PlayRoleAudioAction.Param>().resId = null;
            m_PlayAudio.GetParam<PlayRoleAudioAction.Param>().clip = clip;
            m_PlayAudio.GetParam<PlayRoleAudioAction.Param>().isLoop = isLoop;
            return m_PlayAudio.Play();
        }

        public void StopAudio()
        {
            m_PlayAudio.Stop();
        }

        public ActionOperation SetVolume(float volume, float time)
        {
            m_AudioVolume.GetParam<AudioSetVolumeAction.Param>().volume = volume;
            m_AudioVolume.GetParam<AudioSetVolumeAction.Param>().time= time;
            return m_AudioVolume.Play();
        }
    }
}
