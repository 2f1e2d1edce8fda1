// The start: what Unity does when the game launches and no more. It sets the application paths to
// this build, builds the boot scene (ScreensizeManager, and Preloader with its bar and text), fills
// the Splash and Main scenes when they load, and runs frames until Main is active, printing each
// scene as it loads.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Start
{
    /// <summary>A scene object built inactive, its components added; the caller fills their
    /// fields and activates it, as scene loading does.</summary>
    private static GameObject Build(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    public static int Main()
    {
        Application.productName = "Heroes";
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        EngineHost.Reset("Boot");
        Console.WriteLine("scene: Boot");
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("scene: " + scene.name);
            if (scene.name == "Splash")
            {
                var canvas = Build("Canvas", null);
                var logo = Build("Logo", canvas.transform, typeof(Image));
                logo.SetActive(true);
                EngineHost.SetField(canvas.AddComponent<SplashManager>(), "_logo", logo.GetComponent<Image>());
                canvas.SetActive(true);
            }
            else if (scene.name == "Main")
            {
                var title = Build("Title", null, typeof(TMPro.TextMeshProUGUI), typeof(LocalizedTextMesh));
                EngineHost.SetField(title.GetComponent<LocalizedTextMesh>(), "_localizationKey", "application_name");
                title.SetActive(true);
                Console.WriteLine("main menu title: " + title.GetComponent<TMPro.TextMeshProUGUI>().text);
            }
        };

        var preloader = Build("Preloader", null, typeof(Preloader));
        var bar = Build("Bar", preloader.transform, typeof(Image));
        var text = Build("Text", preloader.transform);
        bar.SetActive(true);
        EngineHost.SetField(preloader.GetComponent<Preloader>(), "_progress", bar.GetComponent<Image>());
        EngineHost.SetField(preloader.GetComponent<Preloader>(), "_text", text);
        preloader.SetActive(true);
        var screen = Build("ScreensizeManager", null, typeof(ScreensizeManager));
        screen.SetActive(true);

        for (var frame = 0; frame < 3000 && SceneManager.GetActiveScene().name != "Main"; frame++)
        {
            EngineHost.Frame();
        }
        Console.WriteLine($"screen: {Screen.width}x{Screen.height}, full screen {Screen.fullScreen}");
        return SceneManager.GetActiveScene().name == "Main" && EngineHost.Exceptions == 0 ? 0 : 1;
    }
}
