/*
 * Keeps typed user preferences in an in-memory SettingsPropertyValueCollection that is backed by a
 * SettingsProvider. Get looks up a scope-prefixed key in that cache and, on a miss, asks the
 * provider and caches the returned value. Set only writes into the cache, and Save hands the whole
 * cache to the provider. The instance lock guards the cache, while the static lock spans provider
 * calls across all instances. Get and Save take the two locks in the same order, instance first.
 */
using System.Configuration;
using System.Security.Principal;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Represents a sample implementor of <see cref="IPreferencesService"/>.
    /// </summary>
    public class PreferencesService : IPreferencesService
    {
        // This mechanism has the capability of supporting a multi-account,
        // single-machine scheme, single-account, multi-machine scheme as well 
        // as single-account, single-machine scheme depending upon the settings 
        // provided by the sealed LocalFileSettingsProvider class.  You can
        // either accept the default settings configuration or you can use
        // app.config to specify a custom config file path.
        //
        // When this sample mechanism is provided with a 'scope', it 
        // behaves as the single-account, single machine scheme.  Without a
        // scope, it behaves as the multi-account, single-machine scheme.

        private readonly SettingsContext _context;
        private readonly SettingsProvider _provider;
        private readonly string _scope;
        private readonly SettingsPropertyValueCollection _values;
        /// <summary>
        /// Guards reads and writes of _values in Get, Set and Save.
        /// </summary>
        private readonly object _lockInstance = new object();
        /// <summary>
        /// Static, so provider calls from different PreferencesService instances never overlap.
        /// </summary>
        private static readonly object LockGlobal = new object();

        /// <summary>
        /// The scope is the current Windows account name, so keys look like "HOST\name_Key" and
        /// different accounts get separate entries.
        /// </summary>
        public PreferencesService()
            : this("Sesam Manager", (WindowsIdentity.GetCurrent()).Name)
        {
        }

        public PreferencesService(string applicationName, string scope)
        {
            _scope = scope;
            _provider = new LocalFileSettingsProvider();
            _context = new SettingsContext { { "SettingsKey", string.Empty }, { "GroupName", applicationName } };
            _values = new SettingsPropertyValueCollection();
        }

        /// <summary>
        /// No scope is set here, so CompleteKey leaves every key unprefixed.
        /// </summary>
        public PreferencesService(SettingsProvider provider, SettingsContext context)
        {
            _provider = provider;
            _context = context;
            _values = new SettingsPropertyValueCollection();
        }


        public T Get<T>(string key, T defaultValue)
        {
            return Get(_scope, key, defaultValue);
        }

        /// <summary>
        /// Writes every cached value, including values that were only read through Get.
        /// </summary>
        public void Save()
        {
            lock (_lockInstance)
            {
                lock (LockGlobal)
                {
                    _provider.SetPropertyValues(_context, _values);
                }
            }
        }

        /// <summary>
        /// Nothing is persisted until Save is called.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            Set(_scope, key, value);
        }

        /// <summary>
        /// Example: scope "S" and key "Width" give "S_Width"; a null or empty scope returns "Width"
        /// unchanged.
        /// </summary>
        private static string CompleteKey(string scope, string key)
        {
            if (!string.IsNullOrEmpty(scope))
            {
                return scope + "_" + key;
            }

            return key;
        }

        private SettingsProperty CreateProperty<T>(string propertyName)
        {
            var attributes = new SettingsAttributeDictionary();
            var scopeAttr = new UserScopedSettingAttribute();
            attributes.Add(scopeAttr.TypeId, scopeAttr);

            // The property is not read-only, defaults to default(T), serializes as XML and has
            // both throw-on-error flags false, so a failed serialization leaves the value null
            // instead of throwing; Set relies on that.
            var property = new SettingsProperty(
                propertyName,
                typeof(T),
                _provider,
                false,
                default(T),
                SettingsSerializeAs.Xml,
                attributes,
                false,
                false);

            return property;
        }

        private T Get<T>(string scope, string key, T defaultValue)
        {
            lock (_lockInstance)
            {
                var completeKey = CompleteKey(scope, key);

                // The cache is checked first; the provider is queried only on a miss.
                var value = _values[completeKey];
                if (value == null)
                {
                    var properties = new SettingsPropertyCollection();
                    var property = CreateProperty<T>(completeKey);
                    properties.Add(property);

                    lock (LockGlobal)
                    {
                        var collection = _provider.GetPropertyValues(_context, properties);
                        value = collection[completeKey];
                    }

                    if (value != null)
                    {
                        _values.Add(value);
                    }
                }

                // UsingDefaultValue is true when the property's own default stands in for a stored
                // value; in that case the caller's defaultValue is returned, not default(T).
                if (value != null && value.PropertyValue != null && !value.UsingDefaultValue)
                {
                    // The cached property keeps the type from its first Get or Set, so reading the
                    // same key as another type returns defaultValue: after Set<int>("W", 5),
                    // Get<long>("W", 0) gives 0.
                    if (value.Property.PropertyType == typeof(T))
                    {
                        return (T)value.PropertyValue;
                    }
                }
            }

            return defaultValue;
        }

        private void Set<T>(string scope, string key, T value)
        {
            var completeKey = CompleteKey(scope, key);

            SettingsPropertyValue serializedValue;
            lock (_lockInstance)
            {
                serializedValue = _values[completeKey];
                if (serializedValue == null)
                {
                    var property = CreateProperty<T>(completeKey);
                    serializedValue = new SettingsPropertyValue(property);
                    _values.Add(serializedValue);
                }

                serializedValue.PropertyValue = value;
            }

            // The SerializedValue getter serializes PropertyValue, so a null result for a non-null
            // reference value means it could not be serialized. The value stays in the cache even
            // when this throws.
            if (!typeof(T).IsValueType)
            {
                if (value != null && serializedValue.SerializedValue == null)
                {
                    throw new System.Exception("Unable to serialize preference " + key);
                }
            }
        }
    }
}
