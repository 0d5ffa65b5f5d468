// Stand-in for the custom-type host's interface (CustomTypeInterface): the three calls that the
// host makes on a factory, such as the module.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CustomTypeInterface
{
    public interface ICustomTypeFactory
    {
        void Load(string buildParam, Action<bool, GameObject> loadFinished, Action<float> loadProgress, object data = null);
        string GetBuildParam(GameObject obj);
        List<string> GetDependResourceIDs(GameObject obj);
    }
}
