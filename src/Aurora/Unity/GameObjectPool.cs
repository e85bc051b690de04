using System.Collections.Generic;
using UnityEngine;

namespace Aurora.Unity
{
    /// <summary>
    /// Reuses instances of template objects. Withdrawn objects come back inactive, for the caller to
    /// place and activate; the IEventReceiver&lt;PoolWithdraw&gt; components of those reused from the
    /// pool are told, since Awake does not run again.
    /// </summary>
    public static class GameObjectPool
    {
        private static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, GameObject> templates = new Dictionary<GameObject, GameObject>();

        public static void InitialisePool(GameObject template, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Deposit(Create(template));
            }
        }

        public static GameObject Withdraw(GameObject template)
        {
            GameObject instance = null;
            // Pooled instances destroyed meanwhile are skipped.
            if (pools.TryGetValue(template, out Stack<GameObject> pool))
            {
                while (instance == null && pool.Count > 0)
                {
                    instance = pool.Pop();
                }
            }
            if (instance == null)
            {
                return Create(template);
            }

            PoolWithdraw data = new PoolWithdraw();
            foreach (IEventReceiver<PoolWithdraw> receiver in instance.GetComponentsInChildren<IEventReceiver<PoolWithdraw>>(true))
            {
                receiver.Triggered(data);
            }
            return instance;
        }

        /// <summary>
        /// An object that did not come from a pool is only deactivated.
        /// </summary>
        public static void Deposit(GameObject instance)
        {
            instance.SetActive(false);
            if (templates.TryGetValue(instance, out GameObject template))
            {
                if (!pools.TryGetValue(template, out Stack<GameObject> pool))
                {
                    pools[template] = pool = new Stack<GameObject>();
                }
                if (!pool.Contains(instance))
                {
                    pool.Push(instance);
                }
            }
        }

        private static GameObject Create(GameObject template)
        {
            GameObject instance = Object.Instantiate(template);
            instance.SetActive(false);
            templates[instance] = template;
            return instance;
        }
    }
}
