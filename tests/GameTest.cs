using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Velrezo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Girl.Tests
{
    /// <summary>
    /// Starts the game as the host does (the boot view, Game, the frame loop) on a fresh save folder;
    /// taps go through the engine's click path.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "girl-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Boot();
        }

        /// <summary>Starts (or restarts) the game on the same save folder and waits for the main screen.</summary>
        protected void Boot()
        {
            Directory.CreateDirectory(SaveDir);
            Player.Reset(null, SaveDir);
            var preloader = Player.Instantiate("Boot.prefab").transform.Find("Preloader").gameObject;
            for (int i = 0; i < 300 && preloader.activeSelf; i++)
                Player.Run(0.1f);
            Assert.False(preloader.activeSelf, "the preloader never finished");
            Player.Run(0.5f);
        }

        public void Dispose()
        {
            Player.Reset(null, SaveDir);
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }

        /// <summary>A node by its path from a scene root: "UIManager/MainUI/studyBtn".</summary>
        protected static GameObject Find(string path)
        {
            var parts = path.Split('/');
            var go = Player.Roots.LastOrDefault(r => r.name == parts[0]);
            Assert.True(go != null, "no root " + parts[0]);
            foreach (var part in parts.Skip(1))
            {
                var t = go.transform.Find(part);
                Assert.True(t != null, "no node " + path);
                go = t.gameObject;
            }
            return go;
        }

        protected static bool Active(string path) => Find(path).activeInHierarchy;

        protected static string Text(string path) => Find(path).GetComponent<Text>().text;

        /// <summary>A tap, then half a second of game time as the host lets pass.</summary>
        protected static void Click(string path) => Tap(Find(path));

        protected static T Presenter<T>() => Game.PresenterManager.Get<T>();

        protected const string Closet = "UIManager/ClosetUI/closetContent";
        protected const string Series = "UIManager/ClosetUI/seriesScrollView/seriesContent";
        protected const string Car = "UIManager/BuyCarUI/";

        /// <summary>The shown children of a node, in order.</summary>
        protected static List<GameObject> Rows(string path)
        {
            var t = Find(path).transform;
            return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).Where(g => g.activeSelf).ToList();
        }

        /// <summary>The shown row holding a text or a sprite of that name.</summary>
        protected static GameObject Row(string path, string name) => Rows(path).Single(r =>
            r.GetComponentsInChildren<Text>(true).Any(t => t.text == name) ||
            r.GetComponentsInChildren<Image>(true).Any(i => i.sprite != null && i.sprite.name == name));

        protected static void Tap(GameObject go, string child = null)
        {
            go = child == null ? go : go.transform.Find(child).gameObject;
            Assert.True(go.activeInHierarchy, go.name + " is not shown");
            Player.Click(go);
            Player.Run(0.5f);
        }

        protected static string Text(GameObject go, string child) => go.transform.Find(child).GetComponent<Text>().text;

        protected static string Sprite(string path) => Find(path).GetComponent<Image>().sprite?.name;

        protected static bool Dot(GameObject go) =>
            Enumerable.Range(0, go.transform.childCount).Any(i => go.transform.GetChild(i).name == "RedDot(Clone)" && go.transform.GetChild(i).gameObject.activeSelf);

        protected static bool Warned(string message) =>
            Shown("WarnningPopupUI") && Rows("UIManager/WarnningPopupUI/panel").Any(r => Text(r, "Text") == message);

        protected static bool Shown(string ui) => Find("UIManager").transform.Find(ui)?.gameObject.activeSelf == true;

        protected static string Stars() => Text("UIManager/ResourceUI/startButton/startText");

        protected static string Stamina() => Text("UIManager/PlayerStatusUI/staminaSlider/staminaText");

        /// <summary>An item as the database holds it now.</summary>
        protected T Saved<T>(string table = null) where T : class, new()
        {
            using var db = new SQLite.SQLiteConnection(Path.Combine(SaveDir, "GameData.db"));
            return JsonConvert.DeserializeObject<T>(db.ExecuteScalar<string>($"SELECT Json FROM \"{table ?? typeof(T).Name}\" WHERE Id = 1"),
                LocalStorageItem<T>.SerializerSettings);
        }
    }
}
