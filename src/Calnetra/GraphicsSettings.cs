/*
 * Holds the game's graphics and accessibility options as static properties whose setters apply the
 * change to Unity, save it in player prefs (screen shake and colour-blind mode through
 * SyncedPlayerPrefs) and raise a change event. Initialise reads every saved value back through
 * those same setters after the first scene loads, so loading also re-saves the values and fires
 * the events. A scene instance supplies the optional custom resolution text. On each focused frame
 * it adopts any outside change to the window size into Resolution and rebuilds the sorted,
 * de-duplicated list of selectable resolutions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using Torvalia;
using Math = Torvalia.Math;

namespace Calnetra
{
    public class GraphicsSettings : MonoBehaviour
    {
        /// <summary>
        /// Stored as given, with no range check; each set saves and fires OnBloomChanged even when
        /// the value is unchanged.
        /// </summary>
        public static int BloomLevel
        {
            get
            {
                return bloomLevel;
            }

            set
            {
                bloomLevel = value;
                PlayerPrefs.SetInt(bloomQualityKey, bloomLevel);
                if (OnBloomChanged != null)
                {
                    OnBloomChanged(bloomLevel);
                }
            }
        }

        private static int bloomLevel = 0;
        public static event Action<int> OnBloomChanged;

        /// <summary>
        /// Each set writes through SyncedPlayerPrefs rather than PlayerPrefs and raises no event;
        /// the 0.5 field default is replaced in Initialise by the saved value, or by 1 when nothing
        /// is saved.
        /// </summary>
        public static float ScreenShake 
        {
            get
            {
                return screenShake;
            }

            set
            {
                screenShake = value;
                SyncedPlayerPrefs.SetFloat(screenShakeKey, screenShake);
            }
        }

        private static float screenShake = 0.5f;

        public static bool MotionBlur
        {
            get
            {
                return false;
            }

            set
            {
                motionBlur = value;
                PlayerPrefs.SetInt(motionBlurKey, motionBlur ? 1 : 0);

                if (OnMotionBlurChanged != null)
                {
                    OnMotionBlurChanged(false);
                }
            }
        }

        private static bool motionBlur = true;
        public static event Action<bool> OnMotionBlurChanged;

        /// <summary>
        /// The getter reads QualitySettings rather than a field, so the value saved at the end is
        /// whatever QualitySettings holds after the assignment. Input is clamped to 0..16 first,
        /// e.g. 32 becomes 16 and -1 becomes 0.
        /// </summary>
        public static int AntialiasingLevel
        {
            get
            {
                return QualitySettings.antiAliasing;
            }

            set
            {
                value = Mathf.Clamp(value, 0, 16);
                QualitySettings.antiAliasing = value;
                PlayerPrefs.SetInt(antialiasingQualityKey, AntialiasingLevel);
            }
        }

        public static Int2 Resolution
        {
            get
            {
                return resolution;
            }

            set
            {
                // Clamped per axis to 0..15360 and 0..8640, e.g. 20000x600 becomes 15360x600. The
                // mode passed to Unity is the stored fullscreen field, not Screen.fullScreen.
                value = new Int2(Math.Clamp(value.x, 0, 15360), Math.Clamp(value.y, 0, 8640));
                resolution = value;
                Screen.SetResolution(value.x, value.y, fullscreen);

                // The stored and saved value is the size Screen reports right after the request,
                // not the requested size, so OnResolutionChanged carries the reported size.
                resolution.x = Screen.width;
                resolution.y = Screen.height;

                PlayerPrefs.SetInt(resWidthKey, resolution.x);
                PlayerPrefs.SetInt(resHeightKey, resolution.y);

                if (OnResolutionChanged != null)
                {
                    OnResolutionChanged(resolution);
                }
            }
        }

        private static Int2 resolution;

        public static bool Fullscreen
        {
            get
            {
                return Screen.fullScreen;
            }

            set
            {
                // The field is updated and saved before the comparison, so a later Resolution set
                // uses the new mode even when no switch happens here.
                fullscreen = value;
                PlayerPrefs.SetInt(fullscreenKey, fullscreen ? 1 : 0);
                if (Screen.fullScreen != fullscreen)
                {
                    Screen.fullScreen = fullscreen;
                    //Not sure why changing to a normal windowed mode doesn't resize to the previous window size...
                    if (!fullscreen)
                    {
                        int screenWidth = Screen.width;
                        int screenHeight = Screen.height;
                        // Switching to windowed first sets a size one pixel smaller, then restores
                        // the full size through a deferred Invoker callback. screenWidth and
                        // screenHeight are captured before either set, so the restore uses the
                        // size read before the shrink.
                        Resolution = new Int2(screenWidth - 1, screenHeight - 1);
                        Invoker.Invoke(new Hourglass(0.001f, true), () => Resolution = new Int2(screenWidth, screenHeight));
                    }
                }
            }
        }

        public static bool ColourBlind
        {
            get
            {
                return colourBlind;
            }

            set
            {
                colourBlind = value;
                SyncedPlayerPrefs.SetInt(colourBlindKey, value ? 1 : 0);

                if (OnColourBlindChanged != null)
                {
                    OnColourBlindChanged(colourBlind);
                }
            }
        }

        /// <summary>
        /// Backing list for the read-only view below. The view wraps this same list, so Clear, Add
        /// and Sort in RebuildAvailableResolutionList show through AvailableResolutions without
        /// reassigning it.
        /// </summary>
        private static List<Resolution> availableResolutions = new List<Resolution>();
        public static ReadOnlyCollection<Resolution> AvailableResolutions { get; private set; } = availableResolutions.AsReadOnly();

        public static event Action OnResolutionListChanged;
        public static event Action<Int2> OnResolutionChanged;
        public static event Action<bool> OnColourBlindChanged;

        private const string bloomQualityKey = "BloomQuality";
        private const string antialiasingQualityKey = "AntialiasingQuality";
        private const string motionBlurKey = "MotionBlur";
        private const string resHeightKey = "Screenmanager Resolution Height";
        private const string resWidthKey = "Screenmanager Resolution Width";
        private const string fullscreenKey = "Screenmanager Is Fullscreen mode";
        private const string screenShakeKey = "ScreenShake";
        private const string colourBlindKey = "ColourBlind";

        /// <summary>
        /// Optional text asset of extra resolutions, read through the static instance during a
        /// rebuild. Without an instance or an asset, only the platform list and the current size
        /// are offered.
        /// </summary>
        [SerializeField]
        private TextAsset customResolutionList;

        private static GraphicsSettings instance;
        private static bool fullscreen = true;
        private static bool colourBlind = false;
        /// <summary>
        /// Cleared while the application is unfocused, so ValidateCurrentResolution does not adopt
        /// a size while the window is in the background.
        /// </summary>
        private static bool isWindowFocused = true;

        /// <summary>
        /// Sets the static instance before rebuilding so the rebuild can read customResolutionList.
        /// </summary>
        private void Awake()
        {
            instance = this;
            RebuildAvailableResolutionList();
        }

        private void Update()
        {
            // Runs every frame and returns at once when the screen still matches Resolution.
            ValidateCurrentResolution();
        }

        private void OnApplicationFocus(bool focus)
        {
            isWindowFocused = focus;
            //When focusing back on the window in fullscreen mode, this resets the window size (a bit hacky to do it this way but works for now)
            if (focus)
            {
                // Assigning Resolution to itself re-runs its setter: the stored size is requested
                // again with the stored fullscreen mode, re-saved, and OnResolutionChanged fires.
                Resolution = Resolution;
            }
        }

        private static void ValidateCurrentResolution()
        {
            // Nothing happens when the sizes match or the window is unfocused. Otherwise the
            // screen's size becomes the stored Resolution, and the list is rebuilt so that it
            // contains that size.
            if ((Screen.width == Resolution.x) && (Screen.height == Resolution.y))
            {
                return;
            }

            if (!isWindowFocused)
            {
                return;
            }

            Resolution = new Int2(Screen.width, Screen.height);
            RebuildAvailableResolutionList();
        }

        /// <summary>
        /// Runs once after the first scene has loaded, by which point a scene instance's Awake has
        /// already set instance. Each assignment goes through its setter, so saved values are
        /// re-applied, re-saved and announced. The second arguments are first-run defaults: bloom
        /// 2, antialiasing 16, motion blur on, screen shake 1, colour-blind off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Initialise()
        {
            AvailableResolutions = availableResolutions.AsReadOnly();
            LoadSavedResolution();
            RebuildAvailableResolutionList();
            BloomLevel = PlayerPrefs.GetInt(bloomQualityKey, 2);
            AntialiasingLevel = PlayerPrefs.GetInt(antialiasingQualityKey, 16);
            MotionBlur = PlayerPrefs.GetInt(motionBlurKey, 1) == 1;
            ScreenShake = SyncedPlayerPrefs.GetFloat(screenShakeKey, 1);
            ColourBlind = SyncedPlayerPrefs.GetInt(colourBlindKey, 0) == 1;
        }

        private static void LoadSavedResolution()
        {
            int width = PlayerPrefs.GetInt(resWidthKey, 800);
            int height = PlayerPrefs.GetInt(resHeightKey, 600);
            bool resFullscreen = PlayerPrefs.GetInt(fullscreenKey, 1) == 1;

            // Resolution is set before Fullscreen, so the first SetResolution uses the fullscreen
            // field's default of true. Fullscreen then switches mode only if the screen's mode
            // differs from the saved flag.
            Resolution = new Int2(width, height);
            Fullscreen = resFullscreen;
        }

        /// <summary>
        /// Matches on width and height only. When the current size is missing, the rebuild always
        /// appends Screen.width by Screen.height, so the second call finds it and the recursion
        /// stops after one level.
        /// </summary>
        public static int GetCurrentResolutionIndex()
        {
            Resolution currentRes = new Resolution();
            currentRes.width = Screen.width;
            currentRes.height = Screen.height;

            for (int i = 0; i < AvailableResolutions.Count; i++)
            {
                if (currentRes.height != AvailableResolutions[i].height) continue;
                if (currentRes.width != AvailableResolutions[i].width) continue;
                return i;
            }
            RebuildAvailableResolutionList();
            return GetCurrentResolutionIndex();
        }

        private static void RebuildAvailableResolutionList()
        {
            // Starts from the platform's own list; entries that differ only in refresh rate
            // collapse to one in the duplicate pass below.
            availableResolutions.Clear();
            availableResolutions.AddRange(Screen.resolutions);


            //Create min and max resolution bounds (used to filter custom resolution list)
            Int2 minRes = new Int2(int.MaxValue, int.MaxValue);
            Int2 maxRes = new Int2(0, 0);

            // Bounds are taken per axis independently, e.g. 1280x1024 and 1920x1080 give min
            // 1280x1024 and max 1920x1080. With an empty platform list, min stays at int.MaxValue
            // and max at 0, so every custom entry is rejected.
            for (int i = 0; i < AvailableResolutions.Count; i++)
            {
                Resolution res = AvailableResolutions[i];
                if (res.width < minRes.x)
                    minRes.x = res.width;
                if (res.height < minRes.y)
                    minRes.y = res.height;

                if (res.width > maxRes.x)
                    maxRes.x = res.width;
                if (res.height > maxRes.y)
                    maxRes.y = res.height;
            }

            if (instance != null && instance.customResolutionList != null)
            {
                // Expects one "WIDTHxHEIGHT" entry per line, with any line endings; blank lines are
                // skipped. int.Parse throws on a malformed line.
                string[] splitResList = instance.customResolutionList.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < splitResList.Length; i++)
                {
                    Resolution res = new Resolution();
                    string[] resSplit = splitResList[i].Split('x');
                    res.width = int.Parse(resSplit[0]);
                    res.height = int.Parse(resSplit[1]);

                    // Custom entries outside the platform bounds are dropped, with both ends
                    // inclusive; with bounds 1280x720 to 1920x1080, 1600x900 is kept and 2560x1440
                    // is not.
                    if (res.width < minRes.x || res.width > maxRes.x)
                        continue;
                    if (res.height < minRes.y || res.height > maxRes.y)
                        continue;
                    availableResolutions.Add(res);
                }

            }

            //Add current res
            Resolution currentRes = new Resolution();
            // The current size is always added, even outside the bounds, so
            // GetCurrentResolutionIndex can find it.
            currentRes.width = Screen.width;
            currentRes.height = Screen.height;
            availableResolutions.Add(currentRes);

            // Sorts ascending by width, then by height.
            availableResolutions.Sort(
                (x, y) =>
                {
                    int compare = x.width.CompareTo(y.width);
                    if (compare != 0)
                        return compare;
                    compare = x.height.CompareTo(y.height);
                    return compare;
                });

            // After sorting, equal sizes sit next to each other, so each entry removes the entries
            // that follow it with the same width and height. j is not advanced after RemoveAt
            // because the next entry shifts into slot j.
            for (int i = 0; i < availableResolutions.Count; i++)
            {
                Resolution checkRes = availableResolutions[i];

                int j = i + 1;
                while (j < availableResolutions.Count)
                {
                    Resolution compareRes = availableResolutions[j];
                    if ((checkRes.width != compareRes.width) || (checkRes.height != compareRes.height))
                        break;
                    availableResolutions.RemoveAt(j);
                }
            }

            if (OnResolutionListChanged != null)
            {
                OnResolutionListChanged();
            }
        }
    }
}
