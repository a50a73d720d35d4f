/*
 * Fills a Dropdown on the same object with the localization manager's languages, selects the
 * current one, and sets the current language from the chosen option's text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour
	{
		void OnEnable ()
		{
			var dropdown = GetComponent<Dropdown>();
			if (dropdown==null)
				return;

            string currentLanguage = LocalizationManager.CurrentLanguage;
            if (LocalizationManager.Sources.Count==0)
                LocalizationManager.UpdateSources();
            var allLanguages = LocalizationManager.GetAllLanguages(true);

			dropdown.ClearOptions();
			dropdown.AddOptions( allLanguages );
			dropdown.value = allLanguages.IndexOf( currentLanguage );
			// Removing before adding keeps repeated enables from registering the handler twice.
			dropdown.onValueChanged.RemoveListener(OnValueChanged);
			dropdown.onValueChanged.AddListener(OnValueChanged);
		}
		
		void OnValueChanged( int index )
		{
			var dropdown = GetComponent<Dropdown>();

			// A negative index falls back to the first option before its text is read.
			if (index<0)
			{
				index = 0;
				dropdown.value = index ;
			}
				
			LocalizationManager.CurrentLanguage = dropdown.options[ index ].text;
		}
	}
}
