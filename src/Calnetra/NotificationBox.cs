/*
 * Shows a pop-up for completed challenges and for new records and high scores. Challenge
 * completions arrive straight from an event. Record handlers are wired on the first game start,
 * one per tracked stat in two number ranges, and each fires at most once per game and only after
 * enough play time. A single animator trigger plays whichever panel was switched on last.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    public class NotificationBox : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private TMPro.TextMeshProUGUI highScoreText;
        [SerializeField]
        private TMPro.TextMeshProUGUI achievementText;
        [SerializeField]
        private TMPro.TextMeshProUGUI friendScoreBeatText;
        [SerializeField]
        private TMPro.TextMeshProUGUI friendText;

        [SerializeField]
        private TMPro.TextMeshProUGUI recordTextDescription;

        [SerializeField]
        private GameObject beatFriendObject;
        [SerializeField]
        private GameObject highScoreObject;
        [SerializeField]
        private GameObject beatRecordObject;
        [SerializeField]
        private GameObject achievementObject;

        [SerializeField]
        private StatDisplayDataManifest statDisplayData;

        /// <summary>
        /// Multiplied by 1000 before it is compared with the time-played stat, e.g. the default 60
        /// lets records show only once that stat exceeds 60000.
        /// </summary>
        [SerializeField]
        private float minimumTimeBeforeRecords = 60;

        /// <summary>
        /// Removes the stat handlers that HookupChange added, as the stats outlive this box.
        /// </summary>
        private Action removeStatHandlers;
        
       /// <summary>
       /// Subscribes to challenge completions and to recorded events, which trigger the wiring of
       /// the stat handlers on the first game start.
       /// </summary>
       void Awake()
        {         
            MacroChallengeManager.OnChallengeComplete += MacroChallengeManager_OnChallengeComplete;
            EventRecorder.Instance.OnEventRecorded += Instance_OnEventRecorded;           
        }

        private void OnDestroy()
        {
            MacroChallengeManager.OnChallengeComplete -= MacroChallengeManager_OnChallengeComplete;
            EventRecorder.Instance.OnEventRecorded -= Instance_OnEventRecorded;
            // Detaches the per-stat change handlers from their trackers.
            removeStatHandlers?.Invoke();
        }

        private void Instance_OnEventRecorded(RecordedEvent obj)
        {
            if (obj.EventType == RecordedEvent.EventFlags.GameStart)
            {
                // Handlers are wired once, on the first game start; each resets itself on later ones.
                HookupChange();
                EventRecorder.Instance.OnEventRecorded -= Instance_OnEventRecorded;
            }          
        }

        private void HookupChange()
        {
            // Fetched once and read by every handler when it fires, so each check uses the play
            // time at the moment the stat changes.
            var timePlayedStat = PlayFabStatManager.GetStat(TrackedStat.TimePlayed);
            foreach (int statNumber in Enum.GetValues(typeof(TrackedStat)))
            {
                // Only enum values from 1000 to 1999 and from 3000 to 3999 get a handler; e.g. a
                // value of 2500 is skipped.
                if ((statNumber >= 3000 && statNumber <= 3999) || (statNumber >= 1000 && statNumber <= 1999))
                {
                    TrackedStat stat = (TrackedStat)statNumber;
                    // The name is looked up once per stat while wiring; the high score stat
                    // replaces it with a fixed headline.
                    string statName = statDisplayData.GetStatDisplayData(stat).DescriptiveName;
                    if (stat == TrackedStat.Highscore)
                    {
                        statName = "NEW HIGH SCORE!";
                    }

                    var tracker = PlayFabStatManager.GetStat(stat);
                    // Declared inside the loop, so each stat has its own flag, shared by its reset
                    // lambda and its change handler.
                    bool performedThisGame = false;

                    // Clears this stat's flag on each later game start. The game start that is
                    // running this wiring does not reach the new handler, so the flag starts from
                    // its declared false.
                    EventRecorder.Instance.OnEventRecorded += (newEvent) =>
                    {
                        if (newEvent.EventType == RecordedEvent.EventFlags.GameStart)
                        {
                            performedThisGame = false;
                        }
                    };

                    Action<Aurora.TrackedValue<int>.ChangeInfo> changed;
                    if (stat == TrackedStat.Highscore)
                    {
                        changed = (x) =>
                        {
                            // The flag is set even when the time check fails, so a change before
                            // the minimum play time suppresses this stat's pop-up for the rest of
                            // that game.
                            if (!performedThisGame)
                            { 
                                if (timePlayedStat.Value > minimumTimeBeforeRecords * 1000)
                                {
                                    ShowHighScoreNotification(statName);
                                }

                                performedThisGame = true;
                            }
                        };
                    }
                    else
                    {
                        changed = (x) =>
                        {
                            if (!performedThisGame)
                            { 
                                if (timePlayedStat.Value > minimumTimeBeforeRecords * 1000)
                                {
                                    ShowRecordNotification(statName);
                                }

                                performedThisGame = true;
                            }
                        };
                    }
                    tracker.OnChanged += changed;
                    // Keeps the matching unsubscribe so OnDestroy can undo exactly this handler.
                    removeStatHandlers += () => tracker.OnChanged -= changed;
                }
            }
        }

        private void ShowRecordNotification(string text)
        {
            // Each Show method turns on only its own panel before firing the shared Appear
            // trigger, so the last call decides what is shown.
            achievementObject.SetActive(false);
            beatFriendObject.SetActive(false);
            highScoreObject.SetActive(false);

            beatRecordObject.SetActive(true);

            recordTextDescription.text = text;
            animator.SetTrigger("Appear");
        }

        private void ShowHighScoreNotification(string text)
        {                  
            achievementObject.SetActive(false);
            beatFriendObject.SetActive(false);
            highScoreObject.SetActive(true);
            beatRecordObject.SetActive(false);

            highScoreText.text = text;
            animator.SetTrigger("Appear");
        }

        private void ShowMacroChallengeNotification(string text)
        {
            achievementObject.SetActive(true);
            beatFriendObject.SetActive(false);
            highScoreObject.SetActive(false);
            beatRecordObject.SetActive(false);

            achievementText.text = text;
            animator.SetTrigger("Appear");
        }

        private void MacroChallengeManager_OnChallengeComplete(MacroChallenge challenge)
        {
            // Friend challenges get their own panel with the friend's name; every other challenge
            // shows its description text.
            if (challenge is BeatFriendMacroChallenge)
            {
                achievementObject.SetActive(false);
                beatFriendObject.SetActive(true);
                highScoreObject.SetActive(false);
                beatRecordObject.SetActive(false);
                friendScoreBeatText.text = "Beat a friend!";
                friendText.text = (challenge as BeatFriendMacroChallenge).FriendName;
                animator.SetTrigger("Appear");
            }
            else
            {
                ShowMacroChallengeNotification(challenge.ChallengeDescription);
            }
        }

      
    }
}
