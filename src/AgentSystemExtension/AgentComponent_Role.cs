/*
 * Exposes role-editing calls (slot change by resource id, prop attach and detach) to the agent
 * system by forwarding them to the Character component on the owner's agent object. Every public
 * method first runs Init while it has not yet succeeded, so a Character that appears later is
 * picked up on the next call. Once found, the reference is kept and not looked up again. Calls
 * made while no Character is present only log and return.
 */
using AgentAttributeInCSharp;
using AgentSystem;
using HDAvatarEditer;
using UnityEngine;

namespace AgentSystemExtension
{
    class AgentComponent_Role : AgentComponentBase
    {
        /// <summary>
        /// Set only after Init finds a Character, so a failed lookup is retried by each later call.
        /// </summary>
        private bool bInitOk = false;
        CharacterBase character;
        public void Init()
        {
            // The null-conditional chain turns a missing Owner or agent object into a null
            // character rather than an exception.
            character = Owner?.agentObj?.GetComponent<Character>();
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }
            bInitOk = true;
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        [System.Obsolete("AddPlugin 已弃用 当前【HDAvatarPlugin 1.0.3.2-beta】版本可以使用，下个版本停止维护")]
        public void AddPlugin(string guid)
        {
            if (!bInitOk)
            {
                Init();
            }
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }

            // The guid becomes a prefab resource id with an empty name; ChangeSlot gets a callback
            // that only logs success.
            var resId = new ResId(guid, string.Empty, RESTYPE.PrefabAsset.ToString());
            character.ChangeSlot(resId, () => Debug.Log("ChangeSlot success"));
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        [System.Obsolete("RemovePlugin 未开放")]
        public void RemovePlugin()
        {
            if (!bInitOk)
            {
                Init();
            }
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }
            // After the same Character checks as the other methods, this only reports that removal
            // is unsupported.
            Debug.LogError("Remove Plugin Not Supported yet");
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        [System.Obsolete("AddProp 已弃用 当前【HDAvatarPlugin 1.0.3.3】版本可以使用，下个版本停止维护")]
        public void AddProp(GameObject propobj, string boneName, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            if (!bInitOk)
            {
                Init();
            }
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }
            character.AddProp(propobj, boneName, position, rotation, scale);
        }

        [AgentAttriInFunction(LuaAccess = LUAACCESSTYPE.ACCESS, FuncNetPro = FUNCNETPRO.LOCAL)]
        [System.Obsolete("RemoveProp 已弃用 当前【HDAvatarPlugin 1.0.3.3】版本可以使用，下个版本停止维护")]
        public void RemoveProp(string propName)
        {
            if (!bInitOk)
            {
                Init();
            }
            if (character == null)
            {
                Debug.Log("Character not find");
                return;
            }
            character.RemoveProp(propName);
        }
    }
}
