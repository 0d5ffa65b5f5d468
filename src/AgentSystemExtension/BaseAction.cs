/*
 * Base for action helpers that act on a GameObject fixed at construction.
 */
using UnityEngine;

namespace AgentSystemExtension
{
    public class BaseAction
    {
        public GameObject Owner { get; private set; }
        public BaseAction(GameObject owner)
        {
            Owner = owner;
        }
    }
}
