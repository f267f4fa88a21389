/*
 * Runs a self-replacing update cycle. CheckVersion compares a remote version string with the
 * version Player keeps. DownloadAndUpdate fetches and unpacks a zip, records the running install
 * folder in Player.Initial_Path, sets Player.New_Launcher, starts the unpacked copy's batch file
 * and quits. When a copy starts with New_Launcher set, NewTest wipes Initial_Path, copies its own
 * install over it, clears the flag and starts the batch file there. Player's saved fields are the
 * only state linking the two runs, so each step saves before Process.Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.Networking;
using System.Diagnostics;
using UnityEngine.UI;
using System.IO.Compression;

public class Launcher : MonoBehaviour
{
    [Header("Launcher")]
    public string versionUrl = "URL_DEL_FILE_VERSIONE"; // URL del file di versione
    public string downloadUrl = "URL_DEL_FILE_PROGRAMMA"; // URL del file eseguibile
    [Header("EXTRA")]
    private Player _player;
    /// <summary>
    /// The GameObject holding Player; Start reads the component from it and the rest of the class
    /// reaches the saved fields through that reference.
    /// </summary>
    public GameObject Target;

    /// <summary>
    /// Trimmed text of the version file, kept so DownloadAndUpdate can store it as the new
    /// Version_Launcher once unpacking finishes.
    /// </summary>
    private string latestVersion;
    public Slider progressBar;
    public Text Kb;

    public GameObject New_Version;
    public Transform Loading;
    /// <summary>
    /// Set by CheckVersion when the versions differ; it switches the label to a percentage and
    /// makes Loading spin each frame.
    /// </summary>
    bool Start_Loading;
    public Text Launcher_Version;
    public GameObject Button_Games;

    private void Start()
    {
        // The third argument is false, so the window is 1920x1080 and not full screen.
        Screen.SetResolution(1920, 1080, false);
        _player = Target.GetComponent<Player>();
    }

    public void AfterStart()
    {
        StartCoroutine(NewTest()); // se è passata una nuova versione e si ha appena fatto l'update parte altrimenti no
    }

    private void Update()
    {
        if (Start_Loading)
        {
            Kb.text = "Download Patch : " + progressBar.value.ToString() + " %";
        }
        else
        {
            Kb.text = "Current Version";
        }
        // Turns one degree clockwise per frame, so the spin speed follows the frame rate.
        if (Start_Loading)
            Loading.rotation *= Quaternion.Euler(0, 0, -1);

        // Refreshed every frame, so a version saved by DownloadAndUpdate shows at once.
        Launcher_Version.text = _player.Version_Launcher;
    }

    private IEnumerator NewTest()
    {
        // The short wait means _player is first read on a later frame, not inside the AfterStart
        // call.
        yield return new WaitForSeconds(0.1f);

        if (_player.New_Launcher)
        {
            // Removes the whole previous install recursively before copying; Directory.Delete
            // throws if Initial_Path is null or does not exist.
            Directory.Delete(_player.Initial_Path, true);
            Directory.CreateDirectory(_player.Initial_Path + "/RMLauncher");

            // The parent of Application.dataPath is the folder holding the running executable, so
            // every file of this copy is taken.
            string source = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            foreach (string s in files)
            {
                // Keeps each file's path relative to the source root, e.g. source/X_Data/a.dll
                // lands at Initial_Path/X_Data/a.dll.
                string fileName = Path.Combine(_player.Initial_Path, Path.GetRelativePath(source, s));
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.Copy(s, fileName, true);
            }

            // The flag is cleared and saved before the next process starts, so a later run does
            // not repeat this copy.
            _player.New_Launcher = false;
            _player.SavePlayer();

            Process.Start(Path.Combine(_player.Initial_Path, "RMLauncher.bat"));
            Application.Quit();
        }
        else
        {
            // The old unpack folder is removed because ZipFile.ExtractToDirectory in
            // DownloadAndUpdate throws when a file it would write already exists.
            string tempDownloadPath = "C:/Users/Public/RizzMaker/tempDownload";
            if (Directory.Exists(tempDownloadPath))
            {
                Directory.Delete(tempDownloadPath, true);
            }
            StartCoroutine(CheckVersion());
        }
    }

    private IEnumerator CheckVersion()
    {
        UnityWebRequest versionRequest = UnityWebRequest.Get(versionUrl);
        yield return versionRequest.SendWebRequest();
        // On any network or HTTP failure the coroutine ends with neither New_Version nor
        // Button_Games shown.
        if (versionRequest.result != UnityWebRequest.Result.Success)
            yield break;

        latestVersion = versionRequest.downloadHandler.text.Trim();
        // Plain string inequality: any difference, such as stored "0.0.1" against "0.0.2", counts
        // as a new version; no ordering is checked.
        if (latestVersion != _player.Version_Launcher)
        {
            New_Version.SetActive(true);
            Start_Loading = true;
        }
        else
        {
            Start_Loading = false;
            Button_Games.SetActive(true);
        }
    }

    public void StartDownload()
    {
        Loading.gameObject.SetActive(true);
        StartCoroutine(DownloadAndUpdate());
    }

    private IEnumerator DownloadAndUpdate()
    {
        string localPath = "C:/Users/Public/RizzMaker/tempDownload";
        Directory.CreateDirectory(localPath);
        UnityWebRequest _NewVersion = UnityWebRequest.Get(downloadUrl);
        // DownloadHandlerFile streams the body straight to this path, so the zip is not held in
        // memory.
        string fullPath = Path.Combine(localPath, "RizzMaker-Test.zip");
        _NewVersion.downloadHandler = new DownloadHandlerFile(fullPath);
        yield return _NewVersion.SendWebRequest();
        if (_NewVersion.result != UnityWebRequest.Result.Success)
        {
            // Hides the spinner but leaves the partial file; NewTest clears the temp folder on the
            // next start.
            Loading.gameObject.SetActive(false);
            yield break;
        }
        // The outer archive unpacks into the temp folder itself; the next lines expect a top-level
        // folder matching newLauncherPath, plus UnityDll.zip and sharedassets0.assets.resS.zip at
        // the temp root.
        ZipFile.ExtractToDirectory(fullPath, localPath);
        string newLauncherPath = localPath + "/RizzMaker-Test";
        string newDataPath = localPath + "/RizzMaker-Test/RizzMakerProgram_Data";

        ZipFile.ExtractToDirectory(Path.Combine(localPath, "UnityDll.zip"), newLauncherPath);
        ZipFile.ExtractToDirectory(Path.Combine(localPath, "sharedassets0.assets.resS.zip"), newDataPath);
        yield return new WaitForSeconds(0.01f);
        // Applica la nuova versione
        _player.Initial_Path = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
        // Install path, flag and version are saved together, so the started copy takes NewTest's
        // copy branch when it loads them.
        _player.New_Launcher = true;
        _player.Version_Launcher = latestVersion;
        _player.SavePlayer();
        // The batch file runs from the unpacked folder, and this instance then quits, leaving its
        // files to be overwritten by NewTest in the new copy.
        Process.Start(newLauncherPath + "/RMLauncher.bat");
        Application.Quit();
    }

    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;

    /// <summary>
    /// Each link method passes one inspector-set string to Application.OpenURL; Facebook, Discord
    /// and Youtube use Social_1, Social_2 and Social_3.
    /// </summary>
    public void WebSite()
    {
        Application.OpenURL(Web_Site);
    }

    public void News1()
    {
        Application.OpenURL(News_1);
    }

    public void News2()
    {
        Application.OpenURL(News_2);
    }

    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }

    public void Discord()
    {
        Application.OpenURL(Social_2);
    }

    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }
}
