// The game's scene and prefabs, built in code as the engine would load them (there are no scene
// or prefab files; art is left out): the playfield, paddle, ball, brick groups, the managers,
// the camera rig, the HUD, the intro and the main menu's buttons.
using Calnetra;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scene;

namespace Host
{
	public static class GameScene
	{
		// The ball is on the built-in Ignore Raycast layer, so the probes it casts from inside
		// itself find the surface it hit and not the ball; the physics settings let balls pass
		// through each other.
		public const int BricksLayer = 8, BallLayer = 2;

		public static GameManager GameManager { get; private set; }
		public static Transform Canvas { get; private set; }

		static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = new Vector3(x, y, 0);
			return go;
		}

		static Animator Anim(GameObject go, params (string name, AnimatorControllerParameterType type)[] parameters)
		{
			var animator = go.AddComponent<Animator>();
			foreach (var p in parameters)
				animator.AddParameter(p.name, p.type);
			return animator;
		}

		static T Box<T>(GameObject go, float width, float height, bool trigger = false) where T : Collider2D
		{
			var box = go.AddComponent<BoxCollider2D>();
			box.size = new Vector2(width, height);
			box.isTrigger = trigger;
			return box as T;
		}

		static AnimationCurve Curve(params float[] timeValue)
		{
			var curve = new AnimationCurve();
			for (int i = 0; i + 1 < timeValue.Length; i += 2)
			{
				float slope = i + 3 < timeValue.Length ? (timeValue[i + 3] - timeValue[i + 1]) / (timeValue[i + 2] - timeValue[i]) : i >= 2 ? (timeValue[i + 1] - timeValue[i - 1]) / (timeValue[i] - timeValue[i - 2]) : 0;
				curve.AddKey(new Keyframe(timeValue[i], timeValue[i + 1], slope, slope));
			}
			return curve;
		}

		public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
		{
			var label = Child(name, parent).AddComponent<TextMeshProUGUI>();
			label.text = text;
			return label;
		}

		/// <summary>A button wired to a method of a scene object, as the scene file wires it.</summary>
		public static Button Button(string name, Transform parent, Object target, string method)
		{
			var button = Child(name, parent).AddComponent<Button>();
			button.onClick.AddPersistentListener(target, method);
			return button;
		}

		static GameObject Effect(string name, float lifetime)
		{
			var go = new GameObject(name);
			go.AddComponent<DestroyAfterTime>().timeUntilDestroy = lifetime;
			return Engine.MakePrefab(go);
		}

		public static void Build()
		{
			Engine.SetLayerName(BricksLayer, "Bricks");
			Physics2D.IgnoreLayerCollision(BallLayer, BallLayer);

			// EventRecorder first: other objects read its Instance in their Awake.
			new GameObject("Event Recorder").AddComponent<EventRecorder>();

			GameObject effect = Effect("Effect", 0.5f);
			GameObject sound = Effect("Sound", 0.5f);
			sound.AddComponent<AudioSource>();

			// Playfield: walls at ±5 and the top, the death trigger below.
			foreach (var (name, x, y, w, h) in new[] { ("Left Wall", -5.5f, 0f, 1f, 10f), ("Right Wall", 5.5f, 0f, 1f, 10f), ("Top Wall", 0f, 4f, 12f, 1f) })
			{
				GameObject wall = Obj(name, null, x, y);
				Box<BoxCollider2D>(wall, w, h);
				Set(wall.AddComponent<Wall>(), "animator", Anim(wall, ("GameState", AnimatorControllerParameterType.Int), ("Hit", AnimatorControllerParameterType.Trigger)));
				wall.GetComponent<Wall>().onHitSoundPrefab = sound;
			}
			GameObject deathWall = Obj("Death Wall", null, 0, -4.5f);
			Box<BoxCollider2D>(deathWall, 12, 1, trigger: true);
			Set(deathWall.AddComponent<DeathWall>(), "animator", Anim(deathWall, ("GameState", AnimatorControllerParameterType.Int)));
			Transform spawnMarker = Obj("Brick Spawn Height", null, 0, 3.5f).transform;

			// The ball.
			GameObject ballPrefab = Obj("Ball");
			ballPrefab.layer = BallLayer;
			ballPrefab.AddComponent<Rigidbody2D>().gravityScale = 0;
			ballPrefab.AddComponent<CircleCollider2D>().radius = 0.075f;
			var ball = ballPrefab.AddComponent<Ball>();
			ball.initialSpeed = 5;
			ball.maximumSpeed = 7;
			ball.timeUntilMaxSpeed = 180;
			ball.paddleBoostSpeed = 2;
			ball.paddleBoostDuration = 0.4f;
			ball.bounceVerticalVelocityAdd = 0.5f;
			ball.bounceEffectPrefab = effect;
			ball.destructionEffectPrefab = effect;
			ball.ballAnimator = Anim(ballPrefab, ("GameState", AnimatorControllerParameterType.Int), ("Oldest", AnimatorControllerParameterType.Bool), ("Hit", AnimatorControllerParameterType.Trigger));
			Engine.MakePrefab(ballPrefab);

			// The paddle, carrying a new ball.
			GameObject paddlePrefab = Obj("Paddle");
			paddlePrefab.AddComponent<Rigidbody2D>().isKinematic = true;
			var paddle = paddlePrefab.AddComponent<Paddle>();
			Set(paddle, "paddleReflectionAngle", Curve(0, 0, 1, 60));
			Set(paddle, "paddleCollider", Box<BoxCollider2D>(paddlePrefab, 1.5f, 0.25f, trigger: true));
			Set(paddle, "ballSpawnLocation", Obj("Ball Spawn", paddlePrefab.transform, 0, 0.25f).transform);
			Set(paddle, "ballPrefab", ballPrefab);
			Set(paddle, "destructionPrefab", effect);
			Set(paddle, "animator", Anim(paddlePrefab, ("Hit", AnimatorControllerParameterType.Trigger), ("TimeSlow", AnimatorControllerParameterType.Bool), ("Turn", AnimatorControllerParameterType.Int)));
			Set(paddle, "onHitSoundPrefab", sound);
			Set(paddle, "paddlePositionArtPrefab", Engine.MakePrefab(new GameObject("Paddle Target")));
			Set(paddle, "vortexBaseLocation", Obj("Vortex Base", paddlePrefab.transform).transform);
			Set(paddle, "vortexMidLocation", Obj("Vortex Mid", paddlePrefab.transform).transform);
			Set(paddle, "vortexPaddleBaseLocation", Obj("Vortex Paddle Base", paddlePrefab.transform).transform);
			Engine.MakePrefab(paddlePrefab);

			// Point drops and explosions.
			GameObject pointsPrefab = Obj("Points");
			pointsPrefab.AddComponent<Rigidbody2D>().gravityScale = 0.5f;
			var pointsCollider = pointsPrefab.AddComponent<CircleCollider2D>();
			pointsCollider.radius = 0.1f;
			pointsCollider.isTrigger = true;
			var points = Set(pointsPrefab.AddComponent<Points>(), "collider", pointsCollider);
			points.collectEffect = effect;
			Anim(pointsPrefab, ("Speed", AnimatorControllerParameterType.Float));
			Engine.MakePrefab(pointsPrefab);
			GameObject explosionPrefab = Obj("Explosion");
			explosionPrefab.AddComponent<Explosion>();
			explosionPrefab.AddComponent<DestroyAfterTime>().timeUntilDestroy = 1;
			Engine.MakePrefab(explosionPrefab);

			// Brick data and the brick groups.
			var brickData = ScriptableObject.CreateInstance<BrickData>();
			var general = Create<BrickData.GeneralData>();
			Set(Set(Set(general, "createdOnBounce", effect), "pointsDropPrefab", pointsPrefab), "createdOnRemove", effect);
			Set(brickData, "generalBrickData", general);
			Set(brickData, "typeSpecificBrickData", new System.Collections.Generic.List<BrickData.TypeSpecificData>
			{
				TypeData(Brick.BrickType.Normal),
				TypeData(Brick.BrickType.MultiBall, ballPrefab),
				TypeData(Brick.BrickType.Explosive, explosionPrefab),
			});

			GameObject Group(string name, params float[] xs)
			{
				GameObject group = Obj(name);
				Set(Set(Set(group.AddComponent<BrickGroup>(), "mirrorAllBricks", true), "preceduralHealth", true), "additionalTopSpacing", 0.1f);
				foreach (float x in xs)
				{
					GameObject brick = Obj("Brick", group.transform, x, 0);
					brick.layer = BricksLayer;
					Box<BoxCollider2D>(brick, 1.4f, 0.4f);
					brick.AddComponent<Rigidbody2D>().isKinematic = true;
					Animator animator = Anim(brick, ("HP", AnimatorControllerParameterType.Int), ("Type", AnimatorControllerParameterType.Int));
					Set(Set(brick.AddComponent<Brick>(), "animator", animator), "brickData", brickData);
				}
				return Engine.MakePrefab(group);
			}
			var spawnSettings = ScriptableObject.CreateInstance<BrickGroupSpawnSettings>();
			var groupOfGroups = Create(typeof(BrickGroupSpawnSettings).GetNestedType("BrickGroupGroup", System.Reflection.BindingFlags.NonPublic));
			Set(groupOfGroups, "spawnChance", 1f);
			Set(groupOfGroups, "brickGroupPrefabs", new System.Collections.Generic.List<BrickGroup>
			{
				Group("Row Group", 0.8f, 2.4f, 4.0f).GetComponent<BrickGroup>(),
				Group("Centre Group", 0f, 1.6f, 3.2f).GetComponent<BrickGroup>(),
			});
			var groups = System.Array.CreateInstance(groupOfGroups.GetType(), 1);
			groups.SetValue(groupOfGroups, 0);
			Set(Set(spawnSettings, "groups", groups), "probabilityRetainedOnSpawn", 1f);

			// The game manager and the animators it drives.
			GameObject manager = Obj("Game Manager");
			manager.SetActive(false);
			GameManager = manager.AddComponent<GameManager>();
			Set(GameManager, "targetBrickHealthPerQuarterUnit", Curve(0, 0.4f, 40, 1.2f));
			Set(GameManager, "paddlePrefab", paddlePrefab);
			Set(GameManager, "menuAnimator", Anim(Obj("Menu"), ("GameState", AnimatorControllerParameterType.Int), ("Pause", AnimatorControllerParameterType.Bool), ("ScoreGained", AnimatorControllerParameterType.Trigger), ("ScoreDrained", AnimatorControllerParameterType.Bool)));
			Set(GameManager, "fastForwardAnimator", Anim(Obj("Fast Forward"), ("Active", AnimatorControllerParameterType.Bool), ("Progress", AnimatorControllerParameterType.Float)));
			Set(GameManager, "brickSpawnHeightMarker", spawnMarker);
			Set(GameManager, "brickGroupSpawnSettings", spawnSettings);
			foreach (var (field, value) in new[] { ("initialBrickDescendSpeed", 0.1f), ("maximumBrickDescendSpeed", 0.3f), ("timeUntilMaxBrickDescendSpeed", 60f), ("brickSpeedUpSpeedIncrease", 1.5f) })
				Set(GameManager, field, value);
			manager.SetActive(true);

			GameObject combo = Obj("Combo");
			combo.SetActive(false);
			Set(combo.AddComponent<ComboController>(), "comboBarAnimator", Anim(combo, ("Progress", AnimatorControllerParameterType.Float), ("scoreIncrease", AnimatorControllerParameterType.Trigger), ("scoreDecrease", AnimatorControllerParameterType.Trigger), ("GameState", AnimatorControllerParameterType.Int), ("Paused", AnimatorControllerParameterType.Bool)));
			foreach (var (field, value) in new[] { ("onFireScoreRequirement", 1500f), ("standardMaxMultiplier", 1.5f), ("onFireMultiplier", 2f), ("scoreDrainRate", 400f) })
				Set(combo.GetComponent<ComboController>(), field, value);
			combo.SetActive(true);

			GameObject warningPrefab = Obj("Brick Warning");
			Set(warningPrefab.AddComponent<BrickWarning>(), "animator", Anim(warningPrefab, ("proximity", AnimatorControllerParameterType.Float)));
			Engine.MakePrefab(warningPrefab);
			GameObject warnings = Obj("Brick Warnings");
			warnings.SetActive(false);
			Set(Set(Set(warnings.AddComponent<BrickWarningController>(), "warningPrefab", warningPrefab.GetComponent<BrickWarning>()), "warningSound", warnings.AddComponent<AudioSource>()), "warningSoundVolume", 0.5f);
			warnings.SetActive(true);

			// The camera rig: the controller on the root, the shake on its own transform, the camera.
			GameObject rig = Obj("Camera Rig");
			rig.SetActive(false);
			var cameraController = rig.AddComponent<CameraController>();
			Set(cameraController, "returnToNormalCurve", Curve(0, 1, 1, 0));
			Set(cameraController, "slowMotionAmount", Curve(0, 1, 1, 0.2f));
			Set(cameraController, "focusPositionAmount", Curve(0, 0, 1, 1));
			Set(cameraController, "focusFOVAmount", Curve(0, 0, 1, 1));
			Set(cameraController, "timeSlowAudio", rig.AddComponent<AudioSource>());
			cameraController.parallaxScale = 0.1f;
			cameraController.parallaxSmoothTime = 0.2f;
			GameObject shake = Obj("Screen Shake", rig.transform);
			var screenShake = shake.AddComponent<ScreenShake>();
			foreach (string field in new[] { "ballHitWallShake", "ballHitBrickShake", "ballDestroysBrickShake", "explosionShake", "ballHitPaddleShake", "newBallShake", "ballLostShake", "deathShake" })
				Set(screenShake, field, 0.2f);
			Obj("Main Camera", shake.transform).AddComponent<Camera>();
			rig.SetActive(true);

			GameObject sky = Obj("Skybox");
			Set(sky.AddComponent<Calnetra.Skybox>(), "skyboxAnimator", Anim(sky, ("State", AnimatorControllerParameterType.Int), ("gameTimer", AnimatorControllerParameterType.Float), ("Speed", AnimatorControllerParameterType.Float)));

			// The HUD and the menu, on one canvas.
			Canvas = Child("Canvas", null).transform;
			Canvas.gameObject.AddComponent<Canvas>();
			Canvas.gameObject.AddComponent<GraphicRaycaster>();
			var scoreText = Child("Score", Canvas).AddComponent<ScoreText>();
			scoreText.textMesh = scoreText.gameObject.AddComponent<TextMeshProUGUI>();
			GameObject scoreBar = Child("Score Bar", Canvas);
			scoreBar.SetActive(false);
			Animator scoreBarAnimator = Anim(scoreBar, ("GameState", AnimatorControllerParameterType.Int), ("scoreIncrease", AnimatorControllerParameterType.Trigger), ("scoreDecrease", AnimatorControllerParameterType.Trigger), ("Progress", AnimatorControllerParameterType.Float), ("Paused", AnimatorControllerParameterType.Bool));
			Set(scoreBar.AddComponent<ScoreBar>(), "animator", scoreBarAnimator);
			scoreBar.SetActive(true);
			GameObject drain = Child("Score Drain", Canvas);
			drain.SetActive(false);
			var drainAnimate = drain.AddComponent<ScoreDrainAnimate>();
			Set(drainAnimate, "scorebar", Anim(Child("Drain Bar", drain.transform), ("GameState", AnimatorControllerParameterType.Int), ("Progress", AnimatorControllerParameterType.Float), ("scoreDecrease", AnimatorControllerParameterType.Trigger)));
			Set(drainAnimate, "mainAnimator", GetField<Animator>(GameManager, "menuAnimator"));
			Set(drainAnimate, "scoreText", Label("Final Score", drain.transform));
			drain.SetActive(true);
			GameObject prompt = Child("Play Prompt", Canvas);
			prompt.SetActive(false);
			var playText = prompt.AddComponent<RandomPlayText>();
			Set(playText, "text", prompt.AddComponent<TextMeshProUGUI>());
			Set(playText, "textOptions", new[] { "Press A to launch", "Click to serve", "Go!" });
			Set(playText, "displayDefaultText", true);
			Set(playText, "defaultText", "Press A or click to launch the ball");
			Set(playText, "pauseText", "Paused");
			Set(playText, "trackingID", "PlayPromptShown");
			prompt.SetActive(true);

			var buttons = new System.Collections.Generic.Dictionary<string, Button>();
			foreach (var (name, method) in new[] { ("Start", "StartGame"), ("Stats", "OpenStats"), ("Settings", "OpenSettings"), ("Back", "ReturnToDefaultMenu"), ("Main Menu", "ReturnToMainMenu"), ("Restart", "RestartGame"), ("Quit", "QuitGame") })
				buttons[name] = Button(name, Canvas, GameManager, method);

			// What each menu selects first, and the selection while paused.
			var selection = Canvas.gameObject.AddComponent<DefaultSelectionController>();
			Set(selection, "onPausedSelect", buttons["Start"]);
			var defaults = GetField<System.Collections.IList>(selection, "defaults");
			System.Type infoType = typeof(DefaultSelectionController).GetNestedType("SelectionInfo", System.Reflection.BindingFlags.NonPublic);
			foreach (var (state, button) in new[] { (GameManager.GameState.MainMenu, "Start"), (GameManager.GameState.PostGame, "Restart"), (GameManager.GameState.Settings, "Back"), (GameManager.GameState.Stats, "Back") })
				defaults.Add(Set(Set(Create(infoType), "gameState", state), "selection", buttons[button]));

			BuildIntro();
		}

		static BrickData.TypeSpecificData TypeData(Brick.BrickType type, GameObject created = null)
		{
			var data = Create<BrickData.TypeSpecificData>();
			Set(data, "brickType", type);
			if (created != null)
			{
				GetField<System.Collections.Generic.List<GameObject>>(data, "createdOnBallDestruction").Add(created);
				GetField<System.Collections.Generic.List<GameObject>>(data, "createdOnExplosiveDestruction").Add(created);
			}
			return data;
		}

		// The two logos; their animation clips end by themselves (the host plays the clips' part).
		static void BuildIntro()
		{
			GameObject intro = Obj("Intro Credits");
			intro.SetActive(false);
			var controller = intro.AddComponent<IntroCreditsController>();
			Animator pelleria = Anim(Obj("Pelleria Logo", intro.transform), ("PelleriaStart", AnimatorControllerParameterType.Trigger), ("PelleriaEnd", AnimatorControllerParameterType.Trigger));
			Animator otherWorld = Anim(Obj("OtherWorld Logo", intro.transform), ("OtherWorldEnd", AnimatorControllerParameterType.Trigger));
			Set(Set(controller, "pelleriaAnimator", pelleria), "otherWorldAnimator", otherWorld);
			var clips = intro.AddComponent<IntroClips>();
			clips.intro = controller;
			clips.pelleria = pelleria;
			clips.otherWorld = otherWorld;
			intro.SetActive(true);
		}

		/// <summary>The intro's animation clips: each logo plays for two seconds; the first ends
		/// with its animation event, the second in the state the controller waits for.</summary>
		sealed class IntroClips : MonoBehaviour
		{
			public IntroCreditsController intro;
			public Animator pelleria, otherWorld;
			float pelleriaStart = -1, otherWorldStart = -1;

			void Update()
			{
				float now = Time.unscaledTime;
				if (pelleriaStart < 0 && pelleria.GetBool("PelleriaStart"))
					pelleriaStart = now;
				if (pelleriaStart >= 0 && otherWorldStart < 0 && (pelleria.GetBool("PelleriaEnd") || now - pelleriaStart > 2))
				{
					if (!pelleria.GetBool("PelleriaEnd"))
						intro.PelleriaEnded();
					otherWorldStart = now;
				}
				if (otherWorldStart >= 0 && !otherWorld.GetBool("OtherWorldEnd") && now - otherWorldStart > 2)
					otherWorld.SetState(0, "OtherWorld Next");
			}
		}
	}
}
