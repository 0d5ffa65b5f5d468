/*
 * Runs the avatar plugin as a module. Initialize reads login and resource settings from a JSON
 * config under streaming assets, parses them and starts the avatar module, broadcasting
 * HDAvatarPlugin_InitModuleFinished when the module reports back. As a custom type factory it
 * turns a character GameObject into a build parameter (its role name). It also builds a character
 * back from such a string, which may be either a resource GUID or another string passed to
 * LoadRole. Initialize reads the config itself through GetLoginInfo before parsing any of its
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tomato.Modularity;
using Newtonsoft.Json;
using HDAvatarEditer;
using CustomTypeInterface;
using Time = UnityEngine.Time;
using System.Text;
using System.Text.RegularExpressions;

namespace HDAvatarPlugin
{
    /// <summary>
    /// 登入信息
    /// </summary>
    [Serializable]
    public class LoginInfo
    {
        /// <summary>
        /// All settings are stored as strings in the JSON and parsed by Initialize: the first two
        /// as integers cast to enums, Lod as an integer, and the last two as booleans.
        /// </summary>
        public string ResourePip;
        public string NdrEnv;
        public string StrUserName;
        public string StrPaswd;
        public List<string> Styles;
        public string Lod;
        public string IsDebugRoleTime;
        public string IsCheckResouceUpdate;
    }

    [Module(ModuleName = "HDAvatarPlugin", OnDemand = true)]
    public class HDAvatarPlugin : IModule, ICustomTypeFactory
    {
        /// <summary>
        /// Created eagerly when the class is first used and never replaced.
        /// </summary>
        public static HDAvatarPlugin instance = new HDAvatarPlugin();
        /// <summary>
        /// 登入信息
        /// </summary>
        LoginInfo loginInfos;
        public void Initialize(object parameter)
        {
            GetLoginInfo();
            UnityEngine.Debug.Log("start hdmodule init");

            // int.Parse and bool.Parse throw on values that are not numbers or True/False
            // (case-insensitive), so a malformed config stops initialization here.
            ResourePipline pipType = (ResourePipline)int.Parse(loginInfos.ResourePip);
            NDREnv env = (NDREnv)int.Parse(loginInfos.NdrEnv);
            InitResMgrInfo initResMgrInfo;
            initResMgrInfo.StrUserName = loginInfos.StrUserName;
            initResMgrInfo.StrPaswd = loginInfos.StrPaswd;
            List<string> styles = loginInfos.Styles;
            int lod = int.Parse(loginInfos.Lod);
            bool isDebugRoleTime = bool.Parse(loginInfos.IsDebugRoleTime);
            bool isCheckResouceUpdate = bool.Parse(loginInfos.IsCheckResouceUpdate);
            // The completion callback forwards the module's result unchanged as the payload of the
            // broadcast message.
            HDAvartarModule.HDModuleHandle.InitModule(styles, lod, result =>
              {
                  UnityEngine.Debug.Log("Init sccuess!");
                  MessageHelper.BroadcastMsg("HDAvatarPlugin_InitModuleFinished", result);
              }, isDebugRoleTime, true, true, pipType, env, initResMgrInfo, isCheckResouceUpdate);
        }

        /// <summary>
        /// 获取BuildParam
        /// 1. 获取当前物体能还原anymate动画状态的最先计算参数
        /// 2. 可以为实体化角色，也可为未实体化角色
        /// 3. 由参数可以传入创建角色的LoadRole方法，立即得到角色对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetBuildParam(UnityEngine.GameObject obj)
        {
            if (obj == null)
                return null;
            Character comp = obj.GetComponent<Character>();
            if (comp != null)
            {
                // Only a Character with serialized data yields a value; anything else logs and
                // returns null.
                CharacterInfo character = comp.CharacterSerializedata;
                if (character != null)
                {
                    return character.RoleName;
                }
            }
            UnityEngine.Debug.Log("obj is not character type!");
            return null;
        }

        /// <summary>
        /// 获取依赖的资源ID
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public List<string> GetDependResourceIDs(UnityEngine.GameObject obj)
        {
            // Always null: no dependent resource ids are reported.
            return null;
        }

        /// <summary>
        /// 通过字符串轻量级的实例对象，实体化一个对象
        /// </summary>
        /// <param name="buildParam"></param>
        /// <param name="loadFinished"></param>
        /// <param name="data">isRestore, Lod, isAssembleNow</param>
        public void Load(string buildParam, Action<bool, UnityEngine.GameObject> loadFinished, Action<float> loadProgress, object data = null)
        {
            // An empty buildParam reports failure through loadFinished at once and starts no load.
            if (string.IsNullOrEmpty(buildParam))
            {
                UnityEngine.Debug.LogWarningFormat("[HDAvatarPlugin] Load 创建人物，buildParam 传入数据为空！！！ 请检查！ ");
                if (loadFinished != null)
                {
                    loadFinished(false, null);
                }
                return;
            }

            // 默认值
            bool isRestore = true;
            int Lod = 0;
            bool isAssembleNow = false;
            // Each element of data is checked by its exact runtime type, so a wrong type or
            // missing element keeps its default: data { false, 2 } gives isRestore false, Lod 2
            // and isAssembleNow false, with a warning for the third.
            if (data != null)
            {
                object[] info = (object[])data;
                if (info == null || info.Length == 0)
                {
                    UnityEngine.Debug.LogWarning($"data 的参数不正确！并不是一个数组或数组为空, 请检查！");
                }
                else
                {
                    if (info.Length >= 1 && info[0] != null && info[0].GetType().Equals(typeof(bool)))
                    {
                        isRestore = System.Convert.ToBoolean(info[0]);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("data 第一个参数类型不是bool 类型 请检查！");
                    }

                    // A boxed long or short fails this exact-type check even when its value would
                    // fit.
                    if (info.Length >= 2 && info[1] != null && info[1].GetType().Equals(typeof(int)))
                    {
                        Lod = System.Convert.ToInt32(info[1]);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("data 第二个参数类型不是int 类型 请检查！");
                    }


                    if (info.Length >= 3 && info[2] != null && info[2].GetType().Equals(typeof(bool)))
                    {
                        isAssembleNow = System.Convert.ToBoolean(info[2]);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("data 第三个参数类型不是bool 类型 请检查！");
                    }
                }
            }
            HDAvatarEditer.Progress progress = null;
            // A string shaped like a GUID is loaded as a resource id; anything else is passed to
            // LoadRole as it stands, such as the role name GetBuildParam returns.
            if (IsValidGuid(buildParam))
            {
                ResId resid = new ResId(buildParam, resName: "", resType: RESTYPE.Texture.ToString());
                progress = CharacterFactory.LoadRole(resid, Lod, isRestore, (bool isSuccess, CharacterBase role, List<string> errMsg) =>{
                    if (loadFinished != null)
                    {
                        // The callback hands back the role's GameObject, or null when no role was
                        // created; errMsg is not forwarded.
                        loadFinished(isSuccess, role == null ? null : role.gameObject);
                    }
                }, isAssembleNow);
            }
            else
            {
                progress = CharacterFactory.LoadRole(buildParam, Lod, isRestore, (bool isSuccess, CharacterBase role, List<string> errMsg) =>
                {
                    if (loadFinished != null)
                    {
                        loadFinished(isSuccess, role == null ? null : role.gameObject);
                    }
                }, isAssembleNow);
            }
            // Hooked as soon as LoadRole returns, so that every progress report reaches loadProgress.
            progress.updateFunc = loadProgress;
        }
        // 是否是有效的资源id
        private bool IsValidGuid(string resID)
        {
            if (string.IsNullOrEmpty(resID))
            {
                return false;
            }
            // Accepts 8-4-4-4-12 hyphen-separated hex groups in either case; braces, missing
            // hyphens or surrounding spaces fail.
            const string pattern = "^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$";
            return Regex.Match(resID, pattern, RegexOptions.IgnoreCase).Success;//忽略大小写
        }
        /// <summary>
        /// 将登入信息从json文件读取出来
        /// </summary>
        public void GetLoginInfo()
        {
            string strFromJson = ReadDataFromConfig();
            // Initialize dereferences loginInfos right after this, so the config must exist and
            // hold every field.
            loginInfos = JsonConvert.DeserializeObject<LoginInfo>(strFromJson);  
        }

        /// <summary>
        /// 读取config
        /// </summary>
        /// <returns></returns>
        private string ReadDataFromConfig()
        {
            string strFromJson = "";
            string rootPath = "";
            //构建出路径
            string jsonPath = "HDAvatarPlugin/HDAvatarPlugin.json";

            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
            {
                rootPath = "jar:file://" + UnityEngine.Application.dataPath + "!/assets/";
                string jarpath = rootPath + jsonPath;
                UnityEngine.WWW www = new UnityEngine.WWW(jarpath);
                //因为下面的www.text 是读取完成之后才能使用，所以采用循环的方式等待读取完成  
                while (!www.isDone) { }
                strFromJson = www.text;
                www.Dispose();
            }
            else
            {
                // Other platforms read the file directly; when it is missing an error is logged
                // and the empty string is returned.
                rootPath = UnityEngine.Application.streamingAssetsPath+"/";
                string configFile = rootPath + jsonPath;
                if (File.Exists(configFile))
                {
                    strFromJson = File.ReadAllText(configFile, Encoding.UTF8);
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat(configFile + " is not exist");
                }
            }
            return strFromJson;
        }
    }
}
