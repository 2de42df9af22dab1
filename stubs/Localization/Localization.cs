// Stand-in for Unity's Localization package (UnityEngine.Localization and its Settings, Tables and
// Components namespaces). A string table is the JSON object Data/Localization/<table>.json next to
// the running program (entry key to text), read when first asked for. A localized string reads as
// its entry's text, or as its key where the table or the entry is missing, followed by any
// arguments it is given (a dictionary of named values as its name=value pairs).
// The locales are a short fixed list with English selected; initialisation is complete at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        readonly TableReference _table;
        readonly TableEntryReference _entry;

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) { _table = tableReference; _entry = entryReference; }

        /// <summary>
        /// Arguments are added after the entry text, separated by spaces, instead of being
        /// formatted into it as the package does. A missing table or entry gives the key itself.
        /// </summary>
        public string GetLocalizedString(params object[] arguments) => LocalizedStringDatabase.Text(_table, _entry, arguments);
    }

    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code ?? ""; }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get => name; set => name = value; }

        internal static Locale Make(string code, string localeName) =>
            new Locale { Identifier = new LocaleIdentifier(code), LocaleName = localeName };
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }
        public string TableCollectionName { get; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
    }

    public struct TableEntryReference
    {
        public TableEntryReference(string key) { Key = key; }
        public string Key { get; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key);
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizedStringDatabase
    {
        static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();

        static Dictionary<string, string> Table(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!Tables.TryGetValue(name, out var table))
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Data", "Localization", name + ".json");
                Tables[name] = table = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
            }
            return table;
        }

        static string Argument(object argument) => argument is IDictionary named
            ? string.Join(" ", named.Keys.Cast<object>().Select(name => name + "=" + named[name]))
            : argument?.ToString();

        internal static string Text(TableReference table, TableEntryReference entry, object[] arguments)
        {
            string key = entry.Key ?? "";
            string text = Table(table.TableCollectionName) is { } entries && entries.TryGetValue(key, out var found) ? found : key;
            if (arguments == null || arguments.Length == 0) return text;
            return text + " " + string.Join(" ", arguments.Select(Argument));
        }

        /// <summary>
        /// The locale override and fallback behaviour are ignored here, unlike the package, so
        /// every locale gets the same text.
        /// </summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference,
            TableEntryReference tableEntryReference, Locale localeOverride = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) =>
            AsyncOperationHandle<string>.Done(Text(tableReference, tableEntryReference, arguments));
    }

    public class LocalizationSettings : ScriptableObject
    {
        static LocalesProvider _availableLocales;
        static Locale _selectedLocale;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>
        /// This is a fixed list of three locales with English first, where the package reads the
        /// project's own locale assets.
        /// </summary>
        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (_availableLocales == null)
                {
                    _availableLocales = new LocalesProvider();
                    _availableLocales.Locales.Add(Locale.Make("en", "English (en)"));
                    _availableLocales.Locales.Add(Locale.Make("zh-Hans", "Chinese (Simplified) (zh-Hans)"));
                    _availableLocales.Locales.Add(Locale.Make("ko", "Korean (ko)"));
                }
                return _availableLocales;
            }
        }

        public static Locale SelectedLocale
        {
            get => _selectedLocale ??= AvailableLocales.Locales[0];
            set
            {
                if (ReferenceEquals(SelectedLocale, value)) return;
                _selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// This handle is finished at once with a null Result, where the package's handle yields
        /// the settings instance.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            AsyncOperationHandle<LocalizationSettings>.Done(null);
    }
}

namespace UnityEngine.Localization.Components
{
    // SystemManager.cs imports this namespace and uses nothing in it; one blank type keeps it present.
    public class LocalizeStringEvent : MonoBehaviour { }
}
