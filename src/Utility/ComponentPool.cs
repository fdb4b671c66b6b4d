/*
 * Recycles clones of one template component. Get reuses a pooled component or instantiates a new
 * clone, then runs an optional setup callback. Put deactivates a component and parks it under one
 * hidden holder object that all pools share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
	public class ComponentPool
	{
        private class ComponentPoolHelper : MonoBehaviour
        {
            /// <summary>
            /// Reuses any holder already in the scene, or else creates one that survives scene
            /// loads.
            /// </summary>
            public static ComponentPoolHelper Acquire()
            {
                var instance = FindObjectOfType<ComponentPoolHelper>();
                if (instance == null)
                {
                    instance = new GameObject().AddComponent<ComponentPoolHelper>();
                    instance.name = "ComponentPoolHelper";
                    DontDestroyOnLoad(instance);
                }
                return instance;
            }
        }

        private readonly Component instance;
        private Stack<Component> compPool;
        /// <summary>
        /// Shared by every ComponentPool and created on the first Put.
        /// </summary>
        static ComponentPoolHelper pool;

		public ComponentPool (Component instance)
		{
            this.instance = instance;
            this.compPool = new Stack<Component>();
		}

        private static ComponentPoolHelper Pool
        {
            get
            {
                return pool ?? (pool = ComponentPoolHelper.Acquire());
            }
        }

		public T Get<T>(Action<T> preProcess = null) where T : Component
		{
            T comp;
            if (this.compPool.Count > 0)
            {
                comp = this.compPool.Pop() as T;
                // The component is detached from the holder and reactivated before the setup
                // callback runs.
                comp.transform.SetParent(null);
                comp.gameObject.SetActive(true);
            }
			else
            {
                comp = UnityEngine.Object.Instantiate(this.instance as T);
            }
            preProcess.SafeInvoke(comp);
			return comp;
		}

		public void Put<T>(T component) where T : Component
		{
            component.transform.SetParent(Pool.transform);
            component.gameObject.SetActive(false);
            compPool.Push(component);
		}
	}
}
