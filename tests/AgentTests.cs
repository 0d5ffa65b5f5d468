/*
 * Tests the AgentSystemExtension role, audio and animation components the way a script drives
 * them, through Agent.CallFunction on roles from ModuleTests.LoadRole. Resources are written as
 * files into a fresh temporary folder for each test instance and loaded through ResFactory. Time
 * moves only through Time.Frame calls, so each check follows a known number of seconds and reads
 * the ActionOperation status, the AudioSource or the Animator layers.
 */
using System.IO;
using System.Text;
using AgentSystem;
using AgentSystemAction;
using HDAvatarEditer;
using UnityEngine;
using VLResFactory;
using Xunit;

namespace Tests
{
    public class AgentTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so every test starts with its own empty
        /// resource folder, and any resId it did not write loads as missing.
        /// </summary>
        public AgentTests()
        {
            ResFactory.Instance.Folder = Directory.CreateTempSubdirectory().FullName;
        }

        /// <summary>An agent on obj with the named component of AgentSystemExtension, as the agent host makes it.</summary>
        private static Agent AgentWith(GameObject obj, string component)
        {
            var agent = new Agent(obj);
            // Joins the parts into an assembly-qualified name such as
            // "AgentSystemExtension.AgentComponent_Role, AgentSystemExtension".
            agent.AddComponent("AgentSystemExtension." + component + ", AgentSystemExtension");
            return agent;
        }

        /// <summary>Writes a silent 8 kHz, 8-bit mono WAV resource.</summary>
        private static void WriteWav(string resId, float seconds)
        {
            // One byte per sample at 8000 samples per second, so the data size in bytes is seconds
            // times 8000, giving 8000 bytes for 1 s and 4000 for 0.5 s.
            int size = (int)(seconds * 8000);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(ResFactory.Instance.Folder, resId + ".wav"))))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: 4 bytes of "WAVE", the 8-byte
                // header and 16 bytes of the fmt chunk, and the 8-byte data header, for 36 bytes,
                // plus the data.
                writer.Write(36 + size);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes long and holds format 1 (PCM) and one channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                // Byte rate is 8000 samples times 1 channel times 1 byte, and the loader divides
                // the data size by it, so 8000 bytes give a 1 s clip.
                writer.Write(8000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(size);
                // Only the clip's name and length are checked, so the sample bytes are left as
                // zeros.
                writer.Write(new byte[size]);
            }
        }

        private static void WriteAnim(string resId, string clipName, float seconds)
        {
            // Writes only m_Name and m_StopTime, the two fields the loader reads. Every call
            // passes whole seconds, so no culture-dependent decimal separator ever appears in
            // m_StopTime.
            File.WriteAllText(Path.Combine(ResFactory.Instance.Folder, resId + ".anim"),
                "%YAML 1.1\n--- !u!74 &7400000\nAnimationClip:\n  m_Name: " + clipName
                + "\n  m_AnimationClipSettings:\n    m_StartTime: 0\n    m_StopTime: " + seconds + "\n");
        }

        private static T Load<T>(LoaderResType resType, string resId) where T : class
        {
            T asset = null;
            // Returns null when the resId has no file or the asset is not a T, and it relies on
            // LoadRes calling back before it returns.
            ResFactory.Instance.LoadRes(resType, resId, data => asset = data.Get() as T);
            return asset;
        }

        [Fact]
        public void AddPluginChangesTheSlotToThePrefab()
        {
            CharacterBase role = ModuleTests.LoadRole("Hero");
            AgentWith(role.gameObject, "AgentComponent_Role").CallFunction("AddPlugin", "hat-guid");

            ResId slot = Assert.Single(role.Slots);
            // One AddPlugin call is expected to add exactly one slot, which keeps the given id and
            // has the type PrefabAsset.
            Assert.Equal(("hat-guid", "PrefabAsset"), (slot.Id, slot.Type));
        }

        [Fact]
        public void AddPropPutsThePropOnTheBoneAndRemovePropTakesItOff()
        {
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_Role");
            var sword = new GameObject("sword");
            agent.CallFunction("AddProp", sword, "hand_R", new Vector3(1, 2, 3), new Vector3(0, 90, 0), new Vector3(2, 2, 2));

            // Props are keyed by the prop object's name, so RemoveProp with that same name takes
            // the prop off.
            var prop = role.Props["sword"];
            Assert.Equal((sword, "hand_R"), (prop.prop, prop.boneName));
            Assert.Equal((new Vector3(1, 2, 3), new Vector3(0, 90, 0), new Vector3(2, 2, 2)), (prop.position, prop.rotation, prop.scale));

            agent.CallFunction("RemoveProp", "sword");
            Assert.Empty(role.Props);
        }

        [Fact]
        public void RoleCallsOnAnObjectWithNoCharacterChangeNothing()
        {
            var obj = new GameObject("plain");
            Agent agent = AgentWith(obj, "AgentComponent_Role");
            agent.CallFunction("AddPlugin", "hat-guid");
            agent.CallFunction("AddProp", new GameObject("sword"), "hand_R", new Vector3(), new Vector3(), new Vector3());
            agent.CallFunction("RemoveProp", "sword");
            // The test passes if none of the three calls throws and no Character is added to the
            // object.
            Assert.Null(obj.GetComponent<Character>());
        }

        [Fact]
        public void PlayAudioPlaysTheWavUntilItsLengthHasPassed()
        {
            WriteWav("voice", 1f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            var operation = (ActionOperation)AgentWith(role.gameObject, "AgentComponent_RoleAudio").CallFunction("PlayAudio", "voice", false);
            AudioSource source = role.gameObject.GetComponent<AudioSource>();
            // The clip is already set when PlayAudio returns, named after its resId and 1 s long.
            Assert.Equal(("voice", 1f), (source.clip.name, source.clip.length));
            Assert.True(source.isPlaying);

            // After 0.5 s the clip is still under its 1 s length. After the second frame exactly 1
            // s has passed, which is not under the length, so the source stops and the action
            // finishes on that frame.
            Time.Frame(0.5f);
            Assert.Equal(ActionStatus.Running, operation.Status);
            Time.Frame(0.5f);
            Assert.Equal(ActionStatus.Finished, operation.Status);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void LoopingAudioPlaysUntilStopAudio()
        {
            WriteWav("voice", 1f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_RoleAudio");
            var operation = (ActionOperation)agent.CallFunction("PlayAudio", "voice", true);
            // Four frames of 0.5 s come to 2 s, twice the clip's length, and a looping source
            // still plays and the action keeps running.
            for (int frame = 0; frame < 4; frame++)
            {
                Time.Frame(0.5f);
            }
            AudioSource source = role.gameObject.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal(ActionStatus.Running, operation.Status);

            agent.CallFunction("StopAudio");
            Assert.False(source.isPlaying);
            Assert.Equal(ActionStatus.Stopped, operation.Status);
        }

        [Fact]
        public void PlayAudioClipAfterPlayAudioPlaysTheNewClip()
        {
            WriteWav("voice", 1f);
            WriteWav("bell", 0.5f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_RoleAudio");
            agent.CallFunction("PlayAudio", "voice", false);
            AudioClip bell = Load<AudioClip>(LoaderResType.Audio, "bell");
            // PlayAudioClip while PlayAudio's clip is still playing must replace that clip with
            // the given one.
            agent.CallFunction("PlayAudioClip", bell, false);

            Assert.Same(bell, role.gameObject.GetComponent<AudioSource>().clip);
        }

        [Fact]
        public void PlayAudioOfAnUnknownResIdPlaysNothing()
        {
            CharacterBase role = ModuleTests.LoadRole("Hero");
            // No file named "missing" exists in this test's fresh folder, so no clip is set and
            // nothing plays.
            AgentWith(role.gameObject, "AgentComponent_RoleAudio").CallFunction("PlayAudio", "missing", false);
            AudioSource source = role.gameObject.GetComponent<AudioSource>();
            Assert.Null(source.clip);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void SetVolumeSetsAtOnceOrRampsToTheTarget()
        {
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_RoleAudio");
            // A duration of 0 sets the volume at once, with no frame played.
            agent.CallFunction("SetVolume", 1f, 0f);
            AudioSource source = role.gameObject.GetComponent<AudioSource>();
            Assert.Equal(1f, source.volume);

            var operation = (ActionOperation)agent.CallFunction("SetVolume", 0.2f, 2f);
            // The ramp is linear from 1 to 0.2 over 2 s, so after 0.5 s the volume is 1 − 0.8 ×
            // 0.25 = 0.8; the tolerance allows for float rounding.
            Time.Frame(0.5f);
            Assert.Equal(0.8f, source.volume, 0.0001f);
            // Three more frames bring the total to 2 s, the end of the ramp, where the volume is
            // exactly 0.2 and the action reports Finished.
            for (int frame = 0; frame < 3; frame++)
            {
                Time.Frame(0.5f);
            }
            Assert.Equal(0.2f, source.volume);
            Assert.Equal(ActionStatus.Finished, operation.Status);
        }

        [Fact]
        public void PlayAnimationPlaysTheClipOnTheBodyLayerFromTheStart()
        {
            WriteAnim("wave-id", "Wave", 2f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            AgentWith(role.gameObject, "AgentComponent_RoleAnimation").CallFunction("PlayAnimation", "wave-id");

            Animator animator = role.gameObject.GetComponent<Animator>();
            // The role's controller is wrapped in an override controller so that "Wave" plays in
            // place of the body layer's placeholder clip, starting at normalized time 0.
            Assert.IsType<AnimatorOverrideController>(animator.runtimeAnimatorController);
            Assert.Equal("Wave", Assert.Single(animator.GetCurrentAnimatorClipInfo(0)).clip.name);
            Assert.Equal(0f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

            // A role without an Animator is left alone.
            AgentWith(new GameObject("NoAnimator"), "AgentComponent_RoleAnimation").CallFunction("PlayAnimation", "wave-id");
        }

        [Fact]
        public void MorphAnimationPlaysOnTheFaceLayerAndLeavesTheBody()
        {
            WriteAnim("wave-id", "Wave", 2f);
            WriteAnim("smile-id", "Smile", 1f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_RoleAnimation");
            agent.CallFunction("PlayAnimation", "wave-id");
            agent.CallFunction("PlayMorphAnimation", "smile-id");

            Animator animator = role.gameObject.GetComponent<Animator>();
            // The morph clip goes to layer 1 and leaves layer 0 playing "Wave", so the two layers
            // are controlled separately.
            Assert.Equal("Smile", Assert.Single(animator.GetCurrentAnimatorClipInfo(1)).clip.name);
            Assert.Equal("Wave", Assert.Single(animator.GetCurrentAnimatorClipInfo(0)).clip.name);
        }

        [Fact]
        public void SampleAnimationClipsStandAtTheirShareOfTheClip()
        {
            WriteAnim("wave-id", "Wave", 2f);
            CharacterBase role = ModuleTests.LoadRole("Hero");
            Agent agent = AgentWith(role.gameObject, "AgentComponent_RoleAnimation");
            AnimationClip wave = Load<AnimationClip>(LoaderResType.Animation, "wave-id");
            agent.CallFunction("SampleAnimationClip", wave, 1f);
            agent.CallFunction("SampleMorphAnimationClip", wave, 1.5f);

            Animator animator = role.gameObject.GetComponent<Animator>();
            // Normalized time is the sample time over the clip's 2 s length: 1 s gives 0.5 on the
            // body layer and 1.5 s gives 0.75 on the face layer, which plays the same clip object.
            Assert.Equal(0.5f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            Assert.Equal(0.75f, animator.GetCurrentAnimatorStateInfo(1).normalizedTime);
            Assert.Same(wave, Assert.Single(animator.GetCurrentAnimatorClipInfo(1)).clip);
        }
    }
}
