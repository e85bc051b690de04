/*
 * Each prefab keys a stack of deposited instances, and a second map links every instance made here
 * back to its prefab. Withdraw pops from that stack before instantiating. Deposit pushes only
 * instances the second map knows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Torvalia
{
	/// <summary>
	/// Reuses deposited instances of a prefab, or instantiates one, and places and activates it.
	/// IPoolEvent components hear of withdrawals and deposits. Instances destroyed while deposited
	/// are skipped.
	/// </summary>
	public static class ObjectPooler
	{
		private static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
		/// <summary>
		/// Filled only when Withdraw instantiates, so an object made elsewhere is just deactivated
		/// by Deposit.
		/// </summary>
		private static readonly Dictionary<GameObject, GameObject> prefabs = new Dictionary<GameObject, GameObject>();

		public static GameObject Withdraw(GameObject prefab)
		{
			return Withdraw(prefab, prefab.transform.position, prefab.transform.rotation);
		}

		public static GameObject Withdraw(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			GameObject instance = null;
			if (pools.TryGetValue(prefab, out Stack<GameObject> pool))
			{
				// Destroyed objects compare equal to null under Unity's ==, so this pops past
				// them.
				while (instance == null && pool.Count > 0)
				{
					instance = pool.Pop();
				}
			}

			if (instance == null)
			{
				// A fresh instance is not activated here; it starts as active as the prefab is.
				instance = Object.Instantiate(prefab, position, rotation);
				prefabs[instance] = prefab;
			}
			else
			{
				instance.transform.position = position;
				instance.transform.rotation = rotation;
				instance.SetActive(true);
			}

			// The events fire after placement and activation, for new instances too, including
			// inactive children.
			foreach (IPoolEvent poolEvent in instance.GetComponentsInChildren<IPoolEvent>(true))
			{
				poolEvent.OnWithdraw();
			}
			return instance;
		}

		public static void Deposit(GameObject instance)
		{
			// OnDeposit runs while the object is still active, before SetActive(false).
			foreach (IPoolEvent poolEvent in instance.GetComponentsInChildren<IPoolEvent>(true))
			{
				poolEvent.OnDeposit();
			}
			instance.SetActive(false);

			if (prefabs.TryGetValue(instance, out GameObject prefab))
			{
				if (!pools.TryGetValue(prefab, out Stack<GameObject> pool))
				{
					pools[prefab] = pool = new Stack<GameObject>();
				}
				pool.Push(instance);
			}
		}
	}
}
