/*
 * Exposes audio playback, stop and volume fades on the owner's agent object to the agent system,
 * forwarding to a RoleAudioActions created the first time the agent object is available. Methods
 * that start an action return its ActionOperation, or null when the agent object is missing.
 */
using AgentAttributeInCSharp;
using AgentSystem;
using AgentSystemAction;
using UnityEngine;

namespace AgentSystemExtension
{
    internal class AgentComponent_RoleAudio : AgentComponentBase
    {
        private IAudioActions _actions = null;
        private IAudioActions m_Actions
        {
            get
            {
                // Built once and cached; until Owner and its agent object exist the getter returns
                // null and nothing is created.
                if (_actions == null && Owner != null && Owner.agentObj != null)
                {
                    _actions = new RoleAudioActions(Owner.agentObj);
                }
                return _actions;
            }
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public ActionOperation PlayAudio(string resId, bool isLoop)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Audio agent obj not find");
                return null;
            }

            // Returns the operation of the shared play action, so a later PlayAudio or
            // PlayAudioClip reuses the same action instance.
            return m_Actions?.PlayAudio(resId, isLoop);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public ActionOperation PlayAudioClip(AudioClip clip, bool isLoop)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Audio agent obj not find");
                return null;
            }

            return m_Actions?.PlayAudioClip(clip, isLoop);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void StopAudio()
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Audio agent obj not find");
                return ;
            }
            m_Actions?.StopAudio();
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public ActionOperation SetVolume(float volume, float time)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Audio agent obj not find");
                return null;
            }

            // time is the fade length in seconds; zero sets the volume at once.
            return m_Actions?.SetVolume(volume, time);
        }
    }
}
