/*
 * Checks Torvalia runtime components and a few small scene components, each test on a freshly
 * reset Engine with time advanced in fixed 1/60 s steps. Components whose fields must be set
 * before they wake are added to an inactive object, filled in through Scene.Set, and then the
 * object is activated. Timed behaviour such as hourglasses, scheduled tasks, modifiers and
 * destruction is checked by counting those steps against the durations involved.
 */
using System.Collections.Generic;
using Torvalia;
using Torvalia.Audio;
using UnityEngine;
using Xunit;
using static Host.Scene;

namespace Tests
{
	public class TorvaliaTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from a reset Engine.
		/// </summary>
		public TorvaliaTests() => Engine.Reset();

		/// <summary>
		/// Each step is 1/60 s, so Frames(10) advances about 0.167 s.
		/// </summary>
		static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Step(1f / 60f);
		}

		static GameObject Inactive(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		[Fact]
		public void AudioSpectrumDrivesAnimatorFloat()
		{
			GameObject speaker = Inactive("Speaker");
			var source = speaker.AddComponent<AudioSource>();
			// One second of a 1000 Hz sine sampled at 44100 Hz.
			source.clip = AudioClip.Create("tone", 44100, 1, 44100, false);
			var samples = new float[44100];
			for (int i = 0; i < samples.Length; i++)
				samples[i] = (float)System.Math.Sin(2 * System.Math.PI * 1000 * i / 44100);
			source.clip.SetData(samples, 0);
			var animator = speaker.AddComponent<Animator>();
			var animate = Set(speaker.AddComponent<AnimateFromAudio>(), "targetAnimator", animator);
			Set(animate, "spectrumInfo", new AudioSpectrumInfo(source, AudioSpectrumSampleCount.Count_4096, FFTWindow.Hanning));
			// The tone's position on the spectrum as a fraction of the 22050 Hz half sample rate:
			// 1000 / 22050 ≈ 0.045.
			Set(animate, "sampleLocation", 1000f / 22050f);
			speaker.SetActive(true);
			Frames(2);
			// Before Play the spectrum is silent, so the float stays 0.
			Assert.Equal(0f, animator.GetFloat("audioInput"));
			source.Play();
			Frames(2);
			Assert.True(animator.GetFloat("audioInput") > 0.1f);
		}

		class PickupLog : MonoBehaviour, IInventoryEvent
		{
			public readonly List<string> seen = new List<string>();
			public void OnItemEnterPickupArea(InventoryItem target) => seen.Add("enter");
			public void OnItemPickup(InventoryItem target) => seen.Add("pickup");
			public void OnItemDrop(InventoryItem target) => seen.Add("drop");
		}

		[Fact]
		public void ItemEnteringPickupAreaIsPickedUpOnce()
		{
			var area = new GameObject("Area");
			area.AddComponent<BoxCollider>().isTrigger = true;
			GameObject owner = Inactive("Inventory");
			var log = owner.AddComponent<PickupLog>();
			var inventory = Set(owner.AddComponent<Inventory>(), "pickupAreas", new[] { area.AddComponent<InventoryPickupArea>() });
			owner.SetActive(true);
			var item = new GameObject("Item");
			item.AddComponent<SphereCollider>();
			item.AddComponent<Rigidbody>().useGravity = false;
			InventoryItem inventoryItem = item.AddComponent<InventoryItem>();
			// Two frames let the trigger overlap register: the item enters the area and is picked
			// up, and after that it can no longer be picked up.
			Frames(2);
			Assert.False(inventoryItem.CanPickup());
			Assert.Equal(new[] { "enter", "pickup" }, log.seen);

			// A second enter is logged, but there is no second pickup.
			inventory.ItemEnterPickupArea(inventoryItem);
			Assert.Equal(new[] { "enter", "pickup", "enter" }, log.seen);
		}

		[Fact]
		public void ValueModifierAppliesInQueueOrderAndDropsExpired()
		{
			var modifier = new ValueModifier<int, int>();
			modifier.RegisterModification(2, (info, v) => v * 3, new Hourglass(10, false));
			modifier.RegisterModification(1, (info, v) => v + info, new Hourglass(0.1f, false));
			// With info 2 and value 1, the add queued at 1 runs before the multiply queued at 2:
			// (1 + 2) × 3 = 9.
			Assert.Equal(9, modifier.CalculateResult(2, 1));
			Frames(10);
			// Ten frames, about 0.167 s, pass the 0.1 s hourglass, so its add is dropped: 1 × 3 =
			// 3.
			Assert.Equal(3, modifier.CalculateResult(2, 1));
		}

		[Fact]
		public void ParserReadsBooleans()
		{
			Assert.True(Parser.TryParseBoolean("yes", out bool yes) && yes);
			Assert.True(Parser.TryParseBoolean("0", out bool no) && !no);
			Assert.False(Parser.TryParseBoolean("maybe", out _));
		}

		[Fact]
		public void InvokerWaitsForTheLiveHourglass()
		{
			var timer = new Hourglass(0.25f, false);
			int calls = 0;
			Scheduler.ScheduleTask(() => calls++, timer);
			Frames(10);
			// About 0.083 s was left; setting 0.25 makes the task wait on the new time, so the
			// next 10 frames give no call, the 10 after that pass 0.25 s and call once, and the
			// task does not repeat.
			timer.TimeRemaining = 0.25f;
			Frames(10);
			Assert.Equal(0, calls);
			Frames(10);
			Assert.Equal(1, calls);
			Frames(10);
			Assert.Equal(1, calls);
		}

		[Fact]
		public void RealTimeHourglassRunsWhilePaused()
		{
			Time.timeScale = 0;
			var real = new Hourglass(0.1f, true);
			var scaled = new Hourglass(0.1f, false);
			// At time scale 0 only the real-time hourglass runs down its 0.1 s in 10 frames.
			Frames(10);
			Assert.True(real.Expired);
			Assert.False(scaled.Expired);
		}

		class PoolEvents : MonoBehaviour, IPoolEvent
		{
			public int withdrawn, deposited;
			public void OnWithdraw() => withdrawn++;
			public void OnDeposit() => deposited++;
		}

		[Fact]
		public void ObjectPoolerReusesDepositedAndSkipsDestroyed()
		{
			var prefab = new GameObject("Prefab");
			prefab.AddComponent<PoolEvents>();
			Engine.MakePrefab(prefab);
			GameObject first = ObjectPooler.Withdraw(prefab);
			ObjectPooler.Deposit(first);
			Assert.False(first.activeSelf);
			GameObject again = ObjectPooler.Withdraw(prefab, new Vector3(1, 2, 0), Quaternion.identity);
			Assert.Same(first, again);
			Assert.True(again.activeSelf);
			Assert.Equal(new Vector3(1, 2, 0), again.transform.position);
			// The same object has been withdrawn twice and deposited once.
			Assert.Equal((2, 1), (again.GetComponent<PoolEvents>().withdrawn, again.GetComponent<PoolEvents>().deposited));

			ObjectPooler.Deposit(again);
			// Destroyed while sitting in the pool; Withdraw must still return a live object rather
			// than the destroyed one.
			Object.DestroyImmediate(again);
			Assert.NotNull(ObjectPooler.Withdraw(prefab));
		}

		[Fact]
		public void CameraMessagesReachReceiverAndFinalStage()
		{
			var camera = new GameObject("Camera", typeof(Camera));
			int culls = 0;
			camera.AddComponent<CameraEventReceiver>().On_PreCull += () => culls++;
			var custom = camera.AddComponent<CustomRenderResolution>();
			Frames(2);
			// One pre-cull per frame.
			Assert.Equal(2, culls);
			RenderTexture texture = camera.GetComponent<Camera>().targetTexture;
			Assert.Equal((640, 360), (texture.width, texture.height));
			// The render texture is shared with the final stage that the component added.
			Assert.Same(texture, camera.GetComponent<CustomRenderResolutionFinalStage>().customTexture);

			custom.enabled = false;
			Frames(1);
			// Disabling the component removes its final stage after one frame.
			Assert.Null(camera.GetComponent<CustomRenderResolutionFinalStage>());

			new GameObject("Stray", typeof(Camera)).AddComponent<CustomRenderResolutionFinalStage>();
			Frames(1);
			// A final stage added with no CustomRenderResolution is removed as well.
			Assert.Empty(Object.FindObjectsOfType<CustomRenderResolutionFinalStage>());
		}

		[Fact]
		public void SmallComponentsChangeWhatTheySet()
		{
			// A seed whose needle pick (0, 1 or 2) moves the needles: index 0 leaves them as they are.
			Random.InitState(4);
			GameObject go = Inactive("Parts");
			var source = go.AddComponent<AudioSource>();
			Set(Set(Set(go.AddComponent<Telnerex.AudioVariation>(), "audioSource", source), "volumeVariance", 50f), "pitchVariance", 50f);
			var renderer = go.AddComponent<Renderer>();
			Set(Set(go.AddComponent<Telnerex.MaterialPropertyValue>(), "renderer", renderer), "changeSpeed", 3f);
			var animator = go.AddComponent<Animator>();
			Set(Set(Set(Set(go.AddComponent<QuareRix.Unity.RandomAnimationParameter>(), "parameterName", "Pick"), "parameterType", 0), "minimumValue", 1f), "maximumValue", 2f);
			var child = new GameObject("Child");
			child.transform.SetParent(go.transform);
			// 0.2 s is well inside the 30 frames, 0.5 s, that run before the checks.
			child.AddComponent<DestroyAfterTime>().timeUntilDestroy = 0.2f;
			var needles = new[] { new GameObject("Needle 0"), new GameObject("Needle 1"), new GameObject("Needle 2") };
			Set(go.AddComponent<ThreadingTheNeedleVariation>(), "objects", needles);
			go.SetActive(true);
			Frames(30);

			Assert.NotEqual((1f, 1f), (source.volume, source.pitch));
			var block = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(block);
			Assert.InRange(block.GetFloat("_Value"), 0.4f, 0.6f);
			Assert.InRange(animator.GetInteger("Pick"), 1, 2);
			Assert.True(child == null);
			Assert.Contains((needles[0].transform.position.x, needles[1].transform.position.x, needles[2].transform.position.x), new[] { (-1.5f, 1.5f, 0f), (1.5f, 0f, -1.5f) });
		}

		[Fact]
		public void IndependentWorldRotationHoldsWorldRotation()
		{
			var parent = new GameObject("Parent");
			parent.transform.rotation = Quaternion.Euler(0, 0, 45);
			var child = new GameObject("Child");
			child.transform.SetParent(parent.transform);
			child.AddComponent<Pelleria.IndependentWorldRotation>();
			Frames(1);
			// The parent is rotated 45° about z, yet the child's world rotation is held at zero.
			Assert.Equal(Vector3.zero, child.transform.rotation.eulerAngles);
		}
	}
}
