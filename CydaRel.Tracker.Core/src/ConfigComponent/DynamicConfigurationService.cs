/*
 * Serves typed configuration values from a key/value snapshot built out of the dynamic
 * configuration list held by the in-memory database. Refresh copies that list into a new
 * case-insensitive dictionary with trimmed keys and then swaps the whole dictionary in, so readers
 * see either the old or the new snapshot. Every typed getter goes through TryGet and returns the
 * caller's fallback when the key is missing, blank or unparsable; unparsable values also log a
 * warning. Until Refresh first runs, the snapshot is empty and every getter returns its fallback.
 */
using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ConfigComponent
{
    /// <summary>
    /// Serves dynamic configuration items from the server configuration cached in the
    /// in-memory database. Values are read from a snapshot built by <see cref="Refresh"/>.
    /// </summary>
    public class DynamicConfigurationService : IDynamicConfigurationService
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;

        // Immutable snapshot, replaced as a whole on each refresh.
        private volatile Dictionary<string, string> _snapshot = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DynamicConfigurationService(IInMemoryDb inMemoryDb, ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
        }

        public void Refresh()
        {
            try
            {
                // A missing database, server config or list gives null here, and the old snapshot
                // is then replaced by an empty one.
                List<DynamicConfigurationItem> items = _inMemoryDb?.TrackerConfigFromServer?.DynamicConfigurations;
                var snapshot = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                if (items != null)
                {
                    foreach (DynamicConfigurationItem item in items)
                    {
                        // Null items and blank keys are skipped; because keys are trimmed and
                        // compared ignoring case, " Foo" and "FOO" collide and the later item
                        // wins; null values are stored as they are.
                        if (item != null && !string.IsNullOrWhiteSpace(item.Key))
                        {
                            snapshot[item.Key.Trim()] = item.Value;
                        }
                    }
                }

                // Published only once it is fully built; if anything above throws, the previous
                // snapshot stays in use.
                _snapshot = snapshot;

                _loggingManager.Info($"DynamicConfigurationService refreshed with {snapshot.Count} key(s).");
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so a failed refresh leaves the service
                // running on its last snapshot.
                _loggingManager.Error(exception, nameof(Refresh), nameof(DynamicConfigurationService));
            }
        }

        public bool TryGet(string key, out string value)
        {
            value = null;

            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // The lookup key is trimmed to match the trimmed stored keys.
            return _snapshot.TryGetValue(key.Trim(), out value);
        }

        public string GetString(string key, string fallback)
        {
            // A key stored with a null value counts as missing and yields the fallback.
            return TryGet(key, out string value) && value != null ? value : fallback;
        }

        public bool GetBool(string key, bool fallback)
        {
            if (!TryGet(key, out string raw) || string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            string normalized = raw.Trim();

            // Accepts "true"/"false" in any case as well as "1"/"0".
            if (bool.TryParse(normalized, out bool parsed))
            {
                return parsed;
            }

            // Other spellings such as "yes" or "on" fall through to the warning below and return
            // the fallback.
            if (normalized == "1")
            {
                return true;
            }

            if (normalized == "0")
            {
                return false;
            }

            WarnUnparsable(key, normalized, "bool");

            return fallback;
        }

        public int GetInt(string key, int fallback)
        {
            if (!TryGet(key, out string raw) || string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            // Invariant culture with Integer style accepts a leading sign but no group separators,
            // so "1,000" and out-of-range "2147483648" both fail and return the fallback.
            if (int.TryParse(raw.Trim(), System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int parsed))
            {
                return parsed;
            }

            WarnUnparsable(key, raw, "int");

            return fallback;
        }

        public long GetLong(string key, long fallback)
        {
            if (!TryGet(key, out string raw) || string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            if (long.TryParse(raw.Trim(), System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out long parsed))
            {
                return parsed;
            }

            WarnUnparsable(key, raw, "long");

            return fallback;
        }

        public decimal GetDecimal(string key, decimal fallback)
        {
            if (!TryGet(key, out string raw) || string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            // Float style accepts a decimal point and an exponent but no group separators: "1.5e3"
            // gives 1500, while "1,5" fails and returns the fallback.
            if (decimal.TryParse(raw.Trim(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out decimal parsed))
            {
                return parsed;
            }

            WarnUnparsable(key, raw, "decimal");

            return fallback;
        }

        public T GetJson<T>(string key, T fallback)
        {
            if (!TryGet(key, out string raw) || string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            try
            {
                T parsed = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(raw);
                // A stored JSON literal null deserializes to null and returns the fallback without
                // logging a warning.
                if (parsed == null)
                {
                    return fallback;
                }
                return parsed;
            }
            catch (Exception exception)
            {
                // Malformed JSON or a type mismatch lands here and only the exception message is
                // logged.
                _loggingManager.Warn($"DynamicConfiguration key '{key}' is not valid json for {typeof(T).Name}; using fallback. " + exception.Message);
                return fallback;
            }
        }

        private void WarnUnparsable(string key, string raw, string expectedType)
        {
            _loggingManager.Warn($"DynamicConfiguration key '{key}' has value '{raw}' which is not a valid {expectedType}; using fallback.");
        }
    }
}
