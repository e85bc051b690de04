/*
 * Shows a name-entry panel while no display name is stored or the field has never been submitted.
 * The submit state is kept in a stored flag that is set on submit. Update re-checks this every
 * frame.
 */
using UnityEngine;
using TMPro;

namespace Calnetra
{
    public class NameEntryModal : MonoBehaviour
    {
        public static bool Active { get
            {
                var displayName = PlayFabManager.GetDisplayName();
                // Either condition keeps the panel open, e.g. a stored name with the flag still 0
                // shows it.
                return displayName == null || displayName == string.Empty || PlayerPrefs.GetInt("ModalShown", 0) == 0;
            } }

        [SerializeField]
        private GameObject rootToggle;
        [SerializeField]
        private TMP_InputField targetInput;

        void Awake()
        {
            targetInput.onSubmit.AddListener(x => PlayerPrefs.SetInt("ModalShown", 1));
        }

        private void Update()
        {
            CheckAppearence();
        }

        private void CheckAppearence()
        {
            rootToggle.SetActive(Active);
            if (Active)
            {
                // Re-selected every frame while shown, so the field keeps focus.
                targetInput.Select();
            }
        }
    }
}
