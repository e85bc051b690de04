// The options screen, menu navigation and the menus' sound and decorations, built in code as the
// engine would load them (there are no scene or prefab files; art is left out): the settings panel
// with OptionsMenu and its controls under the canvas, shown in the Settings state as the menu
// animation shows it; the graphics settings; bloom tiers, motion blur and a second camera on the
// camera rig; colour-blind marks; the pad input module's axes, the main menu's neighbours, Back's
// neighbours per state and what play selects; the mouse/pad followers; the menu sound; the mixer
// and its snapshots; the menu decorations. Labels show what the screen and speakers would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using AmplifyBloom;
using Calnetra;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using static Host.Scene;

namespace Host
{
	public static class MenuScene
	{
		static Readout readout;
		static AudioMixer mixer;

		static string F(FormattableString text) => FormattableString.Invariant(text);

		static void Show(TextMeshProUGUI label, Func<string> read) => readout.lines.Add((label, read));

		static Animator Anim(GameObject go, params (string name, AnimatorControllerParameterType type)[] parameters)
		{
			var animator = go.AddComponent<Animator>();
			foreach (var p in parameters)
				animator.AddParameter(p.name, p.type);
			return animator;
		}

		// A straight line through the values at 600 and 1080 pixels of screen height.
		static AnimationCurve ByHeight(float at600, float at1080)
		{
			float slope = (at1080 - at600) / 480;
			return new AnimationCurve(new Keyframe(600, at600, slope, slope), new Keyframe(1080, at1080, slope, slope));
		}

		static IList ListOf(Type declaring, string nested) =>
			(IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(declaring.GetNestedType(nested, BindingFlags.NonPublic)));

		static object Entry(Type declaring, string nested) => Create(declaring.GetNestedType(nested, BindingFlags.NonPublic));

		public static void Build()
		{
			readout = new GameObject("Readout").AddComponent<Readout>();
			Transform screen = readout.transform;

			// The pad moves the selection on the game's combined axes.
			var module = GameObject.Find("EventSystem").AddComponent<StandaloneInputModule>();
			module.horizontalAxis = "XAxis_Combined";
			module.verticalAxis = "YAxis_Combined";

			Set(new GameObject("Graphics Settings").AddComponent<GraphicsSettings>(), "customResolutionList",
				new TextAsset(string.Join(Environment.NewLine, "1280x720", "1366x768", "1440x900", "2560x1440")));

			// The camera effects: three bloom tiers, motion blur, and a second camera under the shake.
			GameObject camera = GameObject.Find("Main Camera");
			new GameObject("Overlay Camera").AddComponent<Camera>().transform.SetParent(GameObject.Find("Screen Shake").transform, false);
			string[] tierNames = { "Low", "Medium", "High" };
			var tiers = new AmplifyBloomEffect[tierNames.Length];
			Array bloomSettings = Array.CreateInstance(typeof(BloomQualitySwap).GetNestedType("BloomSettings", BindingFlags.NonPublic), tiers.Length);
			for (int i = 0; i < tiers.Length; i++)
			{
				object tier = Entry(typeof(BloomQualitySwap), "BloomSettings");
				Set(tier, "baseComponent", tiers[i] = camera.AddComponent<AmplifyBloomEffect>());
				Set(Set(Set(tier, "intensity", ByHeight(0.4f * (i + 1), 0.6f * (i + 1))), "threshold", ByHeight(0.7f, 0.6f)), "lensStarburstIntensity", ByHeight(0.5f * i, i));
				Set(Set(tier, "lensGlareIntensity", ByHeight(0.25f * i, 0.5f * i)), "lensGlareStreakScale", ByHeight(0.8f, 1.2f));
				bloomSettings.SetValue(tier, i);
			}
			Set(camera.AddComponent<BloomQualitySwap>(), "bloomSettings", bloomSettings);
			var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
			profile.motionBlur.enabled = true;
			var postProcess = camera.AddComponent<PostProcessingBehaviour>();
			postProcess.profile = profile;
			Set(camera.AddComponent<MotionBlurToggle>(), "postProcess", postProcess);

			GameObject marks = new GameObject("Colour Blind Overlays");
			GameObject[] markObjects = { new GameObject("Multiball Mark"), new GameObject("Explosive Mark") };
			foreach (GameObject mark in markObjects)
				mark.transform.SetParent(marks.transform, false);
			Set(marks.AddComponent<ColourBlindToggle>(), "gameObjectsToToggle", markObjects);

			BuildOptions(out List<Selectable> controls);

			// Pad navigation: the main menu's column, Back into the options list, nothing in play.
			Selectable Button(string name) => GameScene.Canvas.Find(name).GetComponent<Selectable>();
			Selectable[] column = { Button("Start"), Button("Stats"), Button("Settings"), Button("Quit") };
			for (int i = 0; i < column.Length; i++)
				column[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = i > 0 ? column[i - 1] : null, selectOnDown = i + 1 < column.Length ? column[i + 1] : null };
			Selectable back = Button("Back");
			back.navigation = new Navigation { mode = Navigation.Mode.Explicit };
			var dynamic = back.gameObject.AddComponent<DynamicNavigation>();
			IList navigation = ListOf(typeof(DynamicNavigation), "NavigationState");
			object targets = Set(Set(Entry(typeof(DynamicNavigation), "NavigationTargets"), "selectOnUp", controls[controls.Count - 1]), "selectOnDown", controls[0]);
			navigation.Add(Set(Set(Entry(typeof(DynamicNavigation), "NavigationState"), "state", GameManager.GameState.Settings), "navigationTargets", targets));
			Set(Set(dynamic, "selectable", back), "navigationTargets", navigation);
			var defaults = GetField<IList>(GameScene.Canvas.GetComponent<DefaultSelectionController>(), "defaults");
			foreach (GameManager.GameState state in new[] { GameManager.GameState.Pregame, GameManager.GameState.Ingame })
				defaults.Add(Set(Entry(typeof(DefaultSelectionController), "SelectionInfo"), "gameState", state));

			// What follows the mouse and pad mode.
			GameObject promptObject = new GameObject("Input Prompt");
			Animator prompt = Anim(promptObject, ("Type", AnimatorControllerParameterType.Int));
			Set(promptObject.AddComponent<InputPrompt>(), "animator", prompt);
			GameObject shift = new GameObject("Input Shift");
			Set(shift.AddComponent<InputPositionShift>(), "animator", Anim(shift, ("ControlX", AnimatorControllerParameterType.Float), ("ControlY", AnimatorControllerParameterType.Float)));
			var raycaster = GameScene.Canvas.GetComponent<GraphicRaycaster>();
			Set(GameScene.Canvas.gameObject.AddComponent<MouseBlocker>(), "raycaster", raycaster);

			BuildAudio();
			float Value(string parameter) => mixer.GetFloat(parameter, out float value) ? value : 0;
			Show(GameScene.Label("Snapshot", screen), () => F($"{mixer.currentSnapshot?.name}: low-pass {Value("LowpassCutoff"):0} Hz, music intensity {Value("MusicIntensity"):0.0}"));
			Show(GameScene.Label("Volumes", screen), () => F($"master {Value("MasterVolume"):0.0} dB, music {Value("MusicVolume"):0.0} dB, effects {Value("EffectsVolume"):0.0} dB, interface {Value("InterfaceVolume"):0.0} dB"));

			// Decorations: a material on the menu backdrop, a property on the background layers, a
			// sliding arrow.
			GameObject backdrop = Child("Menu Backdrop", GameScene.Canvas);
			backdrop.AddComponent<CanvasRenderer>().SetMaterial(new Material { name = "Menu Glow" }, 0);
			var proxy = backdrop.AddComponent<CanvasMaterialProxy>();
			// Unnamed slots hold an empty name, as the scene file stores them.
			foreach (FieldInfo slot in typeof(CanvasMaterialProxy).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (slot.FieldType.Name.EndsWith("Property"))
					slot.SetValue(proxy, Set(Create(slot.FieldType), "name", ""));
			Set(proxy, "colorProperty0", Set(Set(Entry(typeof(CanvasMaterialProxy), "ColorProperty"), "name", "_GlowColor"), "value", new Color(0, 0.8f, 1, 1)));
			Set(proxy, "floatProperty0", Set(Set(Entry(typeof(CanvasMaterialProxy), "FloatProperty"), "name", "_Glow"), "value", 0.6f));
			GameObject background = new GameObject("Menu Background");
			var layers = new Renderer[2];
			for (int i = 0; i < layers.Length; i++)
			{
				layers[i] = new GameObject("Background Layer " + i).AddComponent<Renderer>();
				layers[i].transform.SetParent(background.transform, false);
			}
			Set(Set(background.AddComponent<MultiMaterialAnimate>(), "renderers", layers), "floatValue", 0.35f);
			GameObject arrows = new GameObject("Menu Arrows");
			GameObject arrow = new GameObject("Menu Arrow"), arrowTarget = new GameObject("Menu Arrow Target");
			arrow.transform.SetParent(arrows.transform, false);
			arrowTarget.transform.SetParent(arrows.transform, false);
			arrowTarget.transform.localPosition = new Vector3(0, 0.5f, 0);
			Set(Set(arrow.AddComponent<Slide>(), "moveTarget", arrowTarget.transform), "speed", 1f);

			// What the screen shows of the settings, the selection and the input mode.
			Show(GameScene.Label("Display", screen), () => F($"{Screen.width} x {Screen.height} {(Screen.fullScreen ? "fullscreen" : "windowed")}, antialiasing {QualitySettings.antiAliasing}x"));
			Show(GameScene.Label("Bloom Effect", screen), () =>
			{
				int on = Array.FindIndex(tiers, t => t.enabled);
				return on < 0 ? "off" : F($"{tierNames[on]}: intensity {tiers[on].OverallIntensity:0.00}, threshold {tiers[on].OverallThreshold:0.00}, starburst {tiers[on].LensStarburstStrength:0.00}, glare {tiers[on].LensGlareInstance.Intensity:0.00} x{tiers[on].LensGlareInstance.OverallStreakScale:0.00}");
			});
			Show(GameScene.Label("Motion Blur Effect", screen), () => postProcess.profile.motionBlur.enabled ? "on" : "off");
			Show(GameScene.Label("Colour Blind Marks", screen), () => markObjects[0].activeSelf ? "shown" : "hidden");
			Show(GameScene.Label("Sensitivity", screen), () => F($"screen shake x{GraphicsSettings.ScreenShake:0.00}, mouse {ControlSettings.MouseSensitivity:0.00}, keyboard {ControlSettings.KeyboardSensitivity:0.0}, controller {ControlSettings.ControllerSensitivity:0.0}"));
			Show(GameScene.Label("Selected", screen), () => EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null ? EventSystem.current.currentSelectedGameObject.name : "none");
			string[] promptNames = { "mouse", "keyboard", "controller" };
			Show(GameScene.Label("Input Mode", screen), () => F($"{(Calnetra.Mouse.Active ? "mouse" : "pad")}, {promptNames[prompt.GetInteger("Type")]} prompt, pointer {(raycaster.enabled ? "on" : "off")}"));
		}

		// The settings panel: each control a child of the options list, one under the other, its
		// value shown on its own label; shown in the Settings state only.
		static void BuildOptions(out List<Selectable> controls)
		{
			GameObject panel = Child("Options", GameScene.Canvas, active: false);
			panel.transform.position = new Vector3(400, 300, 0);
			var scroll = panel.AddComponent<ScrollRect>();
			scroll.viewport = (RectTransform)Child("Options Viewport", panel.transform).transform;
			scroll.viewport.sizeDelta = new Vector2(600, 300);
			scroll.content = (RectTransform)Child("Options Content", scroll.viewport).transform;
			var options = panel.AddComponent<OptionsMenu>();
			Set(options, "optionsScrollRect", scroll);
			GameScene.Canvas.gameObject.AddComponent<SettingsPanelClip>().panel = panel;

			var list = controls = new List<Selectable>();
			T Control<T>(string name, string field) where T : Selectable
			{
				GameObject go = Child(name, scroll.content);
				((RectTransform)go.transform).sizeDelta = new Vector2(500, 25);
				go.transform.localPosition = new Vector3(0, 110 - 30 * list.Count, 0);
				T control = go.AddComponent<T>();
				list.Add(control);
				Set(options, field, control);
				return control;
			}
			void Dropdown(string name, string field, params string[] choices)
			{
				var dropdown = Control<TMP_Dropdown>(name, field);
				dropdown.captionText = dropdown.gameObject.AddComponent<TextMeshProUGUI>();
				dropdown.options = new List<TMP_Dropdown.OptionData>(Array.ConvertAll(choices, c => new TMP_Dropdown.OptionData(c)));
			}
			void Toggle(string name, string field)
			{
				var toggle = Control<Toggle>(name, field);
				Show(toggle.gameObject.AddComponent<TextMeshProUGUI>(), () => toggle.isOn ? "on" : "off");
			}
			void Slider(string name, string field, float min, float max)
			{
				var slider = Control<Slider>(name, field);
				slider.minValue = min;
				slider.maxValue = max;
				Show(slider.gameObject.AddComponent<TextMeshProUGUI>(), () => F($"{slider.value:0.00}"));
			}

			Dropdown("Resolution", "resolutionDropdown");
			Toggle("Fullscreen", "fullscreenToggle");
			Dropdown("Bloom", "bloomQualityDropdown", "Low", "Medium", "High");
			Toggle("Antialiasing", "antialiasingToggle");
			Toggle("Motion Blur", "motionBlurToggle");
			Toggle("Colour Blind", "colourblindToggle");
			Slider("Screen Shake Strength", "screenShakeSlider", 0, 1);
			foreach (string channel in new[] { "Master", "Music", "Effects", "Interface" })
				Slider(channel + " Volume", channel.ToLowerInvariant() + "Volume", 0, 1);
			Slider("Mouse Sensitivity", "mouseSensitivity", 0.01f, 0.5f);
			Slider("Keyboard Sensitivity", "keyboardSensitivity", 1, 40);
			Slider("Controller Sensitivity", "controllerSensitivity", 1, 40);

			Selectable back = GameScene.Canvas.Find("Back").GetComponent<Selectable>();
			for (int i = 0; i < list.Count; i++)
				list[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = i > 0 ? list[i - 1] : back, selectOnDown = i + 1 < list.Count ? list[i + 1] : back };
		}

		// The menu sound and the mixer with its snapshots (one per kind of screen, one for pause,
		// three for the phases of a game, one for near death), built once and kept across scene
		// loads, as one audio object for the whole run.
		static void BuildAudio()
		{
			if (mixer != null)
				return;
			var audio = new GameObject("Menu Audio");
			UnityEngine.Object.DontDestroyOnLoad(audio);

			// The menu sound: a clip picked and played as the pooled object is enabled.
			var clips = ScriptableObject.CreateInstance<Aurora.Unity.AudioClipGroup>();
			GetField<List<AudioClip>>(clips, "assets").Add(AudioClip.Create("Menu Swap", 17640, 1, 44100, false));
			GameObject sound = new GameObject("Menu Swap Sound");
			var caption = sound.AddComponent<Caption>();
			caption.source = sound.AddComponent<AudioSource>();
			caption.label = GameScene.Label("Menu Sound", sound.transform);
			Set(Set(sound.AddComponent<Aurora.Unity.RandomAudioClip>(), "audioClips", clips), "audioSource", caption.source);
			sound.AddComponent<DestroyAfterTime>().timeUntilDestroy = 0.5f;
			UnityEngine.Object.DontDestroyOnLoad(sound);
			Set(audio.AddComponent<MenuSoundController>(), "menuSwapSound", Engine.MakePrefab(sound));

			mixer = new AudioMixer { name = "Mixer" };
			AudioMixerSnapshot Snapshot(string name, float lowPass, float intensity)
			{
				var snapshot = new AudioMixerSnapshot(mixer, name);
				snapshot.values["LowpassCutoff"] = lowPass;
				snapshot.values["MusicIntensity"] = intensity;
				return snapshot;
			}
			AudioMixerSnapshot menu = Snapshot("Menu", 22000, 0), submenu = Snapshot("Submenu", 3000, 0), early = Snapshot("Early Game", 22000, 1);
			var controller = audio.AddComponent<AudioSnapshotController>();
			IList states = ListOf(typeof(AudioSnapshotController), "AudioMixerState");
			foreach (var (state, snapshot) in new[] { (GameManager.GameState.PreCredits, menu), (GameManager.GameState.MainMenu, menu), (GameManager.GameState.PostGame, menu), (GameManager.GameState.EndGame, menu), (GameManager.GameState.Pregame, early),
				(GameManager.GameState.Settings, submenu), (GameManager.GameState.Stats, submenu), (GameManager.GameState.FriendScoreboardDetail, submenu), (GameManager.GameState.WorldRankingDetail, submenu), (GameManager.GameState.AccountLevelDetail, submenu) })
				states.Add(Set(Set(Entry(typeof(AudioSnapshotController), "AudioMixerState"), "gameState", state), "snapshot", snapshot));
			Set(Set(controller, "mixerStates", states), "pauseMixerState", Snapshot("Paused", 800, 0));
			Set(Set(controller, "earlyGameSnapshot", early), "midGameSnapshot", Snapshot("Mid Game", 22000, 2));
			Set(Set(controller, "lateGameSnapshot", Snapshot("Late Game", 22000, 3)), "nearDeathSnapshot", Snapshot("Near Death", 500, 3));
			Set(controller, "customLowPassTransition", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0)));
		}

		/// <summary>Writes what the screen shows on labels, read again every frame.</summary>
		sealed class Readout : MonoBehaviour
		{
			public readonly List<(TMP_Text label, Func<string> read)> lines = new List<(TMP_Text, Func<string>)>();

			void LateUpdate()
			{
				foreach (var (label, read) in lines)
					label.text = read();
			}
		}

		/// <summary>The menu animation's part for the settings panel: shown in the Settings state.</summary>
		sealed class SettingsPanelClip : MonoBehaviour
		{
			public GameObject panel;

			void Update() => panel.SetActive(GameManager.CurrentGameState == GameManager.GameState.Settings);
		}

		/// <summary>What the speaker plays, as a caption: the clip's name once it plays.</summary>
		sealed class Caption : MonoBehaviour
		{
			public AudioSource source;
			public TMP_Text label;

			void LateUpdate()
			{
				if (source.isPlaying)
					label.text = "plays " + source.clip.name;
			}
		}
	}
}
