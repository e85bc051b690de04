/*
 * Tests Aurora's localisation, time scaling, heap and queue collections, type converters, scene
 * components, object pool and console command parsing. Most tests start with NewScene, which
 * resets the Host Engine and loads Aurora's assembly. They then build objects with Inactive, so
 * serialised fields can be written through Scene.Set before activation wakes the scripts. Frames
 * advances the engine by one Session.FrameTime step per frame, and Submit gathers console output
 * from the NewEntryLogged event. Tests that change static state, such as the active language or
 * the console's safety level, put it back in finally blocks so later tests see the expected state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Aurora;
using Aurora.Collections;
using Aurora.ConsoleSystem;
using Aurora.LocalisationSystem;
using Aurora.LocalisationSystem.Unity;
using Aurora.TimeSystem.Unity;
using Aurora.Unity;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Console = Aurora.ConsoleSystem.Console;

namespace Tests
{
	public class AuroraTests
	{
		// --- Localisation

		[Fact]
		public void LocalisedTextFollowsTheActiveLanguage()
		{
			NewScene();
			// The label stays inactive so that LocalisedText wakes only at the SetActive below,
			// after Localised has pointed it at the Text and the key.
			GameObject label = Inactive(typeof(Text), typeof(LocalisedText));
			Text text = Localised(label);
			label.SetActive(true);
			Assert.Equal("Hello, world", text.text);

			int changes = 0;
			// Counts change notifications, so that setting "fr" twice can be checked to raise the
			// event once and not twice.
			Action<string> count = code => changes++;
			Localisation.OnActiveLanguageChanged += count;
			try
			{
				Localisation.SetActiveLanguage("fr");
				Localisation.SetActiveLanguage("fr");
				Assert.Equal("Bonjour le monde", text.text);
				Assert.Equal(1, changes);
				// GetLanguageName is asked for "fr" and must return the language's own name, not
				// the code.
				Assert.Equal("Français", Localisation.GetLanguageName("fr"));
			}
			finally
			{
				Localisation.OnActiveLanguageChanged -= count;
				// The active language is static and outlives this test, so "en", the language
				// whose text the first assertion expects, is restored even when an assertion
				// fails.
				Localisation.SetActiveLanguage("en");
			}
		}

		// --- Time system

		[Fact]
		public void HalfSpeedObjectRunsItsAnimatorAtHalfTheFramesDelta()
		{
			NewScene();
			// AnimatorTimeController is not in this list yet is read after activation, so the test
			// also checks that it appears on the object once the object wakes.
			GameObject slow = Inactive(typeof(Rigidbody), typeof(Animator), typeof(FrameTimeTransformComponent));
			Scene.Set(slow.GetComponent<FrameTimeTransformComponent>(), "localTimeScale", 0.5);
			var body = slow.GetComponent<Rigidbody>();
			body.useGravity = false;
			body.velocity = new Vector3(2, 0, 0);
			slow.SetActive(true);
			// The baseline readings are taken after two frames, so the ten frames measured next
			// leave out the frames in which the object woke.
			Frames(2);
			var animated = slow.GetComponent<AnimatorTimeController>();
			var animator = slow.GetComponent<Animator>();
			(double time, float played) = (animated.LocalTime, animator.playbackTime);
			Frames(10);
			// The controller's delta must be exactly the global frame delta times the object's 0.5
			// scale.
			Assert.Equal(Aurora.TimeSystem.Time.UnityFrameTimeTransform.TimeTransform.DeltaTime * 0.5, animated.DeltaTime, 1e-12);
			// The Animator's playback must advance by the controller's local time, within 0.1% of
			// the span.
			Assert.Equal(animated.LocalTime - time, animator.playbackTime - played, (animated.LocalTime - time) * 1e-3);
			// With no fixed-time clock on the object, the frame clock's 0.5 leaves the body's
			// velocity at the 2 it was given.
			Assert.Equal(2f, body.velocity.x, 4);
		}

		[Fact]
		public void UnscaledAnimatorAdvancesByEachFramesDelta()
		{
			NewScene();
			GameObject animated = Inactive(typeof(Animator), typeof(FrameTimeTransformComponent));
			// Unscaled update mode must not bypass the controller: playback still tracks its local
			// time.
			animated.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
			animated.SetActive(true);
			Frames(5);
			double played = animated.GetComponent<AnimatorTimeController>().LocalTime;
			Assert.Equal(played, animated.GetComponent<Animator>().playbackTime, played * 1e-3);
		}

		[Fact]
		public void BodyKeepsItsVelocityWhenFrameAndFixedScalesDiffer()
		{
			NewScene();
			GameObject slow = Inactive(typeof(Rigidbody), typeof(FrameTimeTransformComponent), typeof(FixedTimeTransformComponent));
			// Only the fixed clock is halved; the frame clock keeps its default scale.
			Scene.Set(slow.GetComponent<FixedTimeTransformComponent>(), "localTimeScale", 0.5);
			var body = slow.GetComponent<Rigidbody>();
			body.useGravity = false;
			body.velocity = new Vector3(2, 0, 0);
			slow.SetActive(true);
			Frames(30);
			// 2 × 0.5 = 1: the body's velocity follows the fixed clock's scale, not the frame
			// clock's.
			Assert.Equal(1f, body.velocity.x, 4);
		}

		[Fact]
		public void ClockKeepsAChildAddedBeforeItWokeAndAScaleSetWhilePaused()
		{
			NewScene();
			GameObject clock = Inactive(typeof(FrameTimeTransformComponent));
			var component = clock.GetComponent<FrameTimeTransformComponent>();
			// The child is attached while the clock is still inactive, so it has to survive the
			// component waking.
			var child = new Aurora.TimeSystem.TimeTransform();
			component.AddChild(child);
			clock.SetActive(true);
			// The scales are set after waking with the clock paused at 0, so the child's own 0.5
			// must still apply once the clock resumes.
			component.TimeTransform.LocalTimeScale = 0;
			child.TimeScale = 0.5;
			Frames(1);
			Assert.Equal(0, child.DeltaTime);
			component.TimeTransform.LocalTimeScale = 1;
			Frames(1);
			// Once the clock is back at 1, the child's delta is the clock's delta times its own
			// 0.5.
			Assert.Equal(component.DeltaTime * 0.5, child.DeltaTime, 1e-12);
		}

		// --- Collections and converters

		[Fact]
		public void HeapPopsInKeyOrderAsItGrows()
		{
			// Runs once for each value of the first constructor argument. Each run seeds Random
			// with that value, so its 100 keys, drawn from 0 to 49 and so with duplicates, are the
			// same on every run.
			foreach (int dimensions in new[] { 2, 3 })
			{
				var heap = new Heap<int, int>(dimensions, 1);
				var random = new System.Random(dimensions);
				List<int> keys = Enumerable.Range(0, 100).Select(_ => random.Next(50)).ToList();
				foreach (int key in keys)
					heap.Push(key, key);
				// Popping as many times as keys were pushed must give the keys in ascending order,
				// duplicates included.
				Assert.Equal(keys.OrderBy(k => k).ToList(), keys.Select(_ => heap.Pop().Key).ToList());
			}
			// Popping an empty heap throws instead of returning a default entry.
			Assert.Throws<InvalidOperationException>(() => new Heap<int, int>().Pop());
		}

		[Fact]
		public void IndexedQueueKeepsItsOrderAcrossWraparoundAndGrowth()
		{
			// Trace: 1 to 4 are enqueued, then two dequeues leave 3 and 4, so 5 and 6 go into
			// freed slots. Enumeration and the indexer must still report 3, 4, 5, 6 in order.
			var queue = new IndexedQueue<int>(4);
			for (int i = 1; i <= 4; i++)
				queue.Enqueue(i);
			queue.Dequeue();
			queue.Dequeue();
			queue.Enqueue(5);
			queue.Enqueue(6);
			Assert.Equal(new[] { 3, 4, 5, 6 }, queue);
			Assert.Equal(6, queue[3]);
			// A fifth item makes the queue grow while its contents sit wrapped. The order 3 to 7
			// must survive the copy.
			queue.Enqueue(7);
			Assert.Equal(new[] { 3, 4, 5, 6, 7 }, queue.ToArray());
			Assert.Equal(3, queue.Dequeue());
			// After one more dequeue four items remain, so index 4 is past the end.
			Assert.Throws<ArgumentOutOfRangeException>(() => queue[4]);
		}

		[Fact]
		public void ConvertersReadThreeCommaSeparatedNumbersAndRejectBadInput()
		{
			var f = (Float3)TypeDescriptor.GetConverter(typeof(Float3)).ConvertFrom("1,-2,30");
			Assert.Equal((1f, -2f, 30f), (f.x, f.y, f.z));
			// Four values are accepted for Double3: the first three are kept and the fourth is
			// ignored.
			var d = (Double3)TypeDescriptor.GetConverter(typeof(Double3)).ConvertFrom("4,5,6,7");
			Assert.Equal((4.0, 5.0, 6.0), (d.x, d.y, d.z));
			foreach (Type type in new[] { typeof(Float3), typeof(Double3) })
			{
				TypeConverter converter = TypeDescriptor.GetConverter(type);
				// Too few values, a non-number and an empty string must each fail both ways:
				// IsValid reports false, and ConvertFrom throws NotSupportedException.
				foreach (string bad in new[] { "1,2", "1,x,3", "" })
				{
					Assert.False(converter.IsValid(bad));
					Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(bad));
				}
			}
		}

		// --- Components

		[Fact]
		public void JitterSendsSmoothedOffsetsWithinItsLimit()
		{
			NewScene();
			GameObject go = Inactive(typeof(JitterVector3));
			// Scene.Set returns the component it wrote to, so the result serves as the component
			// in the reflection call below.
			var jitter = Scene.Set(go.GetComponent<JitterVector3>(), "updateType", UpdateType.Physics);
			go.SetActive(true);
			var offsets = new List<Vector3>();
			((Vector3Event)typeof(JitterVector3).GetField("onUpdate", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(jitter)).AddListener(offsets.Add);
			Frames(60);
			// On the physics update the component fires once per physics step, so 60 rendered
			// frames give between 45 and 50 offsets, not 60.
			Assert.InRange(offsets.Count, 45, 50);
			// Every offset stays within a length of 1, with a small allowance for float rounding.
			Assert.All(offsets, offset => Assert.InRange(offset.magnitude, 0f, 1.0001f));
			// More than one distinct value shows that the offsets change over time rather than
			// holding still.
			Assert.True(offsets.Distinct().Count() > 1);
		}

		[Fact]
		public void LockComponentsHoldTheirLockedAxesAndRotation()
		{
			NewScene();
			var parent = new GameObject("Parent");
			// The parent's x of 10 makes the locked local x of 1 show up as a world x of 11.
			parent.transform.position = new Vector3(10, 0, 0);
			GameObject locked = Inactive(typeof(LockPosition), typeof(LockRotation), typeof(LockScale));
			locked.transform.SetParent(parent.transform);
			// The rotation set before activation is the one the later assertion expects back after
			// the object is turned to 75.
			locked.transform.rotation = Quaternion.Euler(0, 30, 0);
			Scene.Set(locked.GetComponent<LockPosition>(), "lockPosition", new Bool3 { x = true });
			Scene.Set(locked.GetComponent<LockPosition>(), "position", new Vector3(1, 0, 0));
			Scene.Set(locked.GetComponent<LockScale>(), "lockScale", new Bool3 { y = true });
			Scene.Set(locked.GetComponent<LockScale>(), "scale", new Vector3(1, 2, 1));
			locked.SetActive(true);
			// Position, rotation and scale are all disturbed after waking, so one frame must put
			// back only the locked parts.
			locked.transform.position = new Vector3(5, 5, 5);
			locked.transform.rotation = Quaternion.Euler(0, 75, 0);
			locked.transform.localScale = new Vector3(3, 3, 3);
			Frames(1);
			// x returns to 10 + 1 = 11 while the unlocked y and z keep 5. Vectors are compared as
			// strings so that Vector3's rounded formatting absorbs float noise.
			Assert.Equal(new Vector3(11, 5, 5).ToString(), locked.transform.position.ToString());
			Assert.Equal(30f, locked.transform.eulerAngles.y, 3);
			// Only y is locked to 2; x and z keep the 3 they were given.
			Assert.Equal(new Vector3(3, 2, 3).ToString(), locked.transform.localScale.ToString());
		}

		[Fact]
		public void RepeatedSoundRisesInPitchAndFallsBackAfterAPause()
		{
			NewScene();
			GameObject sound = Inactive(typeof(AudioSource), typeof(FrameTimeTransformComponent), typeof(PitchShiftOnRepeat));
			// A million times real time, so that one frame's pause lasts seconds on the sound's clock.
			Scene.Set(sound.GetComponent<FrameTimeTransformComponent>(), "localTimeScale", 1e6);
			var source = sound.GetComponent<AudioSource>();
			// Scene.Set's return value chains two writes on the same component; the new guid gives
			// this run an identity that no earlier test has used.
			Scene.Set(Scene.Set(sound.GetComponent<PitchShiftOnRepeat>(), "audioSource", source), "guid", Guid.NewGuid().ToString());
			var pitches = new List<double>();
			for (int i = 0; i < 4; i++)
			{
				// The first three activations happen within one frame. The fourth comes after a
				// frame, which lasts seconds at the clock's scale.
				if (i == 3)
					Frames(1);
				sound.SetActive(true);
				// Rounding to three places lets the list be compared exactly.
				pitches.Add(Math.Round(source.pitch, 3));
				sound.SetActive(false);
			}
			// Each repeat multiplies the pitch by about 1.072 (1.072² ≈ 1.149, 1.072³ ≈ 1.231).
			// After the pause the pitch falls back to the first step.
			Assert.Equal(new[] { 1.072, 1.149, 1.231, 1.072 }, pitches);
		}

		[Fact]
		public void RandomAudioClipPlaysEachClipOfItsGroup()
		{
			NewScene();
			// A fixed seed makes the 30 draws the same on every run.
			UnityEngine.Random.InitState(1);
			var clips = new List<AudioClip> { AudioClip.Create("a", 100, 1, 100, false), AudioClip.Create("b", 100, 1, 100, false), AudioClip.Create("c", 100, 1, 100, false) };
			GameObject player = Inactive(typeof(AudioSource), typeof(RandomAudioClip));
			var source = player.GetComponent<AudioSource>();
			Scene.Set(player.GetComponent<RandomAudioClip>(), "audioSource", source);
			Scene.Set(player.GetComponent<RandomAudioClip>(), "audioClips", Scene.Set(ScriptableObject.CreateInstance<AudioClipGroup>(), "assets", clips));
			var played = new HashSet<AudioClip>();
			for (int i = 0; i < 30; i++)
			{
				// Stopping first means isPlaying can only be true if this activation started
				// playback.
				source.Stop();
				player.SetActive(true);
				Assert.True(source.isPlaying);
				played.Add(source.clip);
				player.SetActive(false);
			}
			Assert.Equal(3, played.Count);
			// All three clips were played and nothing outside the group was.
			Assert.Subset(clips.ToHashSet(), played);
		}

		[Fact]
		public void RandomForcePushesWithinItsAmountAndCone()
		{
			NewScene();
			for (int i = 0; i < 20; i++)
			{
				GameObject pushed = Inactive(typeof(Rigidbody), typeof(RandomForce));
				// Turning 90° about y points the transform's forward along +x, which the angle
				// check measures against.
				pushed.transform.rotation = Quaternion.Euler(0, 90, 0);
				Scene.Set(pushed.GetComponent<RandomForce>(), "forceDirection", pushed.transform);
				pushed.SetActive(true);
				Vector3 velocity = pushed.GetComponent<Rigidbody>().velocity;
				// The push's strength lies between 0.5 and 1, with small allowances for rounding.
				Assert.InRange(velocity.magnitude, 0.4999f, 1.0001f);
				// The push stays within 45° of the forward direction.
				Assert.InRange(Vector3.Angle(Vector3.right, velocity), 0f, 45.01f);
			}
			// The widest spread pushes over the whole sphere, also backwards.
			UnityEngine.Random.InitState(1);
			var angles = new List<float>();
			for (int i = 0; i < 20; i++)
			{
				GameObject pushed = Inactive(typeof(Rigidbody), typeof(RandomForce));
				Scene.Set(Scene.Set(pushed.GetComponent<RandomForce>(), "forceDirection", pushed.transform), "spread", 1f);
				pushed.SetActive(true);
				angles.Add(Vector3.Angle(Vector3.forward, pushed.GetComponent<Rigidbody>().velocity));
			}
			// At least one of the 20 pushes must point more than 90° away from forward.
			Assert.Contains(angles, angle => angle > 90f);
		}

		[Fact]
		public void RandomInitialTransformTurnsAboutItsAxisAndScalesFromItsCurve()
		{
			NewScene();
			GameObject rock = Inactive(typeof(RandomInitialTransform));
			var random = rock.GetComponent<RandomInitialTransform>();
			Scene.Set(Scene.Set(random, "randomRotation", true), "rotationType", RandomInitialTransform.Axes.YAxis);
			Scene.Set(Scene.Set(random, "randomScale", true), "scaleDistribution", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 2)));
			rock.SetActive(true);
			// Turning only about y leaves the object's up vector where it was, within 0.05°.
			Assert.InRange(Vector3.Angle(Vector3.up, rock.transform.up), 0f, 0.05f);
			Vector3 scale = rock.transform.localScale;
			// The curve runs from 1 at 0 to 2 at 1, so every scale drawn from it lies between 1
			// and 2.
			Assert.InRange(scale.x, 1f, 2f);
			Assert.Equal(scale.x, scale.z);

			// Multiplying: each withdrawal from the pool multiplies the scale the object began with.
			UnityEngine.Random.InitState(1);
			GameObject template = Inactive(typeof(RandomInitialTransform));
			var multiplied = template.GetComponent<RandomInitialTransform>();
			Scene.Set(Scene.Set(multiplied, "randomScale", true), "scaleType", RandomInitialTransform.ScaleType.MultiplyOriginalValue);
			Scene.Set(multiplied, "scaleDistribution", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 2)));
			for (int i = 0; i < 5; i++)
			{
				GameObject copy = GameObjectPool.Withdraw(template);
				copy.SetActive(true);
				// A scale that stays between 1 and 2 on all five reuses shows the multiplier is
				// applied to the template's scale, not compounded on the last use's scale.
				Assert.InRange(copy.transform.localScale.x, 1f, 2f);
				GameObjectPool.Deposit(copy);
			}
		}

		[Fact]
		public void SnapToSurfaceLandsOnTheGroundBelow()
		{
			NewScene();
			// The 10 × 1 × 10 box centred at the origin has its top face at y = 0.5, which is
			// where the object should land.
			new GameObject("Ground", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(10, 1, 10);
			GameObject snapped = Inactive(typeof(SnapToSurface));
			snapped.transform.position = new Vector3(1, 2, 0);
			var snap = Scene.Set(snapped.GetComponent<SnapToSurface>(), "detectionOrigin", snapped.transform);
			// ~0 selects every layer. onlyInEditor is cleared so the snap runs during play.
			Scene.Set(Scene.Set(snap, "targetLayers", (LayerMask)~0), "onlyInEditor", false);
			snapped.SetActive(true);
			Frames(1);
			// The object keeps x and z and drops from y = 2 to the box's top at 0.5.
			Assert.Equal(new Vector3(1, 0.5f, 0).ToString(), snapped.transform.position.ToString());
		}

		// --- Pooling

		[Fact]
		public void PoolReusesDepositedObjectsAndTellsOnlyThoseOfTheirWithdrawal()
		{
			NewScene();
			UnityEngine.Random.InitState(1);
			GameObject template = Inactive();
			GameObject part = Scene.Child("Part", template.transform);
			part.AddComponent<Rigidbody>();
			// The force lives on a child, so each instance is found below with
			// GetComponentInChildren, which includes inactive objects.
			Scene.Set(part.AddComponent<RandomForce>(), "forceDirection", part.transform);
			// An active template: a new instance wakes, and pushes itself, as it is made.
			Engine.MakePrefab(template).SetActive(true);

			GameObject first = GameObjectPool.Withdraw(template);
			var body = first.GetComponentInChildren<Rigidbody>(true);
			// The first withdrawal builds a new instance, which pushed itself while being made.
			Assert.InRange(body.velocity.magnitude, 0.4999f, 1.0001f);
			GameObjectPool.Deposit(first);
			Assert.False(first.activeSelf);
			// Zeroing the velocity means the next check can only pass if the reused object pushed
			// again.
			body.velocity = Vector3.zero;
			// With an object deposited, a withdrawal reuses that same object instead of making a
			// new one.
			Assert.Same(first, GameObjectPool.Withdraw(template));
			Assert.InRange(body.velocity.magnitude, 0.4999f, 1.0001f);
			GameObject second = GameObjectPool.Withdraw(template);
			// first is out of the pool, so a second withdrawal has to make a new object.
			Assert.NotSame(first, second);

			GameObjectPool.Deposit(second);
			GameObjectPool.Deposit(first);
			UnityEngine.Object.DestroyImmediate(first);
			// first was deposited last but then destroyed, so the pool must skip it and hand back
			// second.
			Assert.Same(second, GameObjectPool.Withdraw(template));
		}

		// --- The console's command lines

		const string Print = "Aurora.ConsoleSystem.Console.PrintText ";

		[Fact]
		public void CommandLinesSplitIntoCallsAndGroupedArguments()
		{
			// Semicolons split the line into calls and the empty call from ";;" is ignored. The
			// line is echoed once, however many calls it holds.
			Assert.Equal(new[] { ">", "a", "b" }, Submit(Print + "a; " + Print + "b;;"));
			// Outer parentheses group their text into one argument and are stripped; the inner
			// parentheses and semicolon stay as literal text.
			Assert.Equal(new[] { ">", "x (y; z) w" }, Submit(Print + "(x (y; z) w)"));
			// The first line makes "say" an alias of the print command; the second calls it with a
			// grouped argument.
			Assert.Equal("hello world", Submit("Aurora.ConsoleSystem.Console.Alias say " + Print, "say (hello world)").Last());
		}

		[Fact]
		public void BlankOrUnbalancedLinesNeverThrow()
		{
			// Blank lines and lines of bare separators print nothing, not even an echo.
			Assert.Empty(Submit("   ", " ; ;", "\t"));
			// An unclosed group still yields its text, with the outer "(" dropped and the inner
			// one kept.
			Assert.Equal(new[] { ">", "a (b" }, Submit(Print + "(a (b"));
			// A stray leading ")" is ignored and a trailing ")" is dropped.
			Assert.Equal(new[] { ">", "c" }, Submit(") " + Print + "c)"));
			// Parentheses alone do not throw; they produce the console's no-match message.
			Assert.Equal(new[] { ">", "This console call does not match any known commands!" }, Submit("(((("));
		}

		// --- Helpers

		/// <summary>Submits console lines at the PlayerSafe level; returns what the console printed,
		/// each echo of a line as "&gt;".</summary>
		static List<string> Submit(params string[] lines)
		{
			var printed = new List<string>();
			// Echoes are mapped to ">" so that tests can tell them apart from printed text.
			Action<TextLogItem> log = item => printed.Add(item.Type == TextLogItemType.InputEcho ? ">" : item.Text);
			Console.NewEntryLogged += log;
			Console.CommandSafetyLevel = CommandSafetyLevel.PlayerSafe;
			try
			{
				foreach (string line in lines)
					Console.SubmitCommand(line);
			}
			finally
			{
				Console.NewEntryLogged -= log;
				// The finally always sets PlayerExposed, not the level that was in force on entry.
				Console.CommandSafetyLevel = CommandSafetyLevel.PlayerExposed;
			}
			return printed;
		}

		/// <summary>An inactive object: its scripts wake when it is activated, after their serialised
		/// fields are set, as when a scene is loaded.</summary>
		static GameObject Inactive(params Type[] components)
		{
			var go = new GameObject("Test Object");
			go.SetActive(false);
			foreach (Type type in components)
				go.AddComponent(type);
			return go;
		}

		/// <summary>Points an object's LocalisedText at its Text and the key "hello".</summary>
		static Text Localised(GameObject label)
		{
			object key = new LocalisedStringKey();
			// stringKey is non-public, so the key's text is written through reflection on a boxed
			// instance.
			typeof(LocalisedStringKey).GetField("stringKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(key, "hello");
			// Both writes chain on the component that Scene.Set returns.
			Scene.Set(Scene.Set(label.GetComponent<LocalisedText>(), "textField", label.GetComponent<Text>()), "stringKey", key);
			return label.GetComponent<Text>();
		}

		/// <summary>An empty scene, loaded as the host loads one (on the first load, after the
		/// BeforeSceneLoad methods that start Aurora's clocks).</summary>
		static void NewScene()
		{
			Engine.Reset();
			Engine.Load(new[] { typeof(Localisation).Assembly }, null);
		}

		static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Step(Session.FrameTime);
		}
	}
}
