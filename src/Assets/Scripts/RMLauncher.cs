/*
 * AfterStart, triggered by Player, shows the saved version. With New_Launcher set, it reinstalls
 * the program into dataPath/RMLauncher through DownloadVersion; otherwise it clears any unused
 * download. In both cases it then checks the remote version: DownloadLauncherVersion fetches a
 * zipped text file, ReadTextFile keeps its last line and either offers the update or enables the
 * games button, and DeleteCheckVersion removes the fetched files. DownloadNewLauncherVersion
 * unpacks a new launcher under dataPath/temp, saves New_Launcher true with the new version, and
 * starts its batch file elevated.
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
public class RMLauncher : MonoBehaviour
{
    [Header("Extra")]
    public GameObject Target;
    /// <summary>
    /// Taken from Target in Start; AfterStart reads it with no delay.
    /// </summary>
    Player _player;
    public GameObject Button_Games;
    public Transform Loading;
    /// <summary>
    /// Only drives the spinner; it is set while DownloadNewLauncherVersion runs.
    /// </summary>
    bool Start_Loading;
    [Header("Launcher")]
    public string Download_Launch_Version;
    public Text Launcher_Version;
    private string latestVersion;
    public string Download_new_Launcher;
    public Slider Patcher;
    /// <summary>
    /// Holds the latest request from either download coroutine, whose result is checked through
    /// this field after the yield.
    /// </summary>
    UnityWebRequest New_Download;
    public Text Kb;

    public GameObject New_Versione_Mex;
    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;
    private void Start()
    {
        Kb.text = "Current Version";
        // The third argument is false, so the window is 1920x1080 and not full screen.
        Screen.SetResolution(1920, 1080, false);
        _player = Target.GetComponent<Player>();
    }
    

    public void AfterStart()
    {
        Launcher_Version.text = _player.Version_Launcher;
        // A true flag sends this run into DownloadVersion, which clears the flag only after a
        // successful download.
        if (_player.New_Launcher)
        {
            if (Directory.Exists(Application.dataPath + "/RMLauncher/RizzMaker-Test"))
                Directory.Delete(Application.dataPath + "/RMLauncher/RizzMaker-Test", true); // se il file al suo interno è il Launcher del RizzMaker-Test allora la cancella
            StartCoroutine(DownloadVersion());
        }
        else
        {
            if (Directory.Exists(Application.dataPath + "/temp/RizzMaker-Test")) // se è stata scaricata prima una versione ma non stata utilizzata la cancella in automatico
            {
                // The zip and the copy under RMLauncher are removed too, so a later extraction
                // into the same folders finds no existing files, which ZipFile.ExtractToDirectory
                // would reject.
                File.Delete(Application.dataPath + "/temp/RizzMaker-Test.zip");
                Directory.Delete(Application.dataPath + "/temp/RizzMaker-Test", true);
                if (File.Exists(Application.dataPath + "/RMLauncher/RizzMaker-Test/RizzMaker-Test.zip"))
                {
                    File.Delete(Application.dataPath + "/RMLauncher/RizzMaker-Test/RizzMaker-Test.zip");
                }
            }
        }

        // Runs on both branches, so the version check also happens while DownloadVersion is
        // working.
        StartCoroutine(DownloadLauncherVersion());
    }

    private void Update()
    {
        if (Start_Loading)
            Loading.rotation *= Quaternion.Euler(0, 0, -1);
    }

    IEnumerator DownloadLauncherVersion()
    {
        UnityWebRequest versionRequest = new UnityWebRequest(Download_Launch_Version, "GET");
        // The archive lands beside the data files and is unpacked in place; ReadTextFile then
        // opens the text file at a fixed path inside it.
        versionRequest.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/LauncherVersion.zip");
        yield return versionRequest.SendWebRequest();

        // A failed request ends here, leaving neither the message nor the games button active.
        if (versionRequest.result == UnityWebRequest.Result.Success)
        { // scarica il txt che contiene la versione dell'app
            ZipFile.ExtractToDirectory(Application.dataPath + "/LauncherVersion.zip", Application.dataPath);
            ReadTextFile(Application.dataPath + "/RizzMaker-main/LauncherVersion.txt");
        }
    }
    void ReadTextFile(string _path)
    { // legge il file txt

        StreamReader reader = new StreamReader(_path);

        while (!reader.EndOfStream)
        {
            // Each line overwrites the last, so the final line wins: for "1.0\n1.1" the value is
            // "1.1"; an empty file leaves latestVersion unchanged.
            latestVersion = reader.ReadLine();

        }
        reader.Close();
        // Exact string comparison; any difference shows the update message, and nothing is
        // ordered.
        if (_player.Version_Launcher != latestVersion)
        {
            New_Versione_Mex.SetActive(true);
        }
        else
        {
            // The values are equal here, so this assignment changes nothing; only the label and
            // button change.
            _player.Version_Launcher = latestVersion;
            Launcher_Version.text = _player.Version_Launcher;
            Button_Games.SetActive(true);
        }
        // Both outcomes clean up the fetched files.
        StartCoroutine(DeleteCheckVersion());
    }

    IEnumerator DeleteCheckVersion()
    {
        // Removing the text file lets the next check extract the archive again without clashing on
        // that file, since extraction will not overwrite an existing one.
        yield return new WaitForSeconds(0.1f);
        File.Delete(Application.dataPath + "/RizzMaker-main/LauncherVersion.txt");
        File.Delete(Application.dataPath + "/LauncherVersion.zip");
    }

    public void DownloadNewVersion()
    {
        StartCoroutine(DownloadNewLauncherVersion());
    }

    IEnumerator DownloadNewLauncherVersion()
    {
        Loading.gameObject.SetActive(true);
        Start_Loading = true;
        // File.Exists is false for a directory, so CreateDirectory runs every time; it has no
        // effect when the folder already exists.
        if (!File.Exists(Application.dataPath + "/temp"))
        {
            Directory.CreateDirectory(Application.dataPath + "/temp"); // crea una directory temporanea temp che conterrà i file scaricati
        }
        UnityWebRequest _NewVersion = new UnityWebRequest(Download_new_Launcher, "GET");
        // DownloadHandlerFile writes the body directly to disk.
        _NewVersion.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/temp/RizzMaker-Test.zip");
        New_Download = _NewVersion;
        yield return _NewVersion.SendWebRequest();

        if (New_Download.result == UnityWebRequest.Result.Success)
        {
            // Three-level unpack: the outer zip yields a folder, then two inner zips fill that
            // folder and its RMLauncher_Data subfolder. Existing files in any target make
            // extraction throw, which the cleanup in AfterStart guards against.
            ZipFile.ExtractToDirectory(Application.dataPath + "/temp/RizzMaker-Test.zip", Application.dataPath + "/temp");
            ZipFile.ExtractToDirectory(Application.dataPath + "/temp/RizzMaker-Test/UnityDll.zip", Application.dataPath + "/temp/RizzMaker-Test");
            ZipFile.ExtractToDirectory(Application.dataPath + "/temp/RizzMaker-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Application.dataPath + "/temp/RizzMaker-Test/RMLauncher_Data"); // sharedassets0.assets.resS contiene dei dati estratti da altri file quando la build

            // Flag and version are written to disk before the new process starts.
            _player.New_Launcher = true;
            _player.Version_Launcher = latestVersion;
            _player.SavePlayer();
            // ShellExecute with the "runas" verb asks Windows to run the batch file elevated; if
            // the user declines the prompt, Process.Start throws and Quit is not reached.
            ProcessStartInfo info = new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = Application.dataPath + "/temp/RizzMaker-Test/RMLauncher.bat",
                Verb = "runas",

            };
            Process.Start(info);
            yield return new WaitForSeconds(0.1f);
            Application.Quit();

        }
        else
        {
            // On failure the spinner stops and the update message stays as it was.
            Start_Loading = false;
            Loading.gameObject.SetActive(false);
        }

    }


    IEnumerator DownloadVersion()
    { // scarica il Launcher
        // Sets a 0 to 100 range; the loop below runs i from 0 to 99.
        Patcher.maxValue = 100;
        for (int i = 0; i < Patcher.maxValue; i++)
        {
            // Trace from value 0: at i = 0 the values match and the download runs at once. If it
            // fails, every later pass finds value equal to i - 1, so the bar rises by one each
            // second to 99 with no further attempt.
            if (Patcher.value != i)
            {
                Patcher.value++;
                yield return new WaitForSeconds(1);
            }
            else if (Patcher.value == i)
            {
                // File.Exists is false for folders, so CreateDirectory runs every time; it has no
                // effect when RMLauncher already exists.
                if (!File.Exists(Application.dataPath + "/RMlauncher"))
                {
                    Directory.CreateDirectory(Application.dataPath + "/RMlauncher");
                }
                UnityWebRequest _NewVersion = new UnityWebRequest(Download_new_Launcher, "GET");

                _NewVersion.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/RMLauncher/RizzMaker-Test.zip");
                New_Download = _NewVersion;
                yield return _NewVersion.SendWebRequest();

                if (New_Download.result == UnityWebRequest.Result.Success)
                {
                    // Same three-level unpack as DownloadNewLauncherVersion, but into
                    // dataPath/RMLauncher, with the inner data zip going into the program's _Data
                    // folder.
                    ZipFile.ExtractToDirectory(Application.dataPath + "/RMLauncher/RizzMaker-Test.zip", Application.dataPath + "/RMLauncher");
                    ZipFile.ExtractToDirectory(Application.dataPath + "/RMLauncher/RizzMaker-Test/UnityDll.zip", Application.dataPath + "/RMLauncher/RizzMaker-Test");
                    ZipFile.ExtractToDirectory(Application.dataPath + "/RMLauncher/RizzMaker-Test/RizzMakerProgram_Data/sharedassets0.assets.resS.zip", Application.dataPath + "/RMLauncher/RizzMaker-Test/RizzMakerProgram_Data");
                    Kb.text = "Current Version";

                    // Clearing the flag keeps the next AfterStart from taking the reinstall branch
                    // again.
                    _player.New_Launcher = false;
                    _player.SavePlayer();
                    ProcessStartInfo info = new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = Application.dataPath + "/RMLauncher/RizzMaker-Test/RMLauncher.bat",
                        Verb = "runas",

                    };
                    Process.Start(info);
                    yield return new WaitForSeconds(0.1f);
                    Application.Quit();

                }

            }
        }
    }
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
