/*
 * Translates strings for the active language. The language defaults to the Android device locale,
 * and changing it discards all cached translations. GetTranslations caches one StringList per
 * translations ID. It looks in Resources first and then in StreamingAssets. At each place it tries
 * the full language code, then its first two letters, and finally the default language "en".
 * Localize returns the translated string, or the input unchanged when no entry exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Object = UnityEngine.Object;

public class Localization
{
	private static string m_activeLanguage = string.Empty;
	private static string m_activeRegion;
	private static string m_defaultLanguage = "en";
	private static string m_shortDateFormat;
	private static Dictionary<string, StringList> m_allTranslations;
	
	public static string systemLanguage
	{
		get
		{
			string locale;

			// Builds "language_country" from java.util.Locale, for example "fr" and "CA" give
			// "fr_CA". This relies on AndroidJavaClass, which works only on Android.
			using (AndroidJavaClass jclass = new AndroidJavaClass("java.util.Locale"))
			{
				using (AndroidJavaObject jobject = jclass.CallStatic<AndroidJavaObject>("getDefault"))
				{
					locale = jobject.Call<string>("getLanguage") + "_" + jobject.Call<string>("getCountry");
				}
			}

			return locale;
		}
	}

	public static string activeLanguage
	{
		get
		{
			if (m_activeLanguage.Length == 0)
			{
				m_activeLanguage = systemLanguage;
			}

			return m_activeLanguage;
		}
		set
		{
			// The comparison goes through the getter, so an unset language is first resolved from
			// the device. Setting the current value keeps the cache.
			if (activeLanguage == value) return;
			m_activeLanguage = value;
			// Cached lists belong to the previous language, so they are thrown away.
			m_allTranslations = new Dictionary<string, StringList>();
		}
	}

	public static string activeLanguageShort
	{
		get
		{
			if (m_activeLanguage.Length == 0)
			{
				m_activeLanguage = systemLanguage;
			}

			// Takes the two-letter prefix, for example "de_AT" becomes "de". A code shorter than
			// two characters makes Substring throw.
			return m_activeLanguage.Substring(0, 2);
		}
	}

	public static string activeRegion
	{
		get
		{
			// Copied from activeLanguage on first read and not updated afterwards by this class.
			if (m_activeRegion == null)
			{
				m_activeRegion = activeLanguage;
			}

			return m_activeRegion;
		}
	}

	public static string shortDateFormat
	{
		get
		{
			if (m_shortDateFormat == null)
			{
				m_shortDateFormat = ("dd.MM.yyyy");
			}

			return m_shortDateFormat;
		}
	}



	public static StringList GetTranslations(string translationsID)
	{
		if (m_allTranslations == null)
		{
			m_allTranslations = new Dictionary<string, StringList>();
		}

		StringList translations;

		// On a cache miss, a failed lookup switches to the default language, which clears the
		// cache through the setter, and tries again. The Add below then goes into the fresh
		// dictionary. A null result is not cached, so later calls retry.
		if (!m_allTranslations.TryGetValue(translationsID, out translations))
		{
			translations = GetLocalizationStringList(translationsID);

			if (translations == null)
			{
				activeLanguage = m_defaultLanguage;
				translations = GetLocalizationStringList(translationsID);
			}

			if (translations != null)
			{
				m_allTranslations.Add(translationsID, translations);
			}
		}
		return translations;
	}

	private static StringList GetLocalizationStringList(string translationsID)
	{
		StringList localization = GetLocalizationFromResources(translationsID);
		return localization ?? GetLocalizationFromStreamingAssets(translationsID);
	}

	private static StringList GetLocalizationFromResources(string translationsID)
	{
		try
		{
			// For ID "menu" and language "de_AT", this tries Localization/de_AT_menu and then
			// Localization/de_menu. An empty ID tries just the language name.
			var postfix = !string.IsNullOrEmpty(translationsID) ? "_" + translationsID : string.Empty;
			var folder = "Localization";
			var path = Path.Combine(folder, activeLanguage + postfix);
			var textAsset = Resources.Load(path) as TextAsset;

			if (textAsset == null)
			{
				path = Path.Combine(folder, activeLanguage.Substring(0, 2) + postfix);
				textAsset = Resources.Load(path) as TextAsset;
			}

			if (textAsset == null)
			{
				return null;
			}

			return StringList.Read(textAsset.text);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	private static StringList GetLocalizationFromStreamingAssets(string translationsID)
	{
		try
		{
			// Files here carry a ".strings" extension. After the full and the two-letter codes,
			// the default language is tried and also made active. If all three are missing, the
			// MemoryStream constructor fails on null and the catch logs and returns null.
			string postfix = ((!string.IsNullOrEmpty(translationsID)) ? "_" + translationsID : string.Empty) + ".strings";
			
			string localizationName = "Localization/" + activeLanguage + postfix;
			var localization = Utils.LoadBinaryFromStreamingAssets(Application.streamingAssetsPath + "/" + localizationName);
			
			if (localization == null)
			{
				localizationName = "Localization/" + activeLanguage.Substring(0, 2) + postfix;
				localization = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, localizationName));

				if (localization == null)
				{
					localizationName = "Localization/" + m_defaultLanguage + postfix;
					localization = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, localizationName));
					activeLanguage = m_defaultLanguage;
				}
			}

			using (var file = new MemoryStream(localization))
			{
				var reader = new StreamReader(file);
			
				return StringList.Read(reader);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}
	
	public static string Localize(string stringToLocalize)
	{
		return Localize(stringToLocalize, string.Empty);
	}

	public static string Localize(string stringToLocalize, string translationsID)
	{
		string result = stringToLocalize;

		// An empty language gives null here rather than the input string.
		if (activeLanguage.Length == 0)
		{
			return null;
		}

		StringList translations = GetTranslations(translationsID);

		// TryGetValue overwrites result, so the input is returned explicitly on a miss.
		if (translations != null && translations.TryGetValue(stringToLocalize, out result))
		{
			return result;
		}

		return stringToLocalize;
	}
}

/// <summary>
/// Extension forms that let a string call Localize on itself, forwarding to Localization.
/// </summary>
public static class LocalizationExtensions
{
	public static string Localize(this string stringToLocalize)
	{
		return Localization.Localize(stringToLocalize);
	}

	public static string Localize(this string stringToLocalize, string translationsID)
	{
		return Localization.Localize(stringToLocalize, translationsID);
	}
}
