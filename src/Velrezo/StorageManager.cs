/*
 * Opens a SQLite database file and hands out storage items by name, caching one item per name for
 * the manager's lifetime. SaveData fetches an item, lets the caller mutate its Value, then saves
 * it. Disposing the module also disposes the shared connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite4Unity3d;
using UnityEngine;

namespace Velrezo
{
    internal sealed class StorageManager : GameModule, IStorageManager
    {
        const string DatabaseName = "GameData.db";
        readonly SQLiteConnection _connection;
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public StorageManager()
        {
            // In the editor the database lives in the streaming assets folder, otherwise in the
            // persistent data path.
            var dbFolder = Application.isEditor
                ? Application.streamingAssetsPath
                : Application.persistentDataPath;

            if (!Directory.Exists(dbFolder))
                Directory.CreateDirectory(dbFolder);

            _connection = new SQLiteConnection(dbFolder + "/" + DatabaseName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
        }

        /// <summary>
        /// A table counts as existing when SQLite reports at least one column for it.
        /// </summary>
        public Boolean Exists(String name) => this._connection.GetTableInfo(name).Count > 0;

        /// <summary>
        /// Get or Create DataEntity based on TypeName.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">Generics Type.</typeparam>
        public IStorageItem<T> GetOrCreate<T>(String name = null) where T : class, new()
        {
            // A null or blank name falls back to the type name, so GetOrCreate<Player>() uses
            // "Player".
            if (String.IsNullOrWhiteSpace(name))
                name = typeof(T).Name;

            if (!_items.ContainsKey(name))
                _items[name] = new SqliteStorageItem<T>(this._connection, name);

            // The cast throws if the same name was first requested with a different T.
            return (IStorageItem<T>) _items[name];
        }

        public override void OnDispose()
        {
            base.OnDispose();
            this._connection.Dispose();
        }

        public void SaveData<T>(Action<T> action, String name = null) where T : class, new()
        {
            var item = this.GetOrCreate<T>(name);
            action?.Invoke(item.Value);
            item.Save();
        }
    }
}
