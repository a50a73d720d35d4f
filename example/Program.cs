using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The host's part of the start: boots the engine stand-in, builds each scene's objects when
    /// it loads, runs the title and frames until home is up, printing the app's log.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Host.Reset();
            string content = System.IO.Path.Combine(AppContext.BaseDirectory, "ServerContent");
            Host.Setting("HTTP_PROXY", Server.StandInServer.Start(content, System.IO.Path.Combine(Application.persistentDataPath, "server")));
            Host.LogListener = (type, text) => Console.WriteLine(type + ": " + text);
            SceneManager.sceneLoaded += (scene, mode) => Scenes.BuildScene(scene.name);
            Host.LoadScene(Scenes.Title);
            Host.RunStartupMethods();
            bool home = Host.RunUntil(() => Host.ActiveScene == Scenes.Home && GameObject.Find("MainObjectGroup") != null, 60f);
            Host.Frame(60);
            Console.WriteLine(home ? "Home is up." : "Home did not come up.");
            Server.StandInServer.Stop();
            return home ? 0 : 1;
        }
    }
}
