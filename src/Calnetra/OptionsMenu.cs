/*
 * Binds the settings screen's controls to the graphics, audio and control settings. Awake loads
 * each control from its setting and adds a listener that writes changes back. The resolution and
 * bloom dropdowns go through refresh methods that detach their listener while setting the shown
 * value, so a refresh does not write the setting again. Each frame it keeps focus and scrolling
 * usable for non-mouse input on open dropdowns, and leaving the settings state destroys any open
 * dropdown list.
 */
using System.Collections.Generic;
using System.Reflection;
using Aurora.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Calnetra
{
    public class OptionsMenu : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.ScrollRect optionsScrollRect;

        [SerializeField]
        private TMP_Dropdown resolutionDropdown;
        [SerializeField]
        private Toggle fullscreenToggle;
        [SerializeField]
        private TMP_Dropdown bloomQualityDropdown;
        [SerializeField]
        private Toggle antialiasingToggle;
        [SerializeField]
        private Toggle motionBlurToggle;
        [SerializeField]
        private Slider screenShakeSlider;
        [SerializeField]
        private Toggle colourblindToggle;

        [SerializeField]
        private Slider masterVolume;
        [SerializeField]
        private Slider musicVolume;
        [SerializeField]
        private Slider effectsVolume;
        [SerializeField]
        private Slider interfaceVolume;

        [SerializeField]
        private Slider mouseSensitivity;
        [SerializeField]
        private Slider controllerSensitivity;
        [SerializeField]
        private Slider keyboardSensitivity;

        void Awake()
        {
            // Items are built before the initial value is set, so the index set by the refresh
            // points into a filled list.
            UpdateResolutionDropdownItems();

            GraphicsSettings.OnResolutionListChanged += GraphicsSettings_OnResolutionListChanged;
            resolutionDropdown.onValueChanged.AddListener(SetResolution);
            RefreshResolutionDropdown();

            bloomQualityDropdown.onValueChanged.AddListener(SetBloomValue);
            RefreshBloomDropdown();

            // The listener is added before the initial state is set, so if isOn actually changes,
            // the current value is written back to the setting once.
            motionBlurToggle.onValueChanged.AddListener(x =>
            {
                GraphicsSettings.MotionBlur = x;
            });
            motionBlurToggle.isOn = GraphicsSettings.MotionBlur;


            fullscreenToggle.onValueChanged.AddListener(x =>
            {
                GraphicsSettings.Fullscreen = x;
            });
            // Read from the screen itself rather than from the graphics settings.
            fullscreenToggle.isOn = Screen.fullScreen;

            antialiasingToggle.onValueChanged.AddListener(x =>
            {
                // On maps to level 16 and off to 0; when loading, any level above 0 shows as on.
                GraphicsSettings.AntialiasingLevel = x ? 16 : 0;
            });
            antialiasingToggle.isOn = GraphicsSettings.AntialiasingLevel > 0;

            // Here the value is set before the listener is added, so loading does not write the
            // setting back; the rest of the controls below follow the same order.
            screenShakeSlider.value = GraphicsSettings.ScreenShake;
            screenShakeSlider.onValueChanged.AddListener(x => GraphicsSettings.ScreenShake = x);

            colourblindToggle.isOn = GraphicsSettings.ColourBlind;
            colourblindToggle.onValueChanged.AddListener(x => GraphicsSettings.ColourBlind = x);

            masterVolume.value = AudioSettings.GetMasterVolume();
            masterVolume.onValueChanged.AddListener(AudioSettings.SetMasterVolume);
            
            musicVolume.value = AudioSettings.GetMusicVolume();
            musicVolume.onValueChanged.AddListener(AudioSettings.SetMusicVolume);

            effectsVolume.value = AudioSettings.GetEffectsVolume();
            effectsVolume.onValueChanged.AddListener(AudioSettings.SetEffectsVolume);

            interfaceVolume.value = AudioSettings.GetInterfaceVolume();
            interfaceVolume.onValueChanged.AddListener(AudioSettings.SetInterfaceVolume);

            mouseSensitivity.value = ControlSettings.MouseSensitivity;
            mouseSensitivity.onValueChanged.AddListener(x =>
            {
                ControlSettings.MouseSensitivity = x;
            });

            controllerSensitivity.value = ControlSettings.ControllerSensitivity;
            controllerSensitivity.onValueChanged.AddListener(x =>
            {
                ControlSettings.ControllerSensitivity = x;
            });

            keyboardSensitivity.value = ControlSettings.KeyboardSensitivity;
            keyboardSensitivity.onValueChanged.AddListener(x =>
            {
                ControlSettings.KeyboardSensitivity = x;
            });

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
        }

        void OnDestroy()
        {
            GraphicsSettings.OnResolutionListChanged -= GraphicsSettings_OnResolutionListChanged;
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldState)
        {
            // Runs on every state change, so the lists are also destroyed on changes between two
            // non-settings states.
            if (GameManager.CurrentGameState != GameManager.GameState.Settings)
            {
                FastCloseDropdown(resolutionDropdown);
                FastCloseDropdown(bloomQualityDropdown);
            }
        }

        private void Update()
        {
            CheckDropdownSelection(resolutionDropdown);
            CheckDropdownSelection(bloomQualityDropdown);

            if (!Mouse.Active)
            {
                optionsScrollRect.TryFocusOnSelected(10);
            }
        }

        /// <summary>
        /// Reads the dropdown's private list and blocker objects by reflection and destroys them at
        /// once, instead of going through Hide. If a field name is not found, GetField returns null
        /// and the following GetValue call throws.
        /// </summary>
        private void FastCloseDropdown(TMP_Dropdown dropdown)
        {
            var flags = BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic;
            FieldInfo listField = typeof(TMP_Dropdown).GetField("m_Dropdown", flags);
            FieldInfo blockerField = typeof(TMP_Dropdown).GetField("m_Blocker", flags);

            Destroy((GameObject)listField.GetValue(dropdown));
            Destroy((GameObject)blockerField.GetValue(dropdown));
        }
        
       
        private void CheckDropdownSelection(TMP_Dropdown dropdown)
        {
            if (dropdown.IsExpanded)
            {
                // When focus has left the open dropdown, focus moves to the first selectable child
                // of this menu, skipping this dropdown and toggles.
                if (!EventSystem.current.currentSelectedGameObject.transform.IsChildOf(dropdown.transform))
                {
                    List<Selectable> selectables = new List<Selectable>();
                    GetComponentsInChildren(selectables);

                    for (int i = 0; i < selectables.Count; i++)
                    {
                        // The exact type comparison removes only plain Toggle instances, not
                        // subclasses; i-- re-checks the same index after a removal.
                        if (selectables[i].gameObject == dropdown.gameObject || selectables[i].GetType() == typeof(Toggle))
                        {
                            selectables.RemoveAt(i--);
                        }
                    }

                    // If no selectable remains after filtering, this index throws.
                    EventSystem.current.SetSelectedGameObject(selectables[0].gameObject);
                }

                // The open list is found through the same private field, and it is scrolled to
                // keep the selected item in view while the mouse is not in use.
                var flags = BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic;
                FieldInfo listField = typeof(TMP_Dropdown).GetField("m_Dropdown", flags);
                GameObject rootObject = (GameObject)listField.GetValue(dropdown);
                UnityEngine.UI.ScrollRect scrollRect = rootObject.GetComponent<ScrollRect>();
                if (!Mouse.Active)
                {
                    scrollRect.TryFocusOnSelected(10);
                }
            }
        }
        

        private void GraphicsSettings_OnResolutionListChanged()
        {
            UpdateResolutionDropdownItems();
        }

        private void RefreshResolutionDropdown()
        {
            // Detaching first stops the value assignment from calling SetResolution, which would
            // call this method again.
            resolutionDropdown.onValueChanged.RemoveListener(SetResolution);
            // The value comes from the settings, so after a change the dropdown shows the
            // resolution actually in effect.
            resolutionDropdown.value = GraphicsSettings.GetCurrentResolutionIndex();
            resolutionDropdown.RefreshShownValue();
            resolutionDropdown.onValueChanged.AddListener(SetResolution);
        }

        private void RefreshBloomDropdown()
        {
            bloomQualityDropdown.onValueChanged.RemoveListener(SetBloomValue);
            bloomQualityDropdown.value = GraphicsSettings.BloomLevel;
            bloomQualityDropdown.RefreshShownValue();
            bloomQualityDropdown.onValueChanged.AddListener(SetBloomValue);
        }

        private void SetResolution(int index)
        {
            // The dropdown index maps directly into AvailableResolutions, in the same order the
            // items were built.
            var targetResolution = GraphicsSettings.AvailableResolutions[index];
            GraphicsSettings.Resolution = new Torvalia.Int2(targetResolution.width, targetResolution.height);

            RefreshResolutionDropdown();
        }

        private void SetBloomValue(int value)
        {
            // The bloom level is used directly as the dropdown index, and the reverse.
            GraphicsSettings.BloomLevel = value;
            RefreshBloomDropdown();
        }

        private void UpdateResolutionDropdownItems()
        {
            List<TMP_Dropdown.OptionData> items = new List<TMP_Dropdown.OptionData>();
            foreach (var resolution in GraphicsSettings.AvailableResolutions)
            {
                // e.g. a 1920 by 1080 resolution is shown as "1920 x 1080".
                items.Add(new TMP_Dropdown.OptionData(string.Format("{0} x {1}", resolution.width, resolution.height)));
            }

            resolutionDropdown.options = items;
            // Closes any open list so it does not keep the old entries, then selects the current
            // resolution in the new items.
            resolutionDropdown.Hide();
            RefreshResolutionDropdown();
        }
    }
}
