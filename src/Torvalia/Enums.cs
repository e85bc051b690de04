/*
 * Event-action, lifecycle, physics and particle enums; each flags enum gives every member its own
 * bit, so members can be combined with bitwise OR.
 */
using System;
using UnityEngine;

namespace Torvalia
{ 
	public enum EventActionDisableAction
	{
		Reset,
		Pause,
		None
	}

	[Flags]
	public enum EventActionSettingFlags
	{
		TriggerOnlyOnce = 0x01,
		ActionOnlyOnce = 0x02
	}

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

	/// <summary>
	/// Both bits can be set together, giving the value 3, to cover collisions and triggers at once.
	/// </summary>
	[Flags]
	public enum PhysicsTypeFlags
	{
		Collision = 0x01,
		Trigger = 0x02
	}

	[Flags]
	public enum ParticleSystemEventFlags
	{ 
		OnFinished = 0x01,
	}

	public enum UpdateType
	{
		Rendering,
		Physics
	}

	/// <summary>
	/// Marked obsolete, so every use raises a warning that points to Hourglass.
	/// </summary>
	[Obsolete("The purpose of this class was moved to Hourglass.")]
	public enum DurationType
	{
		Overlap,
		Extend,
		Reduce
	}
}
