using System;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Starting runs and touching objects, as the player and the engine would.</summary>
public static class Play
{
    /// <summary>
    /// A new run (a new install unless newInstall is false) that has passed home once: the
    /// persistent music and popup root exist, then the named scene is loaded and built in code
    /// (an InfoButton is added for the popup root's first-run guide); its first frame runs.
    /// </summary>
    public static void NewRun(string scene, Action buildScene, bool newInstall = true)
    {
        Host.Reset(newInstall);
        Scenes.BuildMusic();
        Scenes.BuildPopupRoot();
        SceneManager.sceneLoaded += (s, mode) =>
        {
            if (s.name == scene)
            {
                buildScene();
                if (GameObject.Find("InfoButton") == null)
                {
                    Build.Button("InfoButton");
                }
            }
        };
        Host.LoadScene(scene);
        Host.Frame();
    }

    /// <summary>The screen point over an object, through the main camera.</summary>
    public static Vector2 At(GameObject go)
    {
        return Host.ScreenPoint(go.transform.position);
    }

    /// <summary>Touches down on an object, moves the finger to a world point in steps, and lifts.</summary>
    public static void Drag(GameObject from, Vector3 to, int steps = 10)
    {
        Vector2 start = At(from);
        Vector2 end = Host.ScreenPoint(to);
        Host.Down(start);
        for (int i = 1; i <= steps; i++)
        {
            Host.Move(start + (end - start) * ((float)i / steps));
        }
        Host.Up();
    }

    /// <summary>Runs frames until the popup is open; false when it never opened.</summary>
    public static bool UntilOpen(string popup, float maxSeconds = 30f)
    {
        return Host.RunUntil(() => Sc_PopupController.Instance.GetPopupActiveState(popup), maxSeconds);
    }

    /// <summary>
    /// After a round won on the fifth stamp: waits for the sticker choice, which keeps the scene,
    /// closes it and starts the game again through its own Init.
    /// </summary>
    public static void Replay()
    {
        Assert.True(UntilOpen("PopupSticker"));
        Sc_PopupController.Instance.ClosePopupByName("PopupSticker");
        Sc_SceneManager.Instance.framework.Init();
    }
}
