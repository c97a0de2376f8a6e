using Priralin;
using UnityEngine;

/// <summary>
/// Provides helper methods for controlling application's assigned language
/// </summary>
public static class DELanguageSetting
{
	private const string prefsKey = "game_current_language";

	/// <summary>
	/// Sets the current languages
	/// </summary>
	/// <param name='niceNameId'>
	/// It's id, something like language_english
	/// </param>
	public static void SetLanguageById(string niceNameId)
	{
		int index = UISupportedLanguages.GetLanguageIndex(niceNameId);
		if (index != -1)
		{
			PlayerPrefs.SetInt(prefsKey, index);
            DEDebug.Log("Game language set to " + niceNameId);
		}
		else
		{
			DEDebug.LogError("Invalid language niceNameId");
		}
	}

	/// <summary>
	/// Determines the default language.
	/// </summary>
	public static void InitDefaultLanguage()
	{
		if (!PlayerPrefs.HasKey(prefsKey))
		{
			if (Game.isCafeBazaarVersion)
			{
				SetLanguageById("language_persian");
				return;
			}

			if (Game.isMimemexVersion)
			{
				SetLanguageById("language_arabic");
				return;
			}

			switch (Application.systemLanguage)
			{
			case SystemLanguage.Portuguese:
				SetLanguageById("language_portuguese");
				break;
			case SystemLanguage.Spanish:
				SetLanguageById("language_spanish");
				break;
			case SystemLanguage.German:
				SetLanguageById("language_german");
				break;
			case SystemLanguage.French:
				SetLanguageById("language_french");
				break;
			case SystemLanguage.Russian:
				SetLanguageById("language_russian");
				break;
			case SystemLanguage.Italian:
				SetLanguageById("language_italian");
				break;
			case SystemLanguage.Polish:
				SetLanguageById("language_polish");
				break;
			case SystemLanguage.Arabic:
				SetLanguageById("language_arabic");
				break;
			default:
				SetLanguageById("language_english");
				break;
			}
		}
	}

	/// <summary>
	/// Gets the current language's nice name, for UI display, for instance.
	/// </summary>
	/// <returns>
	/// the key for the translation mapping file
	/// </returns>
	public static string CurrentLanguageNiceName()
	{
		int index = PlayerPrefs.GetInt(prefsKey, 0); // default to the first one
		if (index < UISupportedLanguages.count)
		{
			return (Priralin.UIText.Get(UISupportedLanguages.GetByIndex(index).niceNameId));
		}
		DEDebug.LogError("Invalid language index.");
		return (UISupportedLanguages.GetByIndex(0).languageId);
	}

	public static string CurrentLanguageId()
	{
		int index = PlayerPrefs.GetInt(prefsKey, 0); // default to the first one
		if (index < UISupportedLanguages.count)
		{
			return (UISupportedLanguages.GetByIndex(index).languageId);
		}
		DEDebug.LogError("Invalid language index.");
		return (UISupportedLanguages.GetByIndex(0).languageId);
	}

	/// <summary>
	/// Cycles the language options.
	/// </summary>
	public static void CycleLanguages()
	{
		int index = PlayerPrefs.GetInt(prefsKey, 0); // default to the first one

		index = (++ index) % UISupportedLanguages.count;
		
		PlayerPrefs.SetInt(prefsKey, index);
	}
}
