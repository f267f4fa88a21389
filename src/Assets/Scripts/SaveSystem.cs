using UnityEngine;
using System.IO;

public static class SaveSystem
{
    public static void SavePlayer(Player player)
    {
        string path = "C:/Users/Public/RizzMaker/player.rzz";

        PlayerData data = new PlayerData(player);

        File.WriteAllText(path, JsonUtility.ToJson(data));
    }

    public static PlayerData LoadPlayer()
    {
        string path = "C:/Users/Public/RizzMaker/player.rzz";
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            try
            {
                PlayerData data = JsonUtility.FromJson<PlayerData>(json);
                return data;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
        return null;
    }
}
