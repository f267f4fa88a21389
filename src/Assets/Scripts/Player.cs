/*
 * Holds the launcher's saved state: version, new-copy flag and install path. On Start it loads
 * this state from the shared folder, or seeds it there, and then sends AfterStart to Target, so
 * launcher code runs only after the fields are filled.
 */
using UnityEngine;
using System.IO;

public class Player : MonoBehaviour
{
    public GameObject Target;
    public string Version_Launcher;
    public bool New_Launcher;
    public string Initial_Path;
    // Start is called before the first frame update
    private void Start()
    {
        string _path = "C:/Users/Public/RizzMaker";
        // A missing folder is treated as a first run: fields are seeded with version "0.0.1" and
        // saved before anything is read.
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
            Version_Launcher = "0.0.1";
            New_Launcher = false;
            SavePlayer();
            Target.SendMessage("AfterStart");
        }
        else
        {
            LoadPlayer();
            Target.SendMessage("AfterStart");
        }
    }
    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }

    public void LoadPlayer()
    {
        PlayerData data = SaveSystem.LoadPlayer();
        // No file or bad JSON leaves the inspector values unchanged.
        if (data == null)
            return;
        Version_Launcher = data.Version_Launcher;
        New_Launcher = data.New_Launcher;
        Initial_Path = data.Initial_Path;
    }
}
