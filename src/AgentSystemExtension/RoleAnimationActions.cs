/*
 * Drives body and facial animation on a role by swapping clips into an AnimatorOverrideController
 * and playing fixed states: body clips go to state "Body" on layer 0, facial (morph) clips to
 * state "Face" on layer 1. Resource-id variants fetch and load the clip through ResFactory and
 * then use the clip variants. Sample variants jump to a time and force an immediate pose
 * evaluation. The Animator is looked up only when the owner has a Character, so without one each
 * call that reaches PlayState logs and returns.
 */
using AgentSystemAction;
using UnityEngine;
using HDAvatarEditer;
using VLResFactory;

namespace AgentSystemExtension
{
    public interface IRoleAnimationAction
    {
        void PlayMorphAnimation(AnimationClip clip);
        void PlayMorphAnimation(string resId);
        void PlayAnimationClip(AnimationClip clip);
        void PlayAnimation(string resId);
        void SampleAnimationClip(AnimationClip clip, float time);
        void SampleMorphAnimationClip(AnimationClip clip, float time);
    }
    internal class RoleAnimationActions : BaseAction, IRoleAnimationAction
    {
        protected Character character;
        private AnimatorOverrideController ovController;
        private Animator m_Animator;
        private AnimationClip faceAnim;
        private AnimationClip bodyAnim;
        public RoleAnimationActions(GameObject owner) : base(owner)
        {
            character = Owner?.GetComponent<Character>();
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }
            else
            {
                m_Animator = Owner?.GetComponentInChildren<Animator>();
            }
        }

        public void PlayAnimation(string resId)
        {
            VLResFactory.ResFactory.Instance.GetAssetFile(resId, x => {
                VLResFactory.ResFactory.Instance.LoadRes(LoaderResType.Animation, resId, (baseData) =>
                {
                    // The loaded asset is cast with as, so a result that is not a clip reaches
                    // PlayAnimationClip as null.
                    var animationClip = baseData.Get() as AnimationClip;
                    PlayAnimationClip(animationClip);
                });
            }, null);
        }

        public void PlayAnimationClip(AnimationClip clip)
        {
            bodyAnim = clip;
            PlayState("Body", 0, clip, 0f);
        }

        public void PlayMorphAnimation(string resId)
        {
            VLResFactory.ResFactory.Instance.GetAssetFile(resId, x => {
                VLResFactory.ResFactory.Instance.LoadRes(LoaderResType.Animation, resId, (baseData) =>
                {
                    var animationClip = baseData.Get() as AnimationClip;
                    // Unlike the body variant, this checks the Character before playing the loaded
                    // clip.
                    if (character == null)
                    {
                        Debug.Log("Character not find");
                        return;
                    }
                    else
                    {
                        PlayMorphAnimation(animationClip);
                    }
                });
            }, null);
        }

        public void SampleAnimationClip(AnimationClip clip, float time)
        {
            bodyAnim = clip;
            // Converts seconds to Animator normalized time: time 1.5 on a 3 s clip gives 0.5.
            PlayState("Body", 0, clip, time / clip.length);
            // Update(0f) evaluates the new pose without advancing time, so the sampled frame is
            // applied now rather than on the next frame.
            m_Animator?.Update(0f);
        }

        public void PlayMorphAnimation(AnimationClip clip)
        {
            faceAnim = clip;
            PlayState("Face", 1, clip, 0f);
        }

        public void SampleMorphAnimationClip(AnimationClip clip, float time)
        {
            faceAnim = clip;
            PlayState("Face", 1, clip, time / clip.length);
            m_Animator?.Update(0f);
        }

        /// <summary>
        /// Puts clip in place of the placeholder clip of that state and plays the state on layer at
        /// normalizedTime. The Animator's controller is wrapped in ovController on first use.
        /// </summary>
        private void PlayState(string state, int layer, AnimationClip clip, float normalizedTime)
        {
            if (m_Animator == null)
            {
                Debug.Log("Character not find");
                return;
            }
            if (ovController == null)
            {
                // Wraps the current controller once so clips can be replaced at runtime; later
                // calls reuse the same override.
                ovController = new AnimatorOverrideController(m_Animator.runtimeAnimatorController);
                m_Animator.runtimeAnimatorController = ovController;
            }
            // The indexer is keyed by the original clip's name, so the controller's placeholder
            // clip must carry the same name as the state.
            ovController[state] = clip;
            m_Animator.Play(state, layer, normalizedTime);
        }
    }
}
