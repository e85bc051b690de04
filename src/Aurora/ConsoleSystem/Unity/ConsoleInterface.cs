/*
 * Drives the in-game console UI. The backquote key shows or hides it; while visible, each frame
 * keeps the input field focused, drains queued log entries into pooled text blocks, and turns
 * arrow, tab and enter presses into selection changes or submissions on Console.CurrentUserInput.
 * Typing goes the other way: onValueChanged feeds text and caret into Console.CurrentUserInput and
 * rebuilds the history rows and nested prediction tree from the selected context. Log entries pass
 * through a locked queue before any UI is touched.
 */
using Aurora.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Aurora.ConsoleSystem.Unity
{
	[AddComponentMenu("")]
	public class ConsoleInterface : MonoBehaviour
	{
		#region --Initialisation--
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialise()
		{
		}
		#endregion

		#region --Log Handling--
		/// <summary>
		/// Registered on Application.logMessageReceivedThreaded, so it can run on any thread, and
		/// it only forwards text to Console. The stack trace is appended to every message at
		/// AllStackTrace, or only to asserts, errors and exceptions at ErrorStackTrace.
		/// </summary>
		private static void UnityLogMessageReceived(string condition, string stackTrace, LogType type)
		{
			if (Console.DebugInfoLevel > DebugInfoLevel.NoOutput)
			{
				string text = string.Empty;
				bool isError = type == LogType.Assert || type == LogType.Error || type == LogType.Exception;

				if (Console.DebugInfoLevel == DebugInfoLevel.AllStackTrace || (Console.DebugInfoLevel == DebugInfoLevel.ErrorStackTrace && isError))
					text = condition + Environment.NewLine + stackTrace;
				else
					text = condition;

				if (type == LogType.Log)
					Console.PrintText(text);
				if (type == LogType.Warning)
					Console.PrintWarning(text);
				if (isError)
					Console.PrintError(text);
			}
		}
		
		/// <summary>
		/// Returns every log block to the pool and drops the current one, so the next entry starts
		/// a fresh block; being static, it reaches them through consoleInstance.
		/// </summary>
		[CommandSafetyLevel(CommandSafetyLevel.PlayerExposed)]
		private static void ClearConsole()
		{
			foreach (TextLogItemDisplay itemDisplay in consoleInstance.allTextLogEntries)
			{
				GameObjectPool.Deposit(itemDisplay.gameObject);
			}
			consoleInstance.allTextLogEntries.Clear();
			consoleInstance.currentTextLogEntry = null;
		}
		#endregion

		#region --Unity Messages--
		private void Awake()
		{
			// Only the first instance is kept in consoleInstance; a later one destroys its own
			// component.
			if (consoleInstance == null)
				consoleInstance = this;
			else
			{
				Destroy(this);
				Debug.LogError(string.Format("Second instance of {0} created! This is not supported! Destroying second instance...", nameof(ConsoleInterface)), this);
			}

			Application.logMessageReceivedThreaded += UnityLogMessageReceived;
			inputField.onValueChanged.AddListener(OnInputChanged);
			Console.NewEntryLogged += Console_NewEntryLogged;

			GameObjectPool.InitialisePool(commandPredictionTemplate, 20);
			GameObjectPool.InitialisePool(commandHistoryTemplate, 20);
			GameObjectPool.InitialisePool(textLogEntryTemplate, 20);
		}

		private void OnDestroy()
		{
			Console.NewEntryLogged -= Console_NewEntryLogged;
			inputField.onValueChanged.RemoveListener(OnInputChanged);
			Application.logMessageReceivedThreaded -= UnityLogMessageReceived;
		}

		private void Console_NewEntryLogged(TextLogItem newEntry)
		{
			// The lock pairs with DequeueLogItem, which drains the queue during Update; the queue
			// is the only hand-off between this handler and the UI.
			lock (threadedLogQueue)
			{
				threadedLogQueue.Enqueue(newEntry);
			}
		}
		
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.BackQuote))
				ToggleConsole();

			// Logs are drained and keys handled only while the console is visible; entries keep
			// queuing while it is hidden.
			if (toggleParent.activeInHierarchy)
				UpdateConsole();
		}
		#endregion

		#region --Serializable Fields--
		[SerializeField]
		private InputField inputField = null;
		[SerializeField]
		private Transform logTextParent = null;
		[SerializeField]
		private GameObject toggleParent = null;
		[SerializeField]
		private GameObject textLogEntryTemplate = null;

		[SerializeField]
		private GameObject commandPredictionTemplate = null;
		[SerializeField]
		private ScrollRect predictionScrollRect = null;

		[SerializeField]
		private GameObject commandHistoryTemplate = null;
		[SerializeField]
		private ScrollRect historyScrollRect = null;

		[SerializeField]
		private Text userInputDisplay = null;
		[SerializeField]
		private GameObject userInputHighlighter = null;
		#endregion

		#region --Private Fields--
		private static ConsoleInterface consoleInstance;

		/// <summary>
		/// Log blocks oldest first, capped at 50 by ProcessQueuedLogs.
		/// </summary>
		private Queue<TextLogItemDisplay> allTextLogEntries = new Queue<TextLogItemDisplay>();
		private Queue<TextLogItem> threadedLogQueue = new Queue<TextLogItem>();

		private List<CommandPredictionItemDisplay> commandPredictionObjects = new List<CommandPredictionItemDisplay>();
		private List<CommandHistoryItemDisplay> commandHistoryObjects = new List<CommandHistoryItemDisplay>();

		/// <summary>
		/// True while code writes to the input field, so OnInputChanged ignores the callbacks that
		/// causes.
		/// </summary>
		private bool supressChangeCallback;
		/// <summary>
		/// Object selected before the console opened, given focus back when it closes.
		/// </summary>
		private GameObject lastSelectedObject;
		/// <summary>
		/// Block that new log lines are appended to; null before the first entry and after
		/// ClearConsole.
		/// </summary>
		private TextLogItemDisplay currentTextLogEntry;
		#endregion

		#region --Private Methods--
		private void ProcessQueuedLogs()
		{
			TextLogItem newEntry = DequeueLogItem();
			while (newEntry != null)
			{
				// A new block starts when none exists or the current one passed 2000 characters;
				// the check comes before appending, so a block can end somewhat over that length.
				if (currentTextLogEntry == null
					|| currentTextLogEntry.TextComponent.text.Length > 2000)
				{
					GameObject textEntryObject = GameObjectPool.Withdraw(textLogEntryTemplate);
					textEntryObject.SetActive(true);

					currentTextLogEntry = textEntryObject.GetComponent<TextLogItemDisplay>();
					currentTextLogEntry.TextComponent.text = string.Empty;

					currentTextLogEntry.transform.SetParent(logTextParent, false);
					currentTextLogEntry.transform.SetAsLastSibling();

					allTextLogEntries.Enqueue(currentTextLogEntry);
				}
				else
					currentTextLogEntry.TextComponent.text += Environment.NewLine;

				// Each entry is wrapped in a colour tag for its type; Information gets none.
				if (newEntry.Type == TextLogItemType.Error)
					currentTextLogEntry.TextComponent.text += "<color=red>";
				else if (newEntry.Type == TextLogItemType.Warning)
					currentTextLogEntry.TextComponent.text += "<color=orange>";
				else if (newEntry.Type == TextLogItemType.HelpHeader)
					currentTextLogEntry.TextComponent.text += "<color=lime>";
				else if (newEntry.Type == TextLogItemType.InputEcho)
					currentTextLogEntry.TextComponent.text += "<color=cyan>";

				// NullifyRichText stops markup inside the message from acting as tags, so only the
				// colour tags above take effect.
				currentTextLogEntry.TextComponent.text += NullifyRichText(newEntry.Text);

				if (newEntry.Type != TextLogItemType.Information)
					currentTextLogEntry.TextComponent.text += "</color>";

				// Past 50 blocks the oldest is destroyed, so the 51st block removes the first.
				if (allTextLogEntries.Count > 50)
					Destroy(allTextLogEntries.Dequeue().gameObject);
				newEntry = DequeueLogItem();
			}
		}

		/// <summary>
		/// Returns null when the queue is empty, which ends the loop in ProcessQueuedLogs.
		/// </summary>
		private TextLogItem DequeueLogItem()
		{
			TextLogItem logItem = null;
			lock (threadedLogQueue)
			{
				if (threadedLogQueue.Count > 0)
					logItem = threadedLogQueue.Dequeue();
			}
			return logItem;
		}

		private void ToggleConsole()
		{
			toggleParent.SetActive(!toggleParent.activeSelf);
			if (toggleParent.activeInHierarchy)
			{
				// Remembers the current selection, then focuses the field with empty text and the
				// caret at the end; setting the text raises onValueChanged, so OnInputChanged also
				// resets the console input and the lists.
				if (EventSystem.current != null)
				{
					lastSelectedObject = EventSystem.current.currentSelectedGameObject;
					inputField.Select();
					inputField.text = string.Empty;
					inputField.MoveTextEnd(shift: false);
				}
			}
			else
			{
				if (EventSystem.current != null)
					EventSystem.current.SetSelectedGameObject(lastSelectedObject);

				lastSelectedObject = null;
				// Closing resets Console.CurrentUserInput directly; the field itself is only
				// emptied on the next open.
				Console.CurrentUserInput.Text = string.Empty;
				Console.CurrentUserInput.CaretIndex = 0;
			}
		}

		private void UpdateConsole()
		{
			//Force Focus
			if (EventSystem.current != null)
			{
				// Any other selection, such as a click elsewhere, is taken back each frame so
				// typing reaches the input field.
				if (EventSystem.current.currentSelectedGameObject != inputField.gameObject)
				{
					inputField.Select();
					inputField.MoveTextEnd(shift: false);
				}
				if (!inputField.isFocused)
				{
					inputField.ActivateInputField();
					inputField.MoveTextEnd(shift: false);
				}
			}

			//Process Logs
			ProcessQueuedLogs();

			//Track change in position.
			bool keyUp = Input.GetKeyDown(KeyCode.UpArrow);
			bool keyDown = Input.GetKeyDown(KeyCode.DownArrow);
			bool tab = Input.GetKeyDown(KeyCode.Tab);

			// On up or down the caret is put back to the stored index, so these keys step through
			// the lists instead of moving the caret.
			if (keyUp || keyDown)
				inputField.caretPosition = Console.CurrentUserInput.CaretIndex;

			// A caret move by any other means updates the stored index and rebuilds the rows from
			// whichever context is selected afterwards.
			if (Console.CurrentUserInput.CaretIndex != inputField.caretPosition)
			{
				Console.CurrentUserInput.CaretIndex = inputField.caretPosition;
				RebuildPredictionAndHistory();
			}

			//Process Keyboard Input
			CommandInputContext currentContext = Console.CurrentUserInput.SelectedContext;
			if (keyUp || tab || keyDown)
			{
				if (currentContext != null)
				{
					// Up moves toward history (negative), tab and down toward predictions
					// (positive). The input is written back with the callback suppressed so
					// OnInputChanged does not turn the selected entry into new typed text, and the
					// caret lands at the end of the context's current text.
					if (keyUp)
						currentContext.SelectionIndex--;
					else if (tab || keyDown)
						currentContext.SelectionIndex++;

					ChangeInputFieldText(Console.CurrentUserInput.Text, currentContext.StartIndex + currentContext.CurrentText.Length, supressCallback: true);
				}
			}

			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				// The field is cleared with the callback allowed, so the console input and the
				// lists reset too.
				Console.SubmitCommand(inputField.text, true, true);
				ChangeInputFieldText(string.Empty, 0, supressCallback: false);
			}

			//Command Highlighting
			int selectionIndex = currentContext?.SelectionIndex ?? 0;

			// The typed-text highlighter shows only while neither list has a selection, including
			// when there is no context.
			userInputHighlighter.SetActive(selectionIndex == 0);

			//History Scrolling
			CommandHistoryItemDisplay focusedHistoryItem = null;
			int historyItemIndex = 0;
			foreach (CommandHistoryItemDisplay itemDisplay in commandHistoryObjects)
			{
				// History is indexed from the end, so -1 highlights the last row. For example,
				// with 5 rows and a selection index of -2, row 3 is highlighted.
				bool highlighted = historyItemIndex++ == commandHistoryObjects.Count + selectionIndex;
				itemDisplay.SetHighlight(highlighted);
				if (highlighted)
					focusedHistoryItem = itemDisplay;
			}

			if (focusedHistoryItem)
			{
				// Offsets the content by the item's distance from the content origin, adjusted by
				// half the viewport's minimum corner, then clamps it inside the scroll range.
				// History offsets run from viewport minus content height up to 0: content 500 high
				// in a 200 viewport keeps y within -300 to 0, and content shorter than the
				// viewport is not scrolled.
				Vector2 targetPos = (Vector2)historyScrollRect.transform.InverseTransformPoint(historyScrollRect.content.position) //Content Pos
										  - (Vector2)historyScrollRect.transform.InverseTransformPoint(focusedHistoryItem.transform.position) //Target Pos
										  - historyScrollRect.viewport.rect.min * 0.5f;
				targetPos.x = 0;
				if (historyScrollRect.content.rect.height < historyScrollRect.viewport.rect.height)
					targetPos.y = 0;
				else
					targetPos.y = Mathf.Clamp(targetPos.y, historyScrollRect.viewport.rect.height - historyScrollRect.content.rect.height, 0);

				historyScrollRect.content.anchoredPosition = targetPos;
			}
			else
				historyScrollRect.content.anchoredPosition = new Vector2(0, 0);

			//Prediction Scrolling
			CommandPredictionItemDisplay focusedPredictionItem = null;
			int predictionItemIndex = 1;
			foreach (CommandPredictionItemDisplay itemDisplay in commandPredictionObjects)
			{
				if (itemDisplay.EntryType == CommandPredictionItemDisplay.Type.Command)
				{
					// Only Command rows are counted, from 1, so selection index n highlights the
					// n-th command row and namespace rows are skipped.
					bool highlighted = predictionItemIndex++ == selectionIndex;
					itemDisplay.SetHighlight(highlighted);
					if (highlighted)
						focusedPredictionItem = itemDisplay;
				}
			}

			if (focusedPredictionItem != null)
			{
				// Like the history scroll but with the viewport term added and a positive range:
				// content 500 high in a 200 viewport keeps y within 0 to 300.
				Vector2 targetPos = (Vector2)predictionScrollRect.transform.InverseTransformPoint(predictionScrollRect.content.position) //Content Pos
									- (Vector2)predictionScrollRect.transform.InverseTransformPoint(focusedPredictionItem.transform.position) //Target Pos
									+ predictionScrollRect.viewport.rect.min * 0.5f;

				targetPos.x = 0;
				if (predictionScrollRect.content.rect.height < predictionScrollRect.viewport.rect.height)
					targetPos.y = 0;
				else
					targetPos.y = Mathf.Clamp(targetPos.y, 0, predictionScrollRect.content.rect.height - predictionScrollRect.viewport.rect.height);

				predictionScrollRect.content.anchoredPosition = targetPos;
			}
			else
				predictionScrollRect.content.anchoredPosition = new Vector2(0, 0);
		}

		/// <summary>
		/// Puts an empty bold tag after every '&lt;' so no tag can form from the message, e.g.
		/// "&lt;color=red&gt;x" becomes "&lt;&lt;b&gt;&lt;/b&gt;color=red&gt;x". Advancing index by
		/// 8 skips the '&lt;' and the seven inserted characters, so the same '&lt;' is not found
		/// again.
		/// </summary>
		private static string NullifyRichText(string originalText)
		{
			if (originalText == string.Empty)
				return originalText;

			StringBuilder builder = new StringBuilder();
			builder.Append(originalText);

			int index = 0;
			do
			{
				if (index + 1 > builder.Length)
					break;
				index = builder.ToString().IndexOf('<', index);
				if (index != -1)
				{
					builder.Insert(index + 1, "<b></b>");
					index += 8;
				}
			} while (index != -1);

			return builder.ToString();
		}

		private void ChangeInputFieldText(string text, int caretIndex, bool supressCallback = false)
		{
			// The flag covers both the text and the caret change, since either can raise
			// onValueChanged.
			if (supressCallback)
				supressChangeCallback = true;
			inputField.text = text;
			inputField.caretPosition = caretIndex;
			if (supressCallback)
				supressChangeCallback = false;
		}

		private void RebuildPredictionAndHistory()
		{
			//Clear
			foreach (CommandHistoryItemDisplay itemDisplay in commandHistoryObjects)
			{
				GameObjectPool.Deposit(itemDisplay.gameObject);
			}
			commandHistoryObjects.Clear();

			foreach (CommandPredictionItemDisplay itemDisplay in commandPredictionObjects)
			{
				GameObjectPool.Deposit(itemDisplay.gameObject);
			}
			commandPredictionObjects.Clear();

			CommandInputContext selectedContext = Console.CurrentUserInput.SelectedContext;
			if (selectedContext == null)
				return;

			//Command History
			ReadOnlyCollection<string> historyCommands = selectedContext.FilteredHistoricCommands;
			foreach (CommandHistoryItemDisplay itemDisplay in commandHistoryObjects)
			{
				GameObjectPool.Deposit(itemDisplay.gameObject);
			}
			commandHistoryObjects.Clear();

			// History rows become siblings of the template, in the filtered history's order.
			foreach (string historyCommand in historyCommands)
			{
				GameObject historyCommandObject = GameObjectPool.Withdraw(commandHistoryTemplate);
				historyCommandObject.SetActive(true);

				Transform historyCommandTransform = historyCommandObject.transform;
				historyCommandTransform.SetParent(commandHistoryTemplate.transform.parent);

				CommandHistoryItemDisplay commandHistoryDisplay = historyCommandTransform.GetComponent<CommandHistoryItemDisplay>();
				commandHistoryDisplay.Initialise(historyCommand);
				commandHistoryObjects.Add(commandHistoryDisplay);
			}

			//Command Predictions
			ReadOnlyCollection<Command> predictedCommands = selectedContext.PredictedCommands;
			foreach (CommandPredictionItemDisplay itemDisplay in commandPredictionObjects)
			{
				GameObjectPool.Deposit(itemDisplay.gameObject);
			}
			commandPredictionObjects.Clear();

			Transform predictionParent = commandPredictionTemplate.transform.parent;
			// currentCategoryBranch holds the identifiers of the rows from the root down to
			// predictionParent; each command reuses the longest shared prefix and nests new rows
			// beneath it.
			List<string> currentCategoryBranch = new List<string>();
			foreach (Command predictedCommand in predictedCommands)
			{
				// Trims the branch to the command's depth, then pops from the deepest level until
				// every remaining level matches; resetting i restarts the check after each pop.
				while (currentCategoryBranch.Count > 0 && predictedCommand.Identifiers.Count < currentCategoryBranch.Count)
				{
					predictionParent = predictionParent.parent;
					currentCategoryBranch.RemoveAt(currentCategoryBranch.Count - 1);
				}

				for (int i = currentCategoryBranch.Count - 1; i >= 0; i--)
				{
					if (predictedCommand.Identifiers[i] != currentCategoryBranch[i])
					{
						predictionParent = predictionParent.parent;
						currentCategoryBranch.RemoveAt(currentCategoryBranch.Count - 1);
						i = currentCategoryBranch.Count;
					}
				}

				// For example, after Debug.Log.Clear, a following Debug.Stats trims the branch to
				// Debug.Log, pops Log as it differs, keeps Debug and adds a Stats row under it.
				// Rows follow priority order, so a namespace split by other commands gets a second
				// row.
				while (currentCategoryBranch.Count < predictedCommand.Identifiers.Count)
				{
					GameObject commandPredictionObject = GameObjectPool.Withdraw(commandPredictionTemplate);
					commandPredictionObject.SetActive(true);

					Transform commandPredictionTransform = commandPredictionObject.transform;
					commandPredictionTransform.SetParent(predictionParent);
					predictionParent = commandPredictionTransform;

					CommandPredictionItemDisplay commandPredictionDisplay = commandPredictionTransform.GetComponent<CommandPredictionItemDisplay>();
					string identifierString = predictedCommand.Identifiers[currentCategoryBranch.Count];
					// Only the last identifier becomes a selectable Command row; earlier ones are
					// grey Namespace rows.
					if (currentCategoryBranch.Count == predictedCommand.Identifiers.Count - 1)
						commandPredictionDisplay.Initialise(CommandPredictionItemDisplay.Type.Command, identifierString);
					else
						commandPredictionDisplay.Initialise(CommandPredictionItemDisplay.Type.Namespace, $"<color=grey>{identifierString}</color>");

					commandPredictionDisplay.SetHighlight(false);
					commandPredictionObjects.Add(commandPredictionDisplay);

					currentCategoryBranch.Add(predictedCommand.Identifiers[currentCategoryBranch.Count]);
				}
			}
		}

		private void OnInputChanged(string input)
		{
			//Moving the caret triggers onValueChanged as well,
			//so changes made from code are suppressed here.
			if (!supressChangeCallback)
			{
				Console.CurrentUserInput.Text = input;
				Console.CurrentUserInput.CaretIndex = inputField.caretPosition;
				// userInputDisplay shows the selected context's typed text, or nothing when no
				// context is selected.
				if (Console.CurrentUserInput.SelectedContext == null)
					userInputDisplay.text = string.Empty;
				else
					userInputDisplay.text = Console.CurrentUserInput.SelectedContext.OriginalText;

				RebuildPredictionAndHistory();
			}
		}
		#endregion
	}
}
