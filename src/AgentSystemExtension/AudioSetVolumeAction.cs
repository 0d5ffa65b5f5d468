/*
 * Changes the volume of the owner's AudioSource as an asynchronous action, either at once or as a
 * linear fade run in a coroutine. Volume and duration come from Param, which must be filled before
 * the action starts.
 */
using AgentSystemAction;
using System.Collections;
using UnityEngine;

namespace AgentSystemExtension
{
    internal class AudioSetVolumeAction : GOAsyncActionBase
    {

        public AudioSetVolumeAction(GameObject owner) : base(owner)
        {
            if (m_Audio == null)
            {
                // Uses an AudioSource anywhere under the owner, adding one to the owner itself
                // when none exists.
                m_Audio = owner.GetComponentInChildren<AudioSource>();
                if (m_Audio == null)
                {
                    m_Audio = owner.AddComponent<AudioSource>();
                }
            }
        }

        public class Param : ParamBase
        {
            public float volume;
            public float time;
        }

        private Param m_Param => GetParam<Param>();

        private AudioSource m_Audio;
        protected override void OnStart()
        {
            base.OnStart();
            SetVolume(m_Audio, m_Param.volume, m_Param.time);
        }

        void SetVolume(AudioSource audioSource, float vol, float time)
        {
            if (audioSource == null)
            {
                Debug.LogError("SetVolume : AudioSource is null");
                return;
            }

            // Only an exact zero duration skips the fade; a negative duration enters the
            // coroutine, whose loop ends at once and sets the target.
            if (time == 0f)
            {
                audioSource.volume = vol;
            }
            else
            {
                RunActionCoroutine(SetVolumeC(audioSource, vol, time), true);
            }
        }

        IEnumerator SetVolumeC(AudioSource audioSource, float vol, float time)
        {
            float elapsed = 0;
            float curVol = audioSource.volume;
            float deltaVolume = vol - curVol;
            // Moves the volume by deltaVolume/time per second, clamped to 0..1: from 0.2 to 1.0
            // over 2 s is 0.4 per second, so a 0.1 s frame adds 0.04.
            while (time > elapsed)
            {
                yield return null;
                curVol += deltaVolume / time * Time.deltaTime;
                curVol = Mathf.Clamp(curVol, 0, 1);
                audioSource.volume = curVol;
                elapsed += Time.deltaTime;
            }
            // Lands exactly on the target, correcting drift from uneven frame times.
            audioSource.volume = vol;
        }
    }
}
