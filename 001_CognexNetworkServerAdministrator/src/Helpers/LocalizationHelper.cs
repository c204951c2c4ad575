using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using Administrator.Client;
using System.Linq;
using System.Reflection;
using System;
using System.Text.RegularExpressions;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
	/// <summary>
	/// Switches, remembers and reports the display language, and tells registered callbacks when it
	/// changes.
	/// </summary>
	public class LocalizationHelper
	{
		public const string DefaultLanguage = "en";

		/// <summary>
		/// Gets or sets the language override. Used in Inner-Cognex engeneering.
		/// </summary>
		/// <value>
		/// The language override.
		/// </value>
		public static string LanguageOverride { get; set; }

		/// <summary>
		/// subscriber list to the localization changed event
		/// </summary>
		private static Dictionary<WeakReference, MethodInfo> _subscribers = new Dictionary<WeakReference, MethodInfo>(); // idea for design taken from the .Net eventhandler

		/// <summary>
		/// List of supported languages
		/// </summary>
		public static Dictionary<string, string> SupportedLanguages = new Dictionary<string, string>
			{
				{DefaultLanguage, "English"},
				{"de", "German"},
				{"fr", "French"},
				{"es", "Spanish"},
				{"ko", "Korean"},
				{"ja", "Japanese"},
				{"zh", "Chinese"},

			};

		/// <summary>
		/// Switches the language.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <returns></returns>
		public static void SwitchLanguage(string language)
		{
			if (language == null)
				return;
			// Unsupported codes are ignored silently. Keys are case-sensitive, so "EN" is
			// rejected.
			if (SupportedLanguages.ContainsKey(language))
			{
				CultureInfo culture = new CultureInfo(language);
				if (culture != null)
				{
					Thread.CurrentThread.CurrentCulture = culture;
					Thread.CurrentThread.CurrentUICulture = culture;

					ApplicationResources resources = (ApplicationResources)Application.Current.Resources["ApplicationResources"];
					if (resources != null)
					{

						// Strings are refreshed before subscribers run, so their callbacks read
						// the new language. The cookie is written last, so a throwing subscriber
						// leaves the stored language unchanged.
						resources.RefreshStrings();
						NotifySubscribers();

						CookieHandler.SetCookie("culture", language);
					}
				}

			}
		}

		/// <summary>
		/// Switches to default language
		/// </summary>
		public static void SwitchToDefault()
		{
			// Unlike SwitchLanguage, this does not refresh resources, notify subscribers or write
			// the cookie.
			if (SupportedLanguages.ContainsKey(DefaultLanguage))
			{
				CultureInfo culture = new CultureInfo(DefaultLanguage);
				if (culture != null)
				{
					Thread.CurrentThread.CurrentCulture = culture;
					Thread.CurrentThread.CurrentUICulture = culture;
				}
			}

		}
		/// <summary>
		/// Gets the current localization setting, this is depending on the culture setting in the browser
		/// </summary>
		/// <returns></returns>
		public static string GetCurrentLocalizationSetting()
		{
			// Precedence is the override, then the "culture" cookie, then the UI culture if it is
			// supported. Otherwise null. The cookie value is returned without checking it against
			// SupportedLanguages.
			if (LanguageOverride != null)
			{
				// For example, "de-DE" gives "de".
				return new CultureInfo(LanguageOverride).TwoLetterISOLanguageName;
			}

			// check for cookie first
			string language = CookieHandler.GetCookie("culture");
			if (language != null)
				return language;

			string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

			if (SupportedLanguages.ContainsKey(lang))
				return lang;
			return null;
		}

		/// <summary>
		/// parses language csv string and returns a dictionary of keywords
		/// </summary>
		/// <param name="localizedData"></param>
		/// <returns></returns>
		public static Dictionary<string, string> ConvertToLocalizationDictionary(List<string> localizedData)
		{

			Dictionary<string, string> result = new Dictionary<string, string>();
			// The capturing group makes Split keep '=' as its own element, so "de-DE=Hallo" yields
			// ["de-DE", "=", "Hallo"]. The count of 2 stops at the first '=', so the text may
			// itself contain '='. Lines without '=' give one part and are skipped.
			Regex regExSeparator = new Regex("(=)");
			foreach (string line in localizedData)
			{
				string[] resultingParts = regExSeparator.Split(line, 2);
				if (resultingParts.Length >= 3)
				{ //meaning we have a valid result
					// Keys are upper-case two-letter codes such as "DE". The first line for each
					// language wins.
					string language = ConvertToTwoLetterISOLanguageName(resultingParts[0]).ToUpper();

					if (!result.ContainsKey(language))
					{
						result.Add(language, resultingParts[2]);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Converts to two letter ISO language name.
		/// </summary>
		/// <param name="languageName">Name of the language.</param>
		/// <returns></returns>
		public static string ConvertToTwoLetterISOLanguageName(string languageName)
		{
			// Throws ArgumentOutOfRangeException for names shorter than two characters.
			return languageName.Substring(0, 2);
		}

		/// <summary>
		/// Gets the UI language.
		/// </summary>
		/// <returns></returns>
		public static string GetUILanguage()
		{
			return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		}

		/// <summary>
		/// Subscribes to the language changed event. Make sure to use the Language Changed event in the ViewModel to update all localized data
		/// </summary>
		/// <param name="callBack">The call back.</param>
		public static void SubscribeToLanguageChangedEvent(Action callBack)
		{
			// we need to keep a weak reference here. If we don't do this, the object where the callback is in will not get garbage collected
			// Entries whose target was collected are dropped first, so the list does not grow with them.
			foreach (var collected in _subscribers.Keys.Where(k => k.Target == null).ToList())
			{
				_subscribers.Remove(collected);
			}
			_subscribers.Add(new WeakReference(callBack.Target), callBack.Method);
		}

		/// <summary>
		/// Notifies the subscribers.
		/// </summary>
		private static void NotifySubscribers()
		{
			foreach (var item in _subscribers)
			{
				// Callbacks whose target was collected are skipped. So is a static method, because
				// its Target is null.
				if (item.Key.Target != null)
				{
					// Runs on the calling thread. A throwing callback stops the remaining ones.
					item.Value.Invoke(item.Key.Target, null);
				}
			}
		}



	}
}
