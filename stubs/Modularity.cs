// Stand-in for the module host (Tomato.Modularity), which loads the module and carries its messages:
// only what the module and its callers use.
using System;
using System.Collections.Generic;

namespace Tomato.Modularity
{
    public interface IModule
    {
        void Initialize(object parameter);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    public static class MessageHelper
    {
        private static readonly Dictionary<string, Action<object>> listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string msgName, Action<object> listener)
        {
            listeners.TryGetValue(msgName, out Action<object> added);
            listeners[msgName] = added + listener;
        }

        public static void BroadcastMsg(string msgName, object param)
        {
            if (listeners.TryGetValue(msgName, out Action<object> listener))
            {
                listener?.Invoke(param);
            }
        }
    }
}
