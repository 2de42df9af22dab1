// Stand-in for Unity's Localization package (UnityEngine.Localization and its Settings, Tables and
// Components namespaces). The string tables are not part of the project here, so a localized
// string reads as its entry's key, followed by any arguments it is given.
// The locales are a short fixed list with English selected; initialisation is complete at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        readonly TableEntryReference _entry;

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) { _entry = entryReference; }

        public string GetLocalizedString(params object[] arguments) => LocalizedStringDatabase.Text(_entry, arguments);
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
    // The table is named but never read: there are no string tables here.
    public struct TableReference
    {
        public TableReference(string tableCollectionName) { }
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
        // No string tables here: the entry's key stands for its text.
        internal static string Text(TableEntryReference entry, object[] arguments)
        {
            string key = entry.Key ?? "";
            if (arguments == null || arguments.Length == 0) return key;
            // No table holds the entry's text, so its arguments follow its key.
            return key + " " + string.Join(" ", arguments);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference,
            TableEntryReference tableEntryReference, Locale localeOverride = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) =>
            AsyncOperationHandle<string>.Done(Text(tableEntryReference, arguments));
    }

    public class LocalizationSettings : ScriptableObject
    {
        static LocalesProvider _availableLocales;
        static Locale _selectedLocale;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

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

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            AsyncOperationHandle<LocalizationSettings>.Done(null);
    }
}

namespace UnityEngine.Localization.Components
{
    // SystemManager.cs imports this namespace and uses nothing in it; one blank type keeps it present.
    public class LocalizeStringEvent : MonoBehaviour { }
}
