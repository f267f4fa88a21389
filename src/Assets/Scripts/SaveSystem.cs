/*
 * Stores Player state as JSON in one fixed file in the shared public folder, overwriting it on
 * each save. LoadPlayer returns null when the file is absent or is not valid JSON.
 */
using UnityEngine;
using System.IO;

public static class SaveSystem
{
    public static void SavePlayer(Player player)
    {
        string path = "C:/Users/Public/RizzMaker/player.rzz";

        // The folder must already exist; Player.Start creates it before its first save.
        File.WriteAllText(path, JsonUtility.ToJson(new PlayerData(player)));
    }

    public static PlayerData LoadPlayer()
    {
        string path = "C:/Users/Public/RizzMaker/player.rzz";
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            try
            {
                return JsonUtility.FromJson<PlayerData>(json);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
        return null;
    }
}
