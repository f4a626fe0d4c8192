// Part of the stand-in for the Unity engine: UnityEngine.Events, events with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners are not copied when an object is cloned, as in the engine.
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        List<UnityAction<T0>> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            if (listeners == null)
            {
                listeners = new List<UnityAction<T0>>();
            }
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            if (listeners == null)
            {
                return;
            }
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
