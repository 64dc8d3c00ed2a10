/*
 * Main registers every scene and prefab before the engine loads NameScene, then passes each input
 * line to Run until input ends, which counts as quit. Run cuts a line into a command, an object
 * name and the rest, lets Execute act on the named objects, and prints any exception's message. It
 * still steps one frame after a failed command. Active finds only active objects, while Any also
 * searches the engine's whole world, so hidden objects can be shown or hit.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part. It loads the first scene, then reads one command a line from
/// standard input and runs a frame after each; end of input quits.
/// </summary>
public static class Program
{
    public const float FRAME_TIME = 1 / 60f;

    public static void Main()
    {
        Scenes.Register();
        Engine.Start("NameScene");
        while (Run(Console.ReadLine() ?? "quit"))
        {
        }
    }

    // Runs one command, then a frame; false once the command was quit.
    public static bool Run(string line)
    {
        // The split makes at most three parts, so the rest keeps its inner spaces: "type
        // LobbyNameInputField red team" gives the command type, the name LobbyNameInputField and
        // the text "red team".
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        if (words[0] == "quit")
        {
            Engine.Quit();
            return false;
        }
        try
        {
            // A missing name arrives as null and a missing rest as an empty string.
            Execute(words[0], words.ElementAtOrDefault(1), words.ElementAtOrDefault(2) ?? "");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        // The frame runs even after a failed command, so time moves on for every nonblank line
        // except quit.
        Engine.Step(FRAME_TIME);
        return true;
    }

    static void Execute(string command, string name, string rest)
    {
        switch (command)
        {
            case "type":
                Active(name).GetComponent<TMP_InputField>().text = rest;
                break;
            case "click":
                Active(name).GetComponent<Button>().onClick.Invoke();
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(name));
                break;
            case "input":
                float[] n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                // The count of numbers picks the value: "input Move 1 0" sends Vector2(1, 0), no
                // numbers send null, and numbers past the third are dropped.
                object value = n.Length switch { 0 => null, 1 => n[0], 2 => new Vector2(n[0], n[1]), _ => new Vector3(n[0], n[1], n[2]) };
                Active("Player(Clone)").BroadcastMessage("On" + name, new InputValue(value));
                break;
            case "trigger":
                GameObject first = Active(name), second = Active(rest);
                Collider firstCollider = ColliderOf(first), secondCollider = ColliderOf(second);
                // Each side is told of the other's collider, as both objects of a trigger contact
                // are.
                first.SendMessage("OnTriggerEnter", secondCollider);
                second.SendMessage("OnTriggerEnter", firstCollider);
                break;
            case "particle":
                Any(name).SendMessage("OnParticleCollision", Any(rest));
                break;
            // A wait lasts Round(seconds / FRAME_TIME) frames in all: "wait 0.5" gives 30, so the
            // loop steps 29 and Run steps the 30th.
            case "wait":
                // The command's own frame is the last one.
                for (int i = 1; i < Math.Round(float.Parse(name, CultureInfo.InvariantCulture) / FRAME_TIME); i++) Engine.Step(FRAME_TIME);
                break;
            case "scene":
                SceneManager.LoadScene(name);
                break;
            case "show":
                Show(Any(name).transform, "");
                break;
            default:
                Console.WriteLine($"Unknown command: {command} (type, click, key, input, trigger, particle, wait, scene, show, quit)");
                break;
        }
    }

    static GameObject Active(string name) => GameObject.Find(name) ?? throw new ArgumentException($"No active object named {name}");

    /// <summary>
    /// GameObject.Find skips inactive objects, so Any falls back to the world list to reach hidden
    /// ones such as templates and the pause canvas.
    /// </summary>
    static GameObject Any(string name) => GameObject.Find(name) ?? Engine.World.FirstOrDefault(g => g.name == name) ?? throw new ArgumentException($"No object named {name}");

    static Collider ColliderOf(GameObject g) => g.GetComponent<Collider>() ?? throw new ArgumentException($"{g.name} has no collider");

    static void Show(Transform t, string indent)
    {
        GameObject g = t.gameObject;
        // An input field's text is shown ahead of a label's; an object with neither gets no text
        // part.
        string text = g.GetComponent<TMP_InputField>()?.text ?? g.GetComponent<TextMeshProUGUI>()?.text;
        Rigidbody body = g.GetComponent<Rigidbody>();
        Console.WriteLine($"{indent}{g.name} active:{g.activeSelf} position:{t.position} rotation:{t.rotation.eulerAngles}"
            + (text == null ? "" : $" text:\"{text}\"") + (body == null ? "" : $" velocity:{body.velocity}"));
        // Children print beneath their parent, two spaces deeper per level.
        foreach (Transform child in t) Show(child, indent + "  ");
    }
}
