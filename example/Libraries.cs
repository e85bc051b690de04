// Torvalia and the small pieces (Telnerex, QuareRix, Pelleria, the root components), each run on
// the stand-in engine with what it changed printed.
using System;
using Torvalia;
using Torvalia.Audio;
using UnityEngine;
using static Host.Scene;

namespace Example
{
	public static class Libraries
	{
		static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Step(1f / 60f);
		}

		public static void Run()
		{
			// Audio spectrum: a 440 Hz tone drives an animator float through AnimateFromAudio.
			var speaker = new GameObject("Speaker");
			speaker.SetActive(false);
			var source = speaker.AddComponent<AudioSource>();
			source.clip = AudioClip.Create("tone", 44100, 1, 44100, false);
			var tone = new float[44100];
			for (int i = 0; i < tone.Length; i++)
				tone[i] = (float)System.Math.Sin(2 * System.Math.PI * 440 * i / 44100);
			source.clip.SetData(tone, 0);
			source.loop = true;
			source.Play();
			var animator = speaker.AddComponent<Animator>();
			var animate = Set(speaker.AddComponent<AnimateFromAudio>(), "targetAnimator", animator);
			Set(animate, "spectrumInfo", new AudioSpectrumInfo(source, AudioSpectrumSampleCount.Count_512, FFTWindow.Hanning));
			Set(animate, "sampleLocation", 440f / 22050f);
			speaker.SetActive(true);
			Frames(2);
			Console.WriteLine($"AnimateFromAudio: audioInput = {animator.GetFloat("audioInput"):0.000} from a 440 Hz tone");

			// Inventory: an item entering a pickup area is picked up.
			var inventoryObject = new GameObject("Inventory");
			var area = new GameObject("Pickup Area");
			area.AddComponent<BoxCollider>().isTrigger = true;
			var pickupArea = area.AddComponent<InventoryPickupArea>();
			inventoryObject.SetActive(false);
			Set(inventoryObject.AddComponent<Inventory>(), "pickupAreas", new[] { pickupArea });
			inventoryObject.SetActive(true);
			var item = new GameObject("Item");
			item.transform.position = new Vector3(5, 0, 0);
			item.AddComponent<SphereCollider>();
			item.AddComponent<Rigidbody>().useGravity = false;
			var inventoryItem = item.AddComponent<InventoryItem>();
			Frames(2);
			Console.WriteLine($"Inventory: item free before entering: {inventoryItem.CanPickup()}");
			item.transform.position = Vector3.zero;
			Frames(2);
			Console.WriteLine($"Inventory: item free after entering the area: {inventoryItem.CanPickup()}");

			// ValueModifier: ordered modifications; an expired one is dropped.
			var modifier = new ValueModifier<string, int>();
			modifier.RegisterModification(2, (info, v) => v * 3, new Hourglass(10, false));
			modifier.RegisterModification(1, (info, v) => v + 2, new Hourglass(0.1f, false));
			Console.WriteLine($"ValueModifier: 1 (+2 then *3) = {modifier.CalculateResult("", 1)}");
			Frames(10);
			Console.WriteLine($"ValueModifier: after the +2 expired, 1 = {modifier.CalculateResult("", 1)}");

			// Parser.
			Parser.TryParseBoolean("yes", out bool parsed);
			Console.WriteLine($"Parser: \"yes\" -> {parsed}, \"maybe\" parses: {Parser.TryParseBoolean("maybe", out _)}");

			// Hourglass and Invoker.
			float invokedAt = -1;
			Invoker.Invoke(new Hourglass(0.5f, false), () => invokedAt = Time.time);
			Frames(40);
			Console.WriteLine($"Invoker: a 0.5 s hourglass call fired at {invokedAt:0.00} s, scheduled at {Time.time - 40 / 60f:0.00} s");

			// ObjectPooler.
			var prefab = Engine.MakePrefab(new GameObject("Pooled"));
			GameObject first = ObjectPooler.Withdraw(prefab);
			ObjectPooler.Deposit(first);
			Console.WriteLine($"ObjectPooler: a deposited object is reused: {ObjectPooler.Withdraw(prefab, Vector3.one, Quaternion.identity) == first}");

			// Extension methods.
			var target = new GameObject("Isometry Target");
			target.transform.ApplyIsometry(new Isometry(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0)));
			Console.WriteLine($"ApplyIsometry: {target.transform.position}, GetInterfaces<IPoolEvent>: {target.GetInterfaces<IPoolEvent>().Length}");

			// Camera events and CustomRenderResolution.
			var cameraObject = new GameObject("Camera", typeof(Camera));
			int preRenders = 0;
			cameraObject.AddComponent<CameraEventReceiver>().On_PreRender += () => preRenders++;
			cameraObject.AddComponent<CustomRenderResolution>();
			Frames(3);
			Console.WriteLine($"CameraEventReceiver: On_PreRender raised {preRenders} times in 3 frames");
			Console.WriteLine($"CustomRenderResolution: final stage on the camera: {cameraObject.GetComponent<CustomRenderResolutionFinalStage>() != null}, screen shows a {Graphics.LastBlitToScreen.width}x{Graphics.LastBlitToScreen.height} texture");

			// AudioVariation, MaterialPropertyValue, RandomAnimationParameter.
			var varied = new GameObject("Varied");
			varied.SetActive(false);
			var variedSource = varied.AddComponent<AudioSource>();
			var variation = Set(Set(Set(varied.AddComponent<Telnerex.AudioVariation>(), "audioSource", variedSource), "volumeVariance", 20f), "pitchVariance", 20f);
			var renderer = varied.AddComponent<Renderer>();
			Set(varied.AddComponent<Telnerex.MaterialPropertyValue>(), "renderer", renderer);
			var parameterAnimator = varied.AddComponent<Animator>();
			Set(Set(varied.AddComponent<QuareRix.Unity.RandomAnimationParameter>(), "parameterName", "Variant"), "maximumValue", 3f);
			varied.SetActive(true);
			Frames(30);
			var block = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(block);
			Console.WriteLine($"AudioVariation: volume {variedSource.volume:0.00}, pitch {variedSource.pitch:0.00} (from 1)");
			Console.WriteLine($"MaterialPropertyValue: _Value = {block.GetFloat("_Value"):0.00} after 0.5 s");
			Console.WriteLine($"RandomAnimationParameter: Variant = {parameterAnimator.GetFloat("Variant"):0.00}");

			// IndependentWorldRotation, DestroyAfterTime, ThreadingTheNeedleVariation.
			var parent = new GameObject("Spinning Parent");
			parent.transform.rotation = Quaternion.Euler(0, 0, 45);
			var child = new GameObject("Upright Child");
			child.transform.SetParent(parent.transform);
			child.AddComponent<Pelleria.IndependentWorldRotation>();
			var doomed = new GameObject("Doomed");
			doomed.SetActive(false);
			doomed.AddComponent<DestroyAfterTime>().timeUntilDestroy = 0.2f;
			doomed.SetActive(true);
			var needles = new GameObject("Needles");
			needles.SetActive(false);
			var objects = new[] { new GameObject("Needle 0"), new GameObject("Needle 1"), new GameObject("Needle 2") };
			Set(needles.AddComponent<ThreadingTheNeedleVariation>(), "objects", objects);
			needles.SetActive(true);
			Frames(20);
			Console.WriteLine($"ThreadingTheNeedleVariation: needles at x {objects[0].transform.position.x}, {objects[1].transform.position.x}, {objects[2].transform.position.x}");
			Console.WriteLine($"IndependentWorldRotation: child world rotation {child.transform.rotation.eulerAngles} under a parent at 45");
			Console.WriteLine($"DestroyAfterTime: gone after 0.33 s: {doomed == null}");
		}
	}
}
