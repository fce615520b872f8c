// Plays the engine's part for the hub: loads the account file named on the command line into the
// game-server stand-in, creates the MainController object, then runs one command a line from
// standard input and prints what it causes.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BaseLib;
using DataCenter;
using UI;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        // Loaded first, because adding MainController below runs its Init at once, and Init logs
        // in through GameServer.request("login").
        GameServer.load(File.ReadAllText(args[0]));
        // Application.Quit then ends the process instead of returning to this command loop.
        Application.quitting += () => Environment.Exit(0);
        new GameObject("MainController").AddComponent<MainController>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ');
            // The text after the command word, so a path that contains spaces survives; words[1]
            // and words[2] hold single words only.
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "push":
                    DataManager.receive(rest);
                    break;
                case "notice":
                    NoticeHandler.instance.receiveNotice(rest);
                    break;
                case "event":
                    // The first of the three enums that defines the name gives its type: "event
                    // MAIN_EVENT_TOP_INPUT" sends 2003, and a name defined in none of them makes
                    // First throw.
                    Type events = new[] { typeof(GLOBLE_EVENT), typeof(MAIN_EVENT), typeof(VIEW_CONTROLLER_CALLBACK) }
                        .First(t => Enum.IsDefined(t, words[1]));
                    // An optional third word becomes a USER_ATTR parameter; without it, handlers
                    // get null.
                    EventSystem.sendEvent((int)Enum.Parse(events, words[1]), words.Length > 2 ? Enum.Parse<USER_ATTR>(words[2]) : null);
                    break;
                case "tap":
                    // Find returns only objects that are active in the hierarchy, so tapping a
                    // hidden button does nothing.
                    GameObject button = GameObject.Find(rest);
                    if (button != null)
                        UIEventListener.Get(button).onClick?.Invoke(button);
                    break;
                case "call":
                    call(words[1], words.Skip(2).ToArray());
                    break;
                case "wait":
                    // Runs 0.1-second frames until the given seconds pass, so "wait 1" runs about
                    // ten frames.
                    for (float time = 0; time < float.Parse(rest); time += 0.1f)
                        Time.RunFrame(0.1f);
                    break;
                case "active":
                    string[] path = words[1].Split('/', 2);
                    // Roots match by name whether they are active or not; only a last word of "on"
                    // activates, and anything else deactivates.
                    Transform root = Transform.roots.Find(r => r.name == path[0]);
                    (path.Length > 1 ? root.Find(path[1]) : root).gameObject.SetActive(words[2] == "on");
                    break;
                case "show":
                    foreach (Transform top in Transform.roots.ToList())
                        show(top, "");
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
    }

    /// <summary>Calls a public method of MainBody as the game's other panels do.</summary>
    static void call(string name, string[] args)
    {
        MethodInfo method = typeof(MainBody).GetMethod(name);
        // Each parameter takes its word converted, else its default value, else null: for Foo(int
        // a, bool b = true), "call Foo 3" passes 3 and true.
        object[] values = method.GetParameters().Select((p, i) => i < args.Length ? convert(args[i], p.ParameterType)
            : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
        // An IEnumerator result is run as a coroutine on MainBody, and its first step runs now;
        // any other result is dropped.
        if (method.Invoke(MainBody.instance, values) is IEnumerator routine)
            MainBody.instance.StartCoroutine(routine);
    }

    static object convert(string arg, Type type)
    {
        if (type == typeof(GameObject))
            return GameObject.Find(arg);
        return type.IsEnum ? Enum.Parse(type, arg) : Convert.ChangeType(arg, type);
    }

    static object value(object field)
    {
        // Unity objects print as their names and delegates as their method names; null prints as
        // empty.
        return field is UnityEngine.Object o ? o.name : field is Delegate d ? d.Method.Name : field;
    }

    static void show(Transform node, string indent)
    {
        // An object turned off itself is marked; one hidden only by a parent shows no mark.
        Console.WriteLine(indent + node.name + (node.gameObject.activeSelf ? "" : " (inactive)"));
        foreach (Component component in node.gameObject.GetComponents<Component>().Where(c => !(c is Transform)))
        {
            // Only public instance fields are listed, so properties and private state do not
            // appear.
            string fields = string.Join(", ", component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => f.Name + "=" + value(f.GetValue(component))));
            bool off = component is Behaviour behaviour && !behaviour.enabled;
            Console.WriteLine(indent + "  [" + component.GetType().Name + (off ? ", disabled" : "") + "] " + fields);
        }
        foreach (Transform child in node)
            show(child, indent + "  ");
    }
}
