// Stand-in for the agent host and its script bridge (AgentSystem, AgentAttributeInCSharp): an Agent
// adds components by type name, as the host does, and calls their [AgentAttriInFunction] methods by
// name, as a game's script does.
using System;
using System.Collections.Generic;
using System.Reflection;
using AgentAttributeInCSharp;
using UnityEngine;

namespace AgentAttributeInCSharp
{
    public enum LUAACCESSTYPE
    {
        ACCESS
    }

    public enum FUNCNETPRO
    {
        LOCAL
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AgentAttriInFunctionAttribute : Attribute
    {
        public LUAACCESSTYPE LuaAccess { get; set; }
        public FUNCNETPRO FuncNetPro { get; set; }
    }
}

namespace AgentSystem
{
    public class AgentComponentBase
    {
        public Agent Owner { get; internal set; }
    }

    public class Agent
    {
        private readonly List<AgentComponentBase> components = new List<AgentComponentBase>();

        public Agent(GameObject agentObj)
        {
            this.agentObj = agentObj;
        }

        public GameObject agentObj;

        /// <summary>typeName is an assembly-qualified type name, such as "Ns.Type, Assembly".</summary>
        public void AddComponent(string typeName)
        {
            var component = (AgentComponentBase)Activator.CreateInstance(Type.GetType(typeName, true), true);
            component.Owner = this;
            components.Add(component);
        }

        /// <summary>Calls the first component method of that name marked [AgentAttriInFunction] and returns its result.</summary>
        public object CallFunction(string funcName, params object[] args)
        {
            foreach (AgentComponentBase component in components)
            {
                MethodInfo method = component.GetType().GetMethod(funcName);
                if (method != null && method.GetCustomAttribute<AgentAttriInFunctionAttribute>() != null)
                {
                    return method.Invoke(component, args);
                }
            }
            throw new MissingMethodException(funcName);
        }
    }
}
