/*
 * Keeps one object of type T as JSON in a single SQLite row (Id 1) of a table named after its key.
 * The constructor creates the table if it is missing and loads that row. Setting Value or calling
 * FromJson writes through Save, which writes only when the serialized form differs from the cached
 * JSON. Changes made inside the object without assigning Value are stored only on an explicit
 * Save.
 */
using System;
using Newtonsoft.Json;

namespace Velrezo
{
    public interface IStorageManager
    {
        Boolean Exists(String name);
        IStorageItem<T> GetOrCreate<T>(String name = null) where T : class, new();
        void SaveData<T>(Action<T> action, String name = null) where T : class, new();
    }

    public interface IStorageItem<T>
    {
        string Key { get; }
        bool IsNullOrEmpty { get; }
        T Value { get; set; }
        string ToJson();
        void FromJson(string json);
        void Save();
        void Clear();
    }

    /// <summary>
    /// Keeps the item's JSON in one row of a table named after the item; values go in as
    /// parameters, the table name quoted.
    /// </summary>
    internal sealed class SqliteStorageItem<T> : IStorageItem<T> where T : class, new()
    {
        readonly SQLiteConnection _connection;
        readonly string _table;
        string _json;
        T _data;

        public SqliteStorageItem(SQLiteConnection connection, string key)
        {
            _connection = connection;
            Key = key;
            // Doubling each quote keeps the key one identifier: a key of a"b becomes the table
            // "a""b".
            _table = "\"" + key.Replace("\"", "\"\"") + "\"";
            _connection.Execute($"CREATE TABLE IF NOT EXISTS {_table} (Id INTEGER PRIMARY KEY, Json TEXT)");
            // With no row this yields null, so the object stays null and IsNullOrEmpty is true.
            _json = _connection.ExecuteScalar<string>($"SELECT Json FROM {_table} WHERE Id = 1");
            if (!String.IsNullOrWhiteSpace(_json))
                _data = JsonConvert.DeserializeObject<T>(_json, LocalStorageItem<T>.SerializerSettings);
        }

        public string Key { get; }

        public bool IsNullOrEmpty => String.IsNullOrWhiteSpace(_json);

        public T Value
        {
            get => _data;
            set
            {
                _data = value;
                Save();
            }
        }

        public string ToJson() => JsonConvert.SerializeObject(_data, LocalStorageItem<T>.SerializerSettings);

        public void FromJson(string json) =>
            Value = JsonConvert.DeserializeObject<T>(json, LocalStorageItem<T>.SerializerSettings);

        public void Save()
        {
            var json = ToJson();
            if (json == _json) return;
            _connection.Execute($"INSERT OR REPLACE INTO {_table} (Id, Json) VALUES (1, ?)", json);
            // The cache moves only after the write returns, so a write that throws is tried again
            // by the next Save.
            _json = json;
        }

        public void Clear()
        {
            _connection.Execute($"DELETE FROM {_table}");
            _json = null;
            _data = null;
        }
    }
}
