/*
 * Drives the main menu, the settings screen and the menu-side screens through typed host commands,
 * then checks what the scene shows, what the host printed and the state the game's static settings
 * classes hold. Each test starts from Run.Game, mostly through Menus, which also answers the name
 * prompt so that it no longer holds the selection. Objects are found by their scene names, and
 * private fields and methods are reached by reflection where no public member shows the state.
 * Settings live in one data folder shared by the whole run, so tests that change them set them
 * back before they end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calnetra;
using Host;
using TMPro;
using Torvalia;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AudioSettings = Calnetra.AudioSettings;
using Object = UnityEngine.Object;

namespace Tests
{
	public class MenuTests
	{
		/// <summary>The main menu with the name prompt answered, so that it no longer holds the selection.</summary>
		static Run Menus()
		{
			var run = Run.Game();
			// Each try types a name and submits it, then waits 0.1 s, for at most 50 tries, about
			// 5 s of game time; once the modal closes, the loop stops early.
			for (int i = 0; i < 50 && NameEntryModal.Active; i++)
				run.Type("type Calla", "press Return", "wait 0.1");
			return run;
		}

		/// <summary>
		/// GameObject.Find returns null for a missing name, so a label that is absent from the
		/// scene fails the test with an exception rather than an assertion.
		/// </summary>
		static string Shown(string label) => GameObject.Find(label).GetComponent<TMP_Text>().text;

		static string Selected() => Shown("Selected");

		/// <summary>
		/// The mixer is reached through the pause snapshot the controller holds in a private field,
		/// since a snapshot carries its mixer.
		/// </summary>
		static AudioMixer Mixer() => Scene.GetField<AudioMixerSnapshot>(Object.FindObjectOfType<AudioSnapshotController>(), "pauseMixerState").audioMixer;

		[Fact]
		public void EachOptionChangesWhatItNames()
		{
			var run = Menus();
			Int2 resolution = GraphicsSettings.Resolution;
			bool fullscreen = GraphicsSettings.Fullscreen, colourBlind = GraphicsSettings.ColourBlind;
			int bloom = GraphicsSettings.BloomLevel, antialiasing = GraphicsSettings.AntialiasingLevel;
			float shake = GraphicsSettings.ScreenShake, master = AudioSettings.GetMasterVolume(), mouse = ControlSettings.MouseSensitivity, keyboard = ControlSettings.KeyboardSensitivity, pad = ControlSettings.ControllerSensitivity;
			run.Type("click Settings", "wait 0.1");
			// Picks a size other than the current one, so that setting it is a real change: a
			// 1366-wide screen goes to 1440 x 900, and any other width goes to 1366 x 768.
			var (width, height) = Screen.width == 1366 ? (1440, 900) : (1366, 768);
			int size = GraphicsSettings.AvailableResolutions.ToList().FindIndex(r => r.width == width && r.height == height);
			// Bloom is first set to the value it does not have and then to 1, so the last set is a
			// change even when bloom already started at 1.
			string screen = run.Type("set Resolution " + size, "set Bloom " + (bloom == 1 ? 0 : 1), "set Bloom 1", "click Fullscreen", "click Antialiasing", "click Motion Blur", "click Colour Blind",
				"set Screen Shake Strength 0.3", "set Master Volume 0.5", "set Mouse Sensitivity 0.3", "set Keyboard Sensitivity 10", "set Controller Sensitivity 30", "wait 0.1");
			Assert.Contains($"[Resolution] {width} x {height}", screen);
			// Fullscreen is expected flipped, and antialiasing flipped between off and 16x,
			// because each option was clicked once.
			Assert.Equal($"{width} x {height} {(fullscreen ? "windowed" : "fullscreen")}, antialiasing {(antialiasing > 0 ? 0 : 16)}x", Shown("Display"));
			// The expected bloom intensity grows with height: 768 gives 0.8 + 0.4 × 168 / 480 =
			// 0.94, and 900 gives 0.8 + 0.4 × 300 / 480 = 1.05.
			Assert.StartsWith(System.FormattableString.Invariant($"Medium: intensity {0.8f + 0.4f * (height - 600) / 480:0.00}"), Shown("Bloom Effect"));
			Assert.Equal("on", Shown("Motion Blur"));
			Assert.Equal("off", Shown("Motion Blur Effect"));
			Assert.Equal(colourBlind ? "hidden" : "shown", Shown("Colour Blind Marks"));
			Assert.Equal("screen shake x0.30, mouse 0.30, keyboard 10.0, controller 30.0", Shown("Sensitivity"));
			// A volume of 0.5 is expected to read -6.0 dB, which is 20·log10(0.5) ≈ -6.02 rounded.
			Assert.StartsWith("master -6.0 dB", Shown("Volumes"));
			AudioSettings.SetMasterVolume(0);
			Mixer().GetFloat("MasterVolume", out float silent);
			AudioSettings.SetMasterVolume(2);
			Mixer().GetFloat("MasterVolume", out float full);
			// The test expects volumes outside 0 to 1 to be held to that range: 0 puts the mixer
			// at -80 dB, and 2 puts it at 0 dB and reads back as 1.
			Assert.Equal((-80f, 0f, 1f), (silent, full, AudioSettings.GetMasterVolume()));

			// Settings persist in the data folder that every test shares, so each value changed
			// here is set back to what it was before the test.
			GraphicsSettings.Resolution = resolution;
			GraphicsSettings.Fullscreen = fullscreen;
			GraphicsSettings.BloomLevel = bloom;
			GraphicsSettings.AntialiasingLevel = antialiasing;
			GraphicsSettings.ColourBlind = colourBlind;
			GraphicsSettings.ScreenShake = shake;
			AudioSettings.SetMasterVolume(master);
			ControlSettings.MouseSensitivity = mouse;
			ControlSettings.KeyboardSensitivity = keyboard;
			ControlSettings.ControllerSensitivity = pad;
		}

		[Fact]
		public void SettingsFileIsReadBackAndACutFileKeepsWhatCameBeforeTheCut()
		{
			var run = Menus();
			float music = AudioSettings.GetMusicVolume();
			run.Type("click Settings", "set Music Volume 0.25");
			MethodInfo write = typeof(SyncedPlayerPrefs).GetMethod("WriteToFile", BindingFlags.NonPublic | BindingFlags.Static), read = typeof(SyncedPlayerPrefs).GetMethod("ReadFromFile", BindingFlags.NonPublic | BindingFlags.Static);
			// The music volume of 0.25 is written out, then overwritten in memory with 1; reading
			// the file again must bring back 0.25, which shows that the read replaced the memory
			// value.
			write.Invoke(null, null);
			SyncedPlayerPrefs.SetFloat("MusicVolume", 1);
			read.Invoke(null, null);
			Assert.Equal(0.25f, SyncedPlayerPrefs.GetFloat("MusicVolume"));

			string path = Path.Combine(Application.dataPath, "settings", "settings.sav");
			byte[] file = File.ReadAllBytes(path);
			string log = "";
			Application.LogCallback logged = (text, trace, type) => log += text;
			Application.logMessageReceived += logged;
			// The file is cut by its last byte. The read must log its failure and still leave the
			// 0.25 stored before the cut.
			File.WriteAllBytes(path, file[..^1]);
			read.Invoke(null, null);
			Application.logMessageReceived -= logged;
			Assert.Contains("Read of settings failed!", log);
			Assert.Equal(0.25f, SyncedPlayerPrefs.GetFloat("MusicVolume"));

			// The whole file is written back and read, then the old music volume is saved, so
			// later tests see the settings as they were.
			File.WriteAllBytes(path, file);
			read.Invoke(null, null);
			AudioSettings.SetMusicVolume(music);
			write.Invoke(null, null);
		}

		[Fact]
		public void ResolutionListTakesCustomSizesWithinTheScreensAndTheSizeIsClamped()
		{
			Run.Game();
			var sizes = GraphicsSettings.AvailableResolutions.Select(r => (r.width, r.height)).ToList();
			// The list must already be sorted by width, then by height, with no repeats, because
			// it is compared with its own distinct, ordered copy.
			Assert.Equal(sizes.Distinct().OrderBy(s => s.width).ThenBy(s => s.height), sizes);
			Assert.Contains((1366, 768), sizes);
			Assert.DoesNotContain((2560, 1440), sizes);
			Assert.Contains((Screen.width, Screen.height), sizes);

			var settings = Object.FindObjectOfType<GraphicsSettings>();
			TextAsset custom = Scene.GetField<TextAsset>(settings, "customResolutionList");
			// The custom list mixes CRLF and LF line ends; after the rebuild, 1440 x 900 must
			// appear. The original asset is put back straight after the rebuild.
			Scene.Set(settings, "customResolutionList", new TextAsset("1366x768\r\n1440x900\n"));
			typeof(GraphicsSettings).GetMethod("RebuildAvailableResolutionList", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Scene.Set(settings, "customResolutionList", custom);
			Assert.Contains(GraphicsSettings.AvailableResolutions, r => (r.width, r.height) == (1440, 900));

			Int2 resolution = GraphicsSettings.Resolution;
			// An out-of-range size is expected to be clamped, to 15360 wide and 0 high, before the
			// original size is set back.
			GraphicsSettings.Resolution = new Int2(20000, -5);
			Assert.Equal((15360, 0), (Screen.width, Screen.height));
			GraphicsSettings.Resolution = resolution;
		}

		[Fact]
		public void PadMovesTheSelectionThroughTheMenusAndEachMenuChangePlaysTheMenuSound()
		{
			var run = Menus();
			run.Type("click Settings", "click Back", "wait 0.1");
			Assert.Equal("Start", Selected());
			// Holding down for 0.55 s repeats the move: the printed selections pass Stats on the
			// way from Start to Settings.
			string screen = run.Type("hold YAxis_Combined -1", "wait 0.55", "hold YAxis_Combined 0");
			Assert.Contains("[Selected] Stats", screen);
			Assert.Equal("Settings", Selected());

			screen = run.Type("press Submit", "wait 0.1");
			Assert.Contains("state: Settings", screen);
			Assert.Contains("[Menu Sound] plays Menu Swap", screen);
			Assert.Equal("Back", Selected());
			run.Type("hold YAxis_Combined 1", "hold YAxis_Combined 0");
			Assert.Equal("Controller Sensitivity", Selected());
			// Two single steps down from Controller Sensitivity are expected to end on Resolution.
			run.Type("hold YAxis_Combined -1", "hold YAxis_Combined 0", "hold YAxis_Combined -1", "hold YAxis_Combined 0");
			Assert.Equal("Resolution", Selected());

			// During play nothing is selected; pausing selects Start and plays the menu sound, and
			// pausing again clears the selection.
			Assert.Contains("[Selected] none", run.Type("click Start", "wait 0.1"));
			screen = run.Type("press Start_1", "wait 0.1");
			Assert.Contains("[Menu Sound] plays Menu Swap", screen);
			Assert.Equal("Start", Selected());
			Assert.Contains("[Selected] none", run.Type("press Start_1", "wait 0.1"));
		}

		[Fact]
		public void ASelectionMadeAsAMenuOpensStaysOnceTheMenuShows()
		{
			var run = Menus();
			run.Type("click Settings");
			GameObject master = GameObject.Find("Master Volume");
			run.Type("click Back", "wait 0.1");
			// The selection is set in the same frame the settings menu opens, before it shows, and
			// it must not be replaced by the menu's default selection.
			GameManager.Instance.OpenSettings();
			EventSystem.current.SetSelectedGameObject(master);
			run.Type("wait 0.1");
			Assert.Equal("Master Volume", Selected());
		}

		[Fact]
		public void PadOpensADropdownPicksFromItsListAndTheOptionsScrollToTheSelection()
		{
			var run = Menus();
			Int2 resolution = GraphicsSettings.Resolution;
			// Opening settings a second time and stepping up moves to an item near the bottom, so
			// the options content scrolls to a positive y; stepping down twice must scroll it back
			// toward the top.
			run.Type("click Settings", "click Back", "click Settings", "hold YAxis_Combined 1", "hold YAxis_Combined 0");
			var content = (RectTransform)GameObject.Find("Options Content").transform;
			float scrolled = content.anchoredPosition.y;
			Assert.True(scrolled > 0);
			run.Type("hold YAxis_Combined -1", "hold YAxis_Combined 0", "hold YAxis_Combined -1", "hold YAxis_Combined 0");
			Assert.True(content.anchoredPosition.y < scrolled);

			// The next index is the one after the current resolution, or the one before it when
			// the current one is last. Holding index − next, which is -1 for the index after,
			// moves one item down the open list.
			int index = GraphicsSettings.GetCurrentResolutionIndex(), next = index + 1 < GraphicsSettings.AvailableResolutions.Count ? index + 1 : index - 1;
			run.Type("press Submit", "hold YAxis_Combined " + (index - next), "hold YAxis_Combined 0");
			Assert.StartsWith("Item " + next, Selected());
			run.Type("press Submit");
			Assert.Equal(next, GraphicsSettings.GetCurrentResolutionIndex());
			// After a pick the dropdown closes and the selection goes back to the dropdown itself;
			// Back_1 closes a dropdown opened again.
			Assert.Equal("Resolution", Selected());

			run.Type("press Submit");
			var dropdown = GameObject.Find("Resolution").GetComponent<TMP_Dropdown>();
			Assert.True(dropdown.IsExpanded);
			run.Type("press Back_1", "wait 0.1");
			Assert.False(dropdown.IsExpanded);
			GraphicsSettings.Resolution = resolution;
		}

		[Fact]
		public void MouseAndPadModesAreFollowedAndHoveringSelects()
		{
			var run = Menus();
			run.Type("click Settings", "hold Mouse X 1", "hold Mouse X 0");
			Assert.Equal("mouse, mouse prompt, pointer on", Shown("Input Mode"));
			// With the pointer at the screen centre, the input shift animator is expected to hold
			// zero on both axes.
			Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			run.Type("wait 0.1");
			Animator shift = GameObject.Find("Input Shift").GetComponent<Animator>();
			Assert.Equal((0f, 0f), (shift.GetFloat("ControlX"), shift.GetFloat("ControlY")));
			Input.mousePosition = GameObject.Find("Music Volume").transform.position;
			run.Type("wait 0.1");
			Assert.Equal("Music Volume", Selected());

			// Controller axis input switches to pad mode and moves the selection from the hovered
			// Music Volume up to Master Volume; the shift animator then follows that item's
			// height.
			run.Type("hold YAxis_Controller 1", "hold YAxis_Combined 1", "hold YAxis_Combined 0", "hold YAxis_Controller 0", "wait 2");
			Assert.Equal("pad, controller prompt, pointer off", Shown("Input Mode"));
			Assert.Equal("Master Volume", Selected());
			Assert.Equal(GameObject.Find("Master Volume").transform.position.y, shift.GetFloat("ControlY"), 0);
			// A selection cleared in pad mode must come back to the last selected item.
			EventSystem.current.SetSelectedGameObject(null);
			run.Type("wait 0.1");
			Assert.Equal("Master Volume", Selected());
		}

		[Fact]
		public void MixerMovesBetweenSnapshotsWithTheStatePauseAndNearDeath()
		{
			var run = Menus();
			run.Type("wait 0.6");
			Assert.Equal("Menu: low-pass 22000 Hz, music intensity 0.0", Shown("Snapshot"));
			run.Type("click Settings", "wait 0.6");
			Assert.Equal("Submenu: low-pass 3000 Hz, music intensity 0.0", Shown("Snapshot"));
			run.Type("click Start", "wait 0.6", "press Start_1", "wait 0.6");
			Assert.Equal("Paused: low-pass 800 Hz, music intensity 0.0", Shown("Snapshot"));
			run.Type("press Start_1", "wait 0.1", "press A_1", "wait 0.6");
			Assert.Equal("Early Game: low-pass 22000 Hz, music intensity 1.0", Shown("Snapshot"));

			// Every ball is placed low on the field and moving down, so within 0.03 s the mixer is
			// expected to switch to the Near Death snapshot.
			foreach (Ball ball in Ball.allBalls)
			{
				ball.transform.position = new Vector3(3, -3, 0);
				ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -5);
			}
			run.Type("wait 0.03");
			Assert.Equal("Near Death", Mixer().currentSnapshot.name);
		}

		[Fact]
		public void CamerasReturnFromZoomTogether()
		{
			var run = Menus();
			run.Type("click Start", "press A_1", "wait 0.1", "click Main Menu");
			Camera[] cameras = GameObject.Find("Camera Rig").GetComponentsInChildren<Camera>();
			// All cameras of the rig are zoomed to 12. After 0.2 s they must have left 12
			// together, matching to three decimals, and after one more second they must be back at
			// 34.
			foreach (Camera camera in cameras)
				camera.fieldOfView = 12;
			run.Type("wait 0.2");
			Assert.NotEqual(12f, cameras[0].fieldOfView);
			Assert.Equal(cameras[0].fieldOfView, cameras[1].fieldOfView, 3);
			run.Type("wait 1");
			Assert.Equal(34f, cameras[1].fieldOfView, 3);
		}

		[Fact]
		public void BackdropMaterialTakesTheProxysValues()
		{
			var run = Menus();
			Material material = GameObject.Find("Menu Backdrop").GetComponent<CanvasRenderer>().GetMaterial();
			Assert.Equal("Menu Glow", material.name);
			Assert.Equal((new Color(0, 0.8f, 1, 1), 0.6f), (material.GetColor("_GlowColor"), material.GetFloat("_Glow")));

			// A copy of the backdrop must get its own material, and destroying the copy must
			// destroy that material too, which Unity's null comparison shows.
			GameObject copy = Object.Instantiate(GameObject.Find("Menu Backdrop"), GameScene.Canvas);
			run.Type("wait 0.1");
			Material copied = copy.GetComponent<CanvasRenderer>().GetMaterial();
			Assert.NotSame(material, copied);
			Object.Destroy(copy);
			run.Type("wait 0.1");
			Assert.True(copied == null);
		}

		/// <summary>The object behind a handler: its target, or the component a closure was made in.</summary>
		static object Owner(object target) => target == null || !target.GetType().Name.StartsWith("<>c__DisplayClass") ? target
			: target.GetType().GetFields().Select(f => Owner(f.GetValue(target))).FirstOrDefault(o => o is Object);

		[Fact]
		public void ScreensOfAnUnloadedSceneLeaveTheGamesEventsAndStats()
		{
			var run = Menus();
			run.Type("click Settings", "click Back", "click Stats", "click Back", "click Start", "press A_1", "wait 0.5", "press Start_1", "press Start_1", "wait 0.1");
			// A second menu audio object, as a scene holding one would bring.
			GameObject audio = Object.Instantiate(GameObject.Find("Menu Audio"));
			run.Type("wait 0.1");
			Object.Destroy(audio);
			run.Type("wait 0.1");
			Engine.Reset();

			var events = Run.StaticEvents().Select(f => (Delegate)f.GetValue(null));
			var stats = ((IDictionary)typeof(PlayFabStatManager).GetField("statValues", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Values.Cast<object>()
				.Select(stat => (Delegate)stat.GetType().GetField("OnChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stat));
			var screens = new HashSet<Type> { typeof(AudioSnapshotController), typeof(MenuSoundController), typeof(DefaultSelectionController), typeof(DynamicNavigation),
				typeof(MotionBlurToggle), typeof(BloomQualitySwap), typeof(RandomPlayText), typeof(Calnetra.Skybox), typeof(StatsDetailDisplay),
				typeof(PostGameCelebrationText), typeof(ChallengeCompletionIconController) };
			// Handlers come both from the static events and from each stat's private OnChanged
			// delegate. Owner resolves a closure to the component it was made in, and Unity's ==
			// null keeps only destroyed objects; no destroyed object of the listed screen types
			// may remain.
			Assert.Empty(events.Concat(stats).Where(d => d != null).SelectMany(d => d.GetInvocationList()).Select(h => Owner(h.Target)).OfType<Object>()
				.Where(o => o == null && screens.Contains(o.GetType())).Select(o => o.GetType().Name));
		}

		[Fact]
		public void BackgroundLayersTakeTheAnimatedValueWhileActive()
		{
			var run = Menus();
			GameObject layer = GameObject.Find("Background Layer 1");
			// Layer 1 is inactive when the animated value changes to 0.8, so only layer 0 takes
			// it, while layer 1 still holds 0.35.
			layer.SetActive(false);
			Scene.Set(Object.FindObjectOfType<MultiMaterialAnimate>(), "floatValue", 0.8f);
			run.Type("wait 0.1");
			var block = new MaterialPropertyBlock();
			GameObject.Find("Background Layer 0").GetComponent<Renderer>().GetPropertyBlock(block);
			Assert.Equal(0.8f, block.GetFloat("_Value"));
			layer.GetComponent<Renderer>().GetPropertyBlock(block);
			Assert.Equal(0.35f, block.GetFloat("_Value"));
		}

		[Fact]
		public void ArrowSlidesToItsTargetAndBack()
		{
			var run = Menus();
			Transform arrow = GameObject.Find("Menu Arrow").transform;
			// 24 samples taken every 0.05 s cover 1.2 s; the arrow must stay within 0 to 0.5 and
			// come near both ends.
			var heights = Enumerable.Range(0, 24).Select(i => { run.Type("wait 0.05"); return arrow.localPosition.y; }).ToList();
			Assert.All(heights, y => Assert.InRange(y, 0f, 0.5f));
			Assert.True(heights.Min() < 0.05f && heights.Max() > 0.45f);
		}

		[Fact]
		public void SkyFollowsTheStateTheGameTimeAndFastForward()
		{
			var run = Menus();
			Animator sky = GameObject.Find("Skybox").GetComponent<Animator>();
			run.Type("click Settings");
			Assert.Equal((int)GameManager.GameState.Settings, sky.GetInteger("State"));
			run.Type("click Start", "wait 0.5", "press A_1", "wait 0.5");
			Assert.Equal(GameManager.GameTimer, sky.GetFloat("gameTimer"));
			GameManager.Instance.KillAllBricks();
			// After all bricks are killed, the test waits up to 40 × 0.05 = 2 s for fast forward
			// to begin before it reads the sky's speed.
			for (int i = 0; i < 40 && !GameManager.IsFastForwarding; i++)
				run.Type("wait 0.05");
			Assert.Equal(10f, sky.GetFloat("Speed"));
		}

		[Fact]
		public void PlayPromptShowsAnOptionOnLaunchAndThePauseText()
		{
			var run = Menus();
			Assert.Contains("[Play Prompt] Paused", run.Type("click Start", "press Start_1", "wait 0.1"));
			string screen = run.Type("press Start_1", "press A_1", "wait 0.1");
			// The launch prompt may show any one of these four texts, and the test accepts each of
			// them.
			Assert.Matches(@"\[Play Prompt\] (Press A to launch|Click to serve|Go!|Press A or click to launch the ball)\n", screen);
		}
	}
}
