// Stand-in for the game server: it answers a request by name with that section of the loaded
// account file (login, routine, friendHelp, guildBattle), a JSON reply keyed by data module.
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class GameServer
{
    static JObject account = new JObject();

    public static void load(string accountJson)
    {
        account = JObject.Parse(accountJson);
    }

    public static string request(string name)
    {
        Debug.Log("server request " + name);
        return (account[name] ?? new JObject()).ToString();
    }
}
