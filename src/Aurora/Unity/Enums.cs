using System;
using UnityEngine;

namespace Aurora.Unity
{
	/// <summary>
	/// One bit per callback, so flags combine. These values match Torvalia.GameObjectEventFlags,
	/// but the two are separate types.
	/// </summary>
	[Flags]
	public enum GameObjectEventFlags
	{
		Awake = 0x01,
		Start = 0x02,
		Update = 0x04,
		FixedUpdate = 0x08,
		OnEnable = 0x10,
		OnDisable = 0x20,
		OnDestroy = 0x40
	}

	/// <summary>
	/// One bit per callback, so collision and trigger events can be mixed in one value.
	/// </summary>
	[Flags]
	public enum PhysicsEventFlags
	{
		OnCollisionEnter = 0x01,
		OnCollisionStay = 0x02,
		OnCollisionExit = 0x04,
		OnTriggerEnter = 0x08,
		OnTriggerStay = 0x10,
		OnTriggerExit = 0x20,
		OnRigidbodySleep = 0x40
	}

	public enum UpdateType
	{
		Rendering,
		Physics
	}
}
