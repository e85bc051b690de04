// One run of the game on the stand-in engine: load, typed commands, screen printing, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public sealed class Session
	{
		/// <summary>
		/// One frame in seconds; each Engine.Step advances by it, and wait turns seconds into a
		/// frame count with it.
		/// </summary>
		public const float FrameTime = 1f / 60f;
		readonly TextWriter output;
		readonly Dictionary<Component, string> shownLabels = new Dictionary<Component, string>();
		/// <summary>
		/// The last printed state and score start at Invalid and -1, so the first print reports
		/// both unless the game holds exactly these; shownPlayfield starts null, which no built
		/// line equals.
		/// </summary>
		Calnetra.GameManager.GameState shownState = Calnetra.GameManager.GameState.Invalid;
		int shownScore = -1;
		string shownPlayfield;

		public Session(string dataFolder, TextWriter output)
		{
			this.output = output;
			Application.dataPath = dataFolder;
		}

		public void Start()
		{
			Engine.Load(new[] { typeof(Aurora.ConsoleSystem.Console).Assembly }, Scene.Build);
			Frames(1);
		}

		public void Quit() => Engine.Quit();

		/// <summary>
		/// Steps every frame first and prints once after, so a change that appears and reverts
		/// within one batch is never printed; a count of zero steps nothing but still prints.
		/// </summary>
		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Step(FrameTime);
			PrintChanges();
		}

		/// <summary>Runs one typed command: wait, press, hold, click, set or type.</summary>
		public void Run(string line)
		{
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "wait":
					// Seconds round to whole frames, at least one: "wait 0.5" gives 0.5 / (1/60) =
					// 30 frames, and "wait 0" gives 1. It returns here because Frames already
					// printed.
					Frames(Math.Max(1, (int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / FrameTime)));
					return;
				case "press":
					Input.Press(rest);
					break;
				case "hold":
					// The last space splits key from seconds, so "hold left shift 0.5" holds "left
					// shift" for 0.5.
					int split = rest.LastIndexOf(' ');
					Input.Hold(rest.Substring(0, split), float.Parse(rest.Substring(split + 1), CultureInfo.InvariantCulture));
					break;
				case "type":
					GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
					if (selected != null && selected.GetComponent<InputField>() is InputField field)
						field.Type(rest);
					else if (selected != null && selected.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField tmpField)
						tmpField.Type(rest);
					else
					{
						// Rejected commands return before the closing Frames(1), so no frame runs
						// for them.
						output.WriteLine("no input field is selected");
						return;
					}
					break;
				case "click":
					GameObject clicked = GameObject.Find(rest);
					if (clicked == null)
					{
						output.WriteLine("no active control named " + rest);
						return;
					}
					// Handlers are called directly on the named object with no raycast, so a
					// control covered by another still gets the click.
					foreach (IPointerClickHandler handler in clicked.GetComponents<IPointerClickHandler>())
						handler.OnPointerClick(new PointerEventData(EventSystem.current));
					break;
				case "set":
					// The last space splits name from value: "set Music Volume 0.75" finds "Music
					// Volume". With no space, or only a leading one, at is not above zero and
					// nothing is looked up.
					int at = rest.LastIndexOf(' ');
					GameObject control = at > 0 ? GameObject.Find(rest.Substring(0, at)) : null;
					string value = at > 0 ? rest.Substring(at + 1) : "";
					if (control == null)
					{
						output.WriteLine("no active control named " + rest);
						return;
					}
					// The first matching component wins; dropdowns take an option index and
					// toggles true or false, and a control with none of these is left as is but
					// still gets a frame.
					if (control.GetComponent<Slider>() is Slider slider)
						slider.value = float.Parse(value, CultureInfo.InvariantCulture);
					else if (control.GetComponent<TMPro.TMP_Dropdown>() is TMPro.TMP_Dropdown dropdown)
						dropdown.value = int.Parse(value);
					else if (control.GetComponent<Toggle>() is Toggle toggle)
						toggle.isOn = bool.Parse(value);
					else if (control.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField input)
						input.text = value;
					break;
				default:
					output.WriteLine("unknown command: " + words[0]);
					return;
			}
			Frames(1);
		}

		// Prints every label on an active object whose text changed since it was last shown; a
		// label that only grew shows what was added.
		void PrintChanges()
		{
			if (Calnetra.GameManager.CurrentGameState != shownState)
				output.WriteLine("state: " + (shownState = Calnetra.GameManager.CurrentGameState));
			if (Calnetra.GameManager.CurrentScore != shownScore)
				output.WriteLine("score: " + (shownScore = Calnetra.GameManager.CurrentScore));
			// The playfield as the screen would show it: bricks, balls, the combo bar, danger warnings,
			// fast-forward, slow motion, pause.
			Animator combo = GameObject.Find("Combo")?.GetComponent<Animator>();
			int warnings = UnityEngine.Object.FindObjectsOfType<Calnetra.BrickWarning>().Length;
			string playfield = $"bricks {UnityEngine.Object.FindObjectsOfType<Calnetra.Brick>().Length}, balls {Calnetra.Ball.allBalls.Count}, combo {(combo != null ? combo.GetFloat("Progress") / 10 : 0):0}%"
				+ (warnings > 0 ? $", {warnings} warnings" : "") + (Calnetra.GameManager.IsFastForwarding ? ", fast-forward" : "")
				+ (Calnetra.CameraController.FocusAmount > 0 ? ", slow motion" : "") + (Calnetra.GameManager.Paused ? ", paused" : "");
			// The line is compared whole, so any changed part reprints all of it, such as "bricks
			// 12, balls 1, combo 42%, 2 warnings, paused".
			if (playfield != shownPlayfield)
				output.WriteLine("playfield: " + (shownPlayfield = playfield));
			foreach (Component label in UnityEngine.Object.FindObjectsOfType<Component>().Where(c => c is Text || c is TMPro.TMP_Text))
			{
				string text = label is Text t ? t.text : ((TMPro.TMP_Text)label).text;
				shownLabels.TryGetValue(label, out string old);
				if (text == old)
					continue;
				shownLabels[label] = text;
				// Growth is found by prefix: old "Loading" and new "Loading", a line break, "Done"
				// print "+ Done", with line breaks at the join dropped; an empty or unrelated old
				// text prints the whole new text.
				string shown = old != null && old.Length > 0 && text.StartsWith(old) ? "+ " + text.Substring(old.Length).TrimStart('\r', '\n') : text;
				output.WriteLine("[" + label.name + "] " + shown);
			}
		}
	}
}
