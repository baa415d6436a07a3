using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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
        protected static void Click(string path)
        {
            var go = Find(path);
            Assert.True(go.activeInHierarchy, path + " is not shown");
            Player.Click(go);
            Player.Run(0.5f);
        }

        protected static T Presenter<T>() => Game.PresenterManager.Get<T>();
    }
}
