// Stand-in for Unity's Localization package (UnityEngine.Localization and its Settings, Tables and
// Components namespaces). The string tables are not part of the project here, so a localized
// string reads as its entry's key, with any arguments formatted into the key's {0}-style holes.
// The locales are a short fixed list with English selected; initialisation is complete at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public string GetLocalizedString(params object[] arguments) =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments);

        public override string ToString() => TableReference + "/" + TableEntryReference;
    }

    [Serializable]
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code ?? ""; }
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get => name; set => name = value; }

        internal static Locale Make(string code, string localeName) =>
            new Locale { Identifier = new LocaleIdentifier(code), LocaleName = localeName };

        public override string ToString() => LocaleName;
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }
        public string TableCollectionName { get; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
        public override string ToString() => TableCollectionName ?? "";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public TableEntryReference(string key) { Key = key; }
        public string Key { get; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key);
        public override string ToString() => Key ?? "";
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings, DontUseFallback, UseFallback }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizedStringDatabase
    {
        // No string tables here: the entry's key stands for its text.
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            params object[] arguments)
        {
            string key = tableEntryReference.Key ?? "";
            if (arguments == null || arguments.Length == 0 || key.IndexOf('{') < 0) return key;
            try { return string.Format(CultureInfo.CurrentCulture, key, arguments); }
            catch (FormatException) { return key; }
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference,
            TableEntryReference tableEntryReference, Locale localeOverride = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) =>
            AsyncOperationHandle<string>.Done(GetLocalizedString(tableReference, tableEntryReference, arguments));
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
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference = new LocalizedString();
        public UnityEvent<string> OnUpdateString = new UnityEvent<string>();

        public void RefreshString() => OnUpdateString.Invoke(StringReference.GetLocalizedString());

        void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            RefreshString();
        }

        void OnDisable() => LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;

        void OnLocaleChanged(Locale locale) => RefreshString();
    }
}
