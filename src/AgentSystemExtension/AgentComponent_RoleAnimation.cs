/*
 * Lets the agent system play or sample body and facial (morph) animation on the owner's agent
 * object, delegating to a RoleAnimationActions created on demand. Each public method checks that
 * the agent object exists and then calls through the lazily built action object, skipping the call
 * when none could be built. Building is retried on every access until an Animator appears under
 * the agent object, and the first object built is cached from then on.
 */
using AgentAttributeInCSharp;
using AgentSystem;
using HDAvatarEditer;
using UnityEngine;

namespace AgentSystemExtension
{
    internal class AgentComponent_RoleAnimation : AgentComponentBase
    {
        /// <summary>
        /// Cached once built and never replaced, even if the agent object later changes.
        /// </summary>
        private IRoleAnimationAction _actions = null;
        private IRoleAnimationAction m_Actions
        {
            get
            {
                if (_actions == null && Owner != null && Owner.agentObj != null)
                {
                    // Without an Animator nothing is cached: the Character lookup below only
                    // decides whether to log, and the getter returns null either way.
                    if (Owner.agentObj.GetComponentInChildren<Animator>() == null)
                    {
                        var character = Owner.agentObj?.GetComponent<Character>();
                        if (character == null)
                        {
                            Debug.Log("Character not find");
                            return null;
                        }
                    }
                    else
                    {
                        // Created only when an Animator exists; RoleAnimationActions itself still
                        // needs a Character on the agent object to pick that Animator up.
                        _actions = new RoleAnimationActions(Owner.agentObj);
                    }
                }
                return _actions;
            }
        }

        /// <summary>
        /// The play and sample methods below do nothing while the owner has no Animator.
        /// </summary>
        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void PlayAnimationClip(AnimationClip clip)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            // m_Actions can still be null here, so the null-conditional operator skips the call.
            m_Actions?.PlayAnimationClip(clip);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void PlayAnimation(string resId)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            m_Actions?.PlayAnimation(resId);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void PlayMorphAnimation(string resId)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            m_Actions?.PlayMorphAnimation(resId);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void PlayMorphAnimationClip(AnimationClip clip)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            // Uses the clip overload of PlayMorphAnimation, which targets the face layer rather
            // than the body layer.
            m_Actions?.PlayMorphAnimation(clip);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void SampleAnimationClip(AnimationClip clip, float time)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            // time is in seconds into the clip; the action converts it to a normalized position by
            // dividing by the clip length.
            m_Actions?.SampleAnimationClip(clip, time);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        public void SampleMorphAnimationClip(AnimationClip clip, float time)
        {
            if (Owner.agentObj == null)
            {
                Debug.Log("Animation agent obj not find");
                return;
            }
            m_Actions?.SampleMorphAnimationClip(clip, time);
        }

    }
}
