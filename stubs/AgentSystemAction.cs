// Stand-in for the action framework (AgentSystemAction): an action on a GameObject that starts on
// Play, is updated once a frame while it runs, and stops on Stop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AgentSystemAction
{
    public class ParamBase { }

    public enum ActionStatus
    {
        None,
        Running,
        Finished,
        Stopped
    }

    /// <summary>The caller's handle on one Play of an action.</summary>
    public class ActionOperation
    {
        public ActionStatus Status { get; internal set; } = ActionStatus.Running;
    }

    public class GOAsyncActionBase
    {
        private ParamBase param;
        private ActionOperation operation;
        private IEnumerator coroutine;
        private bool finishWithCoroutine;
        private ActionStatus status;

        /// <summary>owner is the object the action works on; the subclasses keep what they need of it.</summary>
        public GOAsyncActionBase(GameObject owner) { }

        public ActionStatus Status
        {
            get { return status; }
            protected set
            {
                status = value;
                operation.Status = value;
            }
        }

        public T GetParam<T>() where T : ParamBase, new()
        {
            return (T)(param ?? (param = new T()));
        }

        /// <summary>Stops a run still going, then starts a new one.</summary>
        public ActionOperation Play()
        {
            Stop();
            var played = operation = new ActionOperation();
            coroutine = null;
            Status = ActionStatus.Running;
            OnStart();
            Time.OnNextFrame(() => Tick(played));
            return played;
        }

        public void Stop()
        {
            if (status == ActionStatus.Running)
            {
                Status = ActionStatus.Stopped;
                OnStop();
            }
        }

        protected virtual void OnStart() { }

        protected virtual void OnUpdate(float DeltaTime) { }

        protected virtual void OnStop() { }

        /// <summary>Steps the coroutine now and once a frame; when it ends, finishAction finishes the action.</summary>
        protected void RunActionCoroutine(IEnumerator routine, bool finishAction)
        {
            coroutine = routine;
            finishWithCoroutine = finishAction;
            StepCoroutine();
        }

        private void StepCoroutine()
        {
            if (coroutine != null && !coroutine.MoveNext())
            {
                coroutine = null;
                if (finishWithCoroutine)
                {
                    Status = ActionStatus.Finished;
                }
            }
        }

        private void Tick(ActionOperation played)
        {
            if (played != operation || status != ActionStatus.Running)
            {
                return;
            }
            OnUpdate(Time.deltaTime);
            if (status == ActionStatus.Running)
            {
                StepCoroutine();
            }
            Time.OnNextFrame(() => Tick(played));
        }
    }

    public static class Common
    {
        private static readonly Dictionary<(GameObject, Type), GOAsyncActionBase> actions = new Dictionary<(GameObject, Type), GOAsyncActionBase>();

        /// <summary>One action of each type per object, made on first use when create is set.</summary>
        public static T GetAction<T>(GameObject owner, bool create) where T : GOAsyncActionBase
        {
            if (!actions.TryGetValue((owner, typeof(T)), out GOAsyncActionBase action) && create)
            {
                action = actions[(owner, typeof(T))] = (T)Activator.CreateInstance(typeof(T), owner);
            }
            return (T)action;
        }
    }
}
