// The start program does Unity's part for the Boot scene, and no more: it sets the folders and the
// screen size, builds the scene's few objects, and runs frames until no coroutine is left.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Application.persistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "persistent");
        BuildBootScene(2340, 1080);
        Host.Run();
        LogTree(GameObject.Find("UIRoot").transform);
        LogTree(GameObject.Find("Boot").transform);
    }

    /// <summary>What the launch left in the scene: each object's path and components.</summary>
    static void LogTree(Transform node)
    {
        string components = string.Join(", ", node.GetComponents<Component>().Skip(1).Select(c => c is CanvasScaler ? c.GetType().Name + ((CanvasScaler)c).referenceResolution : c.GetType().Name));
        Debug.Log("scene: " + node.name + (node.parent == null ? "" : " under " + node.parent.name) + " [" + components + "]");
        for (int i = 0; i < node.childCount; i++)
        {
            LogTree(node.GetChild(i));
        }
    }

    public static void BuildBootScene(int screenWidth, int screenHeight)
    {
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Screen.width = screenWidth;
        Screen.height = screenHeight;
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Reporter").AddComponent<Reporter>();
        GameObject launchLayer = new GameObject("LaunchLayer");
        launchLayer.transform.SetParent(new GameObject("UIRoot").transform);
        launchLayer.AddComponent<CanvasScalerExtend>();
        new GameObject("UILaunch").transform.SetParent(launchLayer.transform);
        new GameObject("Boot").AddComponent<GameLaunch>();
    }
}
