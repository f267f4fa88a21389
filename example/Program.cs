// The example host: builds the launcher scene in code and runs its frames, as a Unity scene and player would.
// dotnet run --project example -- <Launcher|RMLauncher> <app folder> <version url> <download url>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// RMLauncher_Data under the app folder takes the place of Unity's data folder, so files the
// launchers write relative to dataPath land inside the app folder given on the command line; it is
// created first so those writes find it.
Application.dataPath = Path.GetFullPath(args[1]) + "/RMLauncher_Data";
Directory.CreateDirectory(Application.dataPath);

GameObject scene = new GameObject();
// Any first argument other than RMLauncher gives a Launcher.
MonoBehaviour launcher = args[0] == "RMLauncher" ? scene.AddComponent<RMLauncher>() : scene.AddComponent<Launcher>();
scene.AddComponent<Player>().Target = scene;
Text version = Ui<Text>();
Text kb = Ui<Text>();
// The three panels start hidden, so the screen line names one only after the launcher activates
// it.
GameObject panel = Hidden();
GameObject games = Hidden();
GameObject loading = Hidden();

// Unity fills a component's fields from the scene by name: so does the host, for both launchers.
Set("Target", scene);
Set("Launcher_Version", version);
Set("Kb", kb);
Set("progressBar", Ui<Slider>());
Set("Patcher", Ui<Slider>());
Set("New_Version", panel);
Set("New_Versione_Mex", panel);
Set("Button_Games", games);
Set("Loading", loading.transform);
Set("versionUrl", args[2]);
Set("Download_Launch_Version", args[2]);
Set("downloadUrl", args[3]);
Set("Download_new_Launcher", args[3]);
foreach (string link in new[] { "Web_Site", "News_1", "News_2", "Social_1", "Social_2", "Social_3" })
    Set(link, "https://example.com/" + link);

ConcurrentQueue<string> clicks = new ConcurrentQueue<string>();
bool inputEnded = false;
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        clicks.Enqueue(line.Trim());
    inputEnded = true;
}) { IsBackground = true }.Start();

string shown = null;
bool wasIdle = false;
while (!Engine.Quitting)
{
    Engine.Frame();
    string screen = $"[{version.text}] [{kb.text}]" + (panel.activeSelf ? " New_Version" : "") + (games.activeSelf ? " Button_Games" : "") + (loading.activeSelf ? " Loading" : "");
    if (screen != shown)
        Console.WriteLine(shown = screen);
    // ended is read before the queue: if input had ended by then, every line is already queued, so
    // an empty queue really means no clicks are left.
    bool ended = inputEnded;
    // A click is sent only after two frames in a row with no pending coroutine, so work started by
    // Start or the previous click finishes first; wasIdle is cleared after sending so the next
    // click waits again.
    if (Engine.Busy)
        wasIdle = false;
    else if (!wasIdle)
        wasIdle = true;
    else if (clicks.TryDequeue(out string button))
    {
        scene.SendMessage(button);
        wasIdle = false;
    }
    else if (ended)
        break;
    Thread.Sleep(16);
}

T Ui<T>() where T : Component, new()
{
    return new GameObject().AddComponent<T>();
}

GameObject Hidden()
{
    GameObject hidden = new GameObject();
    hidden.SetActive(false);
    return hidden;
}

void Set(string field, object value)
{
    // Fields the chosen launcher lacks are skipped, which lets one list serve both launchers; only
    // public fields are found.
    launcher.GetType().GetField(field)?.SetValue(launcher, value);
}
