// Stand-in for the HD avatar system (HDAvatarEditer), a renderer that is not rebuilt: it keeps what
// it is told, so that it can be read back, and reports each result on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HDAvatarEditer
{
    /// <summary>The module casts the config's number to this; no member is named.</summary>
    public enum ResourePipline { }

    /// <summary>The module casts the config's number to this; no member is named.</summary>
    public enum NDREnv { }

    public enum RESTYPE
    {
        Texture,
        PrefabAsset
    }

    /// <summary>The resource account.</summary>
    public struct InitResMgrInfo
    {
        public string StrUserName;
        public string StrPaswd;
    }

    public class HDAvartarModule
    {
        public static readonly HDAvartarModule HDModuleHandle = new HDAvartarModule();

        public List<string> Styles { get; private set; }
        public int Lod { get; private set; }
        public ResourePipline Pipline { get; private set; }
        public NDREnv Env { get; private set; }
        public InitResMgrInfo? Account { get; private set; }
        public bool[] Flags { get; private set; }

        public void InitModule(List<string> styles, int lod, Action<bool> finished, bool isDebugRoleTime, bool flag1, bool flag2,
            ResourePipline pipline, NDREnv env, InitResMgrInfo? account, bool isCheckResouceUpdate)
        {
            Styles = styles;
            Lod = lod;
            Pipline = pipline;
            Env = env;
            Account = account;
            Flags = new[] { isDebugRoleTime, flag1, flag2, isCheckResouceUpdate };
            Time.OnNextFrame(() => finished?.Invoke(true));
        }
    }

    public class ResId
    {
        public ResId(string resId, string resName, string resType)
        {
            Id = resId;
            Type = resType;
        }

        public string Id { get; }
        public string Type { get; }
    }

    public class Progress
    {
        public Action<float> updateFunc;
    }

    public class CharacterInfo
    {
        public string RoleName;
    }

    public class CharacterBase : MonoBehaviour
    {
        public CharacterInfo CharacterSerializedata { get; internal set; }
        public ResId ResId { get; internal set; }
        public int Lod { get; internal set; }
        public bool IsRestore { get; internal set; }
        public bool IsAssembleNow { get; internal set; }
        public List<ResId> Slots { get; } = new List<ResId>();
        /// <summary>The props by name: the bone each sits on, with its position, rotation and scale.</summary>
        public Dictionary<string, (GameObject prop, string boneName, Vector3 position, Vector3 rotation, Vector3 scale)> Props { get; }
            = new Dictionary<string, (GameObject, string, Vector3, Vector3, Vector3)>();

        public void ChangeSlot(ResId resId, Action finished)
        {
            Slots.Add(resId);
            finished?.Invoke();
        }

        public void AddProp(GameObject propobj, string boneName, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            Props[propobj.name] = (propobj, boneName, position, rotation, scale);
        }

        public void RemoveProp(string propName)
        {
            Props.Remove(propName);
        }
    }

    public class Character : CharacterBase { }

    public static class CharacterFactory
    {
        public static Progress LoadRole(ResId resId, int lod, bool isRestore, Action<bool, CharacterBase, List<string>> finished, bool isAssembleNow = false)
        {
            return LoadRole(resId.Id, resId, lod, isRestore, finished, isAssembleNow);
        }

        public static Progress LoadRole(string roleName, int lod, bool isRestore, Action<bool, CharacterBase, List<string>> finished, bool isAssembleNow = false)
        {
            return LoadRole(roleName, null, lod, isRestore, finished, isAssembleNow);
        }

        /// <summary>Builds the role with an Animator whose controller holds the placeholder clips "Body" and "Face".</summary>
        private static Progress LoadRole(string roleName, ResId resId, int lod, bool isRestore, Action<bool, CharacterBase, List<string>> finished, bool isAssembleNow)
        {
            var obj = new GameObject(roleName);
            Character character = obj.AddComponent<Character>();
            character.ResId = resId;
            character.CharacterSerializedata = new CharacterInfo { RoleName = roleName };
            character.Lod = lod;
            character.IsRestore = isRestore;
            character.IsAssembleNow = isAssembleNow;
            obj.AddComponent<Animator>().runtimeAnimatorController =
                new RuntimeAnimatorController(new AnimationClip("Body", 0f), new AnimationClip("Face", 0f));
            var progress = new Progress();
            Time.OnNextFrame(() =>
            {
                progress.updateFunc?.Invoke(1f);
                finished?.Invoke(true, character, null);
            });
            return progress;
        }
    }
}
