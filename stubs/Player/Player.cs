// The engine's player, the host's part and no more: it loads the first scene (main_scene), runs frames,
// and reads typed commands on standard input, one per line:
//   show                 the open view's active objects as an indented tree
//   tap NAME | tap A/B/C  taps the first active object of that name (or path) in the open view
//   type NAME TEXT       types TEXT into that InputField and ends the edit
//   drag A B             presses at A's position, moves to B's over a few frames and releases (the battle)
//   wait SECONDS         runs the game for that long
//   quit
// After each command it runs frames until no coroutine waits on the network (bounded).
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Application.LoadLevel("main_scene");
        EngineHost.Settle(60);
        EngineHost.RunUntil(() => EngineHost.OpenView() != null, 60);
        Console.WriteLine("> " + (EngineHost.OpenView()?.name ?? "(no view)"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            var view = EngineHost.OpenView();
            switch (parts[0])
            {
                case "quit":
                    return 0;
                case "show":
                    if (view == null) Console.WriteLine("(no view)"); else Show(view, 0);
                    continue;
                case "wait":
                    EngineHost.RunFor(parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 1f);
                    break;
                case "tap":
                {
                    var target = parts.Length > 1 ? EngineHost.FindIn(view, parts[1] + (parts.Length > 2 ? " " + parts[2] : "")) : null;
                    if (target == null) { Console.WriteLine("no such object: " + line.Substring(4)); continue; }
                    if (!EventSystem.Tap(target)) Console.WriteLine("nothing happened");
                    break;
                }
                case "drag":
                {
                    var names = parts.Length > 2 ? new[] { parts[1], parts[2] } : new string[0];
                    var ends = names.Select(n => EngineHost.FindIn(view, n)).ToArray();
                    if (ends.Length < 2 || ends.Any(e => e == null)) { Console.WriteLine("no such objects: " + line.Substring(4)); continue; }
                    EngineHost.Drag(ends[0].transform.position, ends[1].transform.position);
                    break;
                }
                case "type":
                {
                    var field = parts.Length > 1 ? EngineHost.FindIn(view, parts[1])?.GetComponents<InputField>().FirstOrDefault() : null;
                    if (field == null) { Console.WriteLine("no such input field: " + (parts.Length > 1 ? parts[1] : "")); continue; }
                    if (EventSystem.TapsEnabled) field.Type(parts.Length > 2 ? parts[2] : "");
                    break;
                }
                default:
                    Console.WriteLine("commands: show, tap NAME, type NAME TEXT, drag A B, wait SECONDS, quit");
                    continue;
            }
            EngineHost.RunFrame();
            EngineHost.Settle(30);
            Console.WriteLine("> " + (EngineHost.OpenView()?.name ?? "(no view)"));
        }
        return 0;
    }

    static void Show(GameObject go, int depth)
    {
        var text = new StringBuilder(new string(' ', depth * 2) + go.name);
        var label = go.GetComponents<Text>().FirstOrDefault();
        if (label != null && label.enabled && label.text.Length > 0) text.Append(" \"" + label.text.Replace("\n", "\\n") + "\"");
        var input = go.GetComponents<InputField>().FirstOrDefault();
        if (input != null) text.Append(" [input \"" + input.text + "\"]");
        var button = go.GetComponents<Button>().FirstOrDefault();
        if (button != null) text.Append(button.interactable ? " [button]" : " [button, not interactable]");
        var toggle = go.GetComponents<Toggle>().FirstOrDefault();
        if (toggle != null) text.Append(" [toggle " + (toggle.isOn ? "on" : "off") + "]");
        var bar = go.GetComponents<Scrollbar>().FirstOrDefault();
        if (bar != null) text.Append(" [scrollbar " + bar.value.ToString("0.00") + "]");
        var image = go.GetComponents<Image>().FirstOrDefault();
        if (image != null && image.enabled && image.sprite != null) text.Append(" [image " + image.sprite.name + "]");
        Console.WriteLine(text);
        foreach (Transform child in go.transform)
            if (child.gameObject.activeSelf) Show(child.gameObject, depth + 1);
    }
}
