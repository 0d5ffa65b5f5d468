/*
 * Tests for the HDAvatarPlugin singleton's Load, Initialize and GetBuildParam, run against a
 * harness where Time.Frame plays a frame and Application fields can be set. Callbacks and
 * broadcasts arrive only after a frame, so each test asserts before and after Time.Frame. The
 * tests share the static Module, HDModuleHandle and Application settings, which is why the
 * assembly attribute turns off parallel test runs.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using HDAvatarEditer;
using Tomato.Modularity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ModuleTests
    {
        /// <summary>
        /// Every value is a JSON string, even the numeric ones; the Initialize test shows how they
        /// are parsed, e.g. "3" becomes Lod 3 and "1" becomes Pipline 1.
        /// </summary>
        private const string Config = "{\"ResourePip\":\"1\",\"NdrEnv\":\"2\",\"StrUserName\":\"player\",\"StrPaswd\":\"secret\","
            + "\"Styles\":[\"casual\"],\"Lod\":\"3\",\"IsDebugRoleTime\":\"False\",\"IsCheckResouceUpdate\":\"true\"}";
        /// <summary>
        /// One shared instance for every test, so state left by one test can be seen by the next.
        /// </summary>
        private static readonly HDAvatarPlugin.HDAvatarPlugin Module = HDAvatarPlugin.HDAvatarPlugin.instance;

        /// <summary>Loads buildParam through the module and plays the frame that finishes it.</summary>
        internal static CharacterBase LoadRole(string buildParam, object data = null)
        {
            GameObject role = null;
            // The callback is the only place role is set; if it does not run within the frame,
            // role stays null and GetComponent throws.
            Module.Load(buildParam, (isSuccess, obj) => role = obj, null, data);
            Time.Frame(0.5f);
            return role.GetComponent<Character>();
        }

        [Fact]
        public void LoadWithEmptyBuildParamReportsFailure()
        {
            var results = new List<(bool, GameObject)>();
            // No frame is played before the assert, so the failure (false, null) must be reported
            // at once and only once.
            Module.Load("", (isSuccess, obj) => results.Add((isSuccess, obj)), null);
            Assert.Equal(new[] { (false, (GameObject)null) }, results);
        }

        [Fact]
        public void InitializeReadsConfigAndBroadcastsOnNextFrame()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(root, "HDAvatarPlugin"));
            File.WriteAllText(Path.Combine(root, "HDAvatarPlugin", "HDAvatarPlugin.json"), Config);
            Application.streamingAssetsPath = root;
            var results = new List<object>();
            MessageHelper.AddListener("HDAvatarPlugin_InitModuleFinished", results.Add);

            // The finish message is deferred: nothing is heard until the next frame, then a single
            // true.
            Module.Initialize(null);
            Assert.Empty(results);
            Time.Frame(0.5f);

            Assert.Equal(new object[] { true }, results);
            HDAvartarModule handle = HDAvartarModule.HDModuleHandle;
            Assert.Equal(new[] { "casual" }, handle.Styles);
            Assert.Equal(3, handle.Lod);
            Assert.Equal(1, (int)handle.Pipline);
            Assert.Equal(2, (int)handle.Env);
            Assert.Equal("player", handle.Account.Value.StrUserName);
            Assert.Equal("secret", handle.Account.Value.StrPaswd);
            Assert.Equal(new[] { false, true, true, true }, handle.Flags);
        }

        [Fact]
        public void InitializeOnAndroidReadsConfigFromAppArchive()
        {
            string archive = Path.Combine(Directory.CreateTempSubdirectory().FullName, "game.apk");
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("assets/HDAvatarPlugin/HDAvatarPlugin.json").Open()))
            {
                // Lod is changed to 4 so that the assert below cannot pass on the 3 left in the
                // shared handle by other tests.
                writer.Write(Config.Replace("\"Lod\":\"3\"", "\"Lod\":\"4\""));
            }
            Application.platform = RuntimePlatform.Android;
            // dataPath points at the archive file itself; the config is taken from its
            // assets/HDAvatarPlugin entry.
            Application.dataPath = archive;
            try
            {
                Module.Initialize(null);
            }
            finally
            {
                // Restored in finally so that later tests do not run as Android even if Initialize
                // throws.
                Application.platform = RuntimePlatform.LinuxPlayer;
            }
            // Asserted without a frame, so the config read itself is synchronous.
            Assert.Equal(4, HDAvartarModule.HDModuleHandle.Lod);
        }

        [Fact]
        public void LoadByRoleNameReportsProgressThenTheRole()
        {
            var events = new List<string>();
            GameObject role = null;
            Module.Load("Hero", (isSuccess, obj) => { events.Add("finished " + isSuccess); role = obj; }, progress => events.Add("progress " + progress));
            Assert.Empty(events);
            Time.Frame(0.5f);

            // Progress 1 is reported before the finish callback, and both arrive only after the
            // frame.
            Assert.Equal(new[] { "progress 1", "finished True" }, events);
            Assert.Equal("Hero", Module.GetBuildParam(role));
        }

        [Fact]
        public void LoadByGuidLoadsTheResource()
        {
            const string guid = "0F8FAD5B-d9cb-469f-a165-70867728950e";
            CharacterBase role = LoadRole(guid);
            // The mixed-case GUID comes back exactly as given, and its type is "Texture".
            Assert.Equal(guid, role.ResId.Id);
            Assert.Equal("Texture", role.ResId.Type);
        }

        [Fact]
        public void LoadHandsDataOnAndKeepsDefaultsForWrongTypes()
        {
            // Data positions map to IsRestore, Lod and IsAssembleNow in that order.
            CharacterBase given = LoadRole("Hero", new object[] { false, 2, true });
            Assert.Equal((false, 2, true), (given.IsRestore, given.Lod, given.IsAssembleNow));

            // A string, a long and an int do not match bool, int and bool, so the defaults true, 0
            // and false stay, and a load by name leaves ResId null.
            CharacterBase defaults = LoadRole("Hero", new object[] { "false", 2L, 1 });
            Assert.Equal((true, 0, false), (defaults.IsRestore, defaults.Lod, defaults.IsAssembleNow));
            Assert.Null(defaults.ResId);
        }

        [Fact]
        public void GetBuildParamOfNoRoleIsNull()
        {
            Assert.Null(Module.GetBuildParam(null));
            // A GameObject with no character on it gives null, just like null does.
            Assert.Null(Module.GetBuildParam(new GameObject("prop")));
        }
    }
}
