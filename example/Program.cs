/*
 * Runs the module in a console as a game would: it starts the module, loads a role, puts the role,
 * audio and animation agent components on it and calls them by name, then prints what each call
 * changed. Each wait plays 0.25 s frames with Time.Frame and polls a flag or an ActionOperation
 * status until the callback or action is done. The order matters because every later call needs
 * the role that Load returns.
 */
using System;
using AgentSystem;
using AgentSystemAction;
using HDAvatarEditer;
using Tomato.Modularity;
using UnityEngine;
using VLResFactory;

namespace Example
{
    /// <summary>
    /// Does the hosts' part: the module host starts the module, the custom-type host loads a role,
    /// the agent host puts the agent components on it, and the calls are those of a game's script.
    /// Arguments: [buildParam [audioResId [animResId]]]; resources are read from StreamingAssets/Res.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Seconds per frame in every wait loop, so a 1 s clip or a 1 s volume ramp takes four
        /// frames.
        /// </summary>
        const float FrameTime = 0.25f;

        static void Main(string[] args)
        {
            // Arguments fill in by position, so a single argument replaces only the build
            // parameter.
            string buildParam = args.Length > 0 ? args[0] : "PlaceholderRole";
            string audioResId = args.Length > 1 ? args[1] : "6991e155-fcdd-48cf-b84c-4253566ce649";
            string animResId = args.Length > 2 ? args[2] : "28cf7cf3-cae8-4e30-ae12-c8fdc799d5b5";
            HDAvatarPlugin.HDAvatarPlugin plugin = HDAvatarPlugin.HDAvatarPlugin.instance;

            object initResult = null;
            // The listener is added before Initialize so the finished message is not missed, and
            // the loop below ends only once it has received a non-null result.
            MessageHelper.AddListener("HDAvatarPlugin_InitModuleFinished", result => initResult = result);
            plugin.Initialize(null);
            while (initResult == null)
            {
                Time.Frame(FrameTime);
            }
            Console.WriteLine("Init module: " + initResult);

            bool? loaded = null;
            float progress = 0f;
            GameObject role = null;
            // Both callbacks write locals that the loop polls; loaded stays null until the finish
            // callback runs, and role is used only when that callback reports true.
            plugin.Load(buildParam, (isSuccess, obj) => { loaded = isSuccess; role = obj; }, value => progress = value, new object[] { true, 1, false });
            while (loaded == null)
            {
                Time.Frame(FrameTime);
            }
            Console.WriteLine($"Load {buildParam}: {loaded}, progress {progress}, build param {plugin.GetBuildParam(role)}");
            if (loaded != true)
            {
                return;
            }

            // Each later CallFunction is sent by method name to these components, so they must all
            // be added before the calls.
            var agent = new Agent(role);
            agent.AddComponent("AgentSystemExtension.AgentComponent_Role, AgentSystemExtension");
            agent.AddComponent("AgentSystemExtension.AgentComponent_RoleAudio, AgentSystemExtension");
            agent.AddComponent("AgentSystemExtension.AgentComponent_RoleAnimation, AgentSystemExtension");
            Character character = role.GetComponent<Character>();
            agent.CallFunction("AddPlugin", "0baa0dda-af2f-40b1-8a0c-56ec1ccc6e42");
            Console.WriteLine("Slots changed: " + character.Slots.Count);
            agent.CallFunction("AddProp", new GameObject("PlaceholderProp"), "RightHand", new Vector3(0, 0.1f, 0), new Vector3(0, 90, 0), new Vector3(1, 1, 1));
            Console.WriteLine("Props after AddProp: " + string.Join(", ", character.Props.Keys));
            agent.CallFunction("RemoveProp", "PlaceholderProp");
            Console.WriteLine("Props after RemoveProp: " + character.Props.Count);

            // The loop stops as soon as the action leaves Running or the source stops playing, and
            // the elapsed time is counted in whole 0.25 s frames.
            var play = (ActionOperation)agent.CallFunction("PlayAudio", audioResId, false);
            AudioSource audio = role.GetComponent<AudioSource>();
            float started = Time.time;
            while (play.Status == ActionStatus.Running && audio.isPlaying)
            {
                Time.Frame(FrameTime);
            }
            Console.WriteLine($"PlayAudio {audioResId}: {(audio.clip == null ? "not found" : audio.clip.length + " s clip")}, {play.Status} after {Time.time - started} s");
            // The tests show that the second argument is the ramp time in seconds, so this fades
            // to 0.5 over four frames.
            var fade = (ActionOperation)agent.CallFunction("SetVolume", 0.5f, 1f);
            while (fade.Status == ActionStatus.Running)
            {
                Time.Frame(FrameTime);
            }
            Console.WriteLine("Volume after SetVolume(0.5, 1 s): " + audio.volume);

            agent.CallFunction("PlayAnimation", animResId);
            AnimationClip clip = null;
            // The check right after LoadRes assumes the callback has already run, so a clip that
            // arrives later is reported as not found.
            ResFactory.Instance.LoadRes(LoaderResType.Animation, animResId, data => clip = data.Get() as AnimationClip);
            if (clip == null)
            {
                Console.WriteLine($"Animation {animResId}: not found");
                return;
            }
            // Half the clip's length gives the face layer a normalized time of 0.5, just as the
            // tests' 1.5 s of a 2 s clip gives 0.75.
            agent.CallFunction("SampleMorphAnimationClip", clip, clip.length / 2);
            Animator animator = role.GetComponent<Animator>();
            // Layer 0 is the body layer that PlayAnimation drives, and layer 1 is the face layer
            // that the morph calls drive.
            for (int layer = 0; layer < 2; layer++)
            {
                AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(layer);
                Console.WriteLine($"Layer {layer}: {(clips.Length > 0 ? clips[0].clip.name : "none")} at normalized time {animator.GetCurrentAnimatorStateInfo(layer).normalizedTime}");
            }
        }
    }
}
