// The start: the engine's part (the player loop, the keyboard and mouse, the screen) and the scene's part.
// One command a line; the screen is printed after each. See README.md for the input lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // Application.Quit, called after the loop, raises quitting, and this handler then ends the
        // process with exit code 0.
        Application.quitting += () => Environment.Exit(0);
        NetworkRoomController room = SceneBuilder.Build();
        // One frame runs before anything is printed, so every script's Start has run when the
        // opening screen is drawn.
        PlayerLoop.Frame();
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Only FormatException and ArgumentException are caught. These cover a bad number, an
            // unknown key name from Enum.Parse, a name Element cannot find, or a slide line with
            // no space, whose Substring throws ArgumentOutOfRangeException; anything else ends the
            // program.
            try
            {
                Run(room, line.Trim());
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("? " + line + ": " + e.Message);
                continue;
            }
            Console.WriteLine(Screen());
        }
        Application.Quit();
    }

    static void Frames(float seconds)
    {
        // The frame count is seconds divided by the 0.02 s fixed step, rounded: wait 1 runs 50
        // frames and wait 0.3 runs 15, all with no key held.
        for (int i = 0; i < Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i++) PlayerLoop.Frame();
    }

    // The key a character is typed with; none where the keyboard stand-in has no such key.
    static KeyCode[] Keys(char c) => char.IsDigit(c) ? new[] { KeyCode.Alpha0 + (c - '0') } : c == '.' ? new[] { KeyCode.Period }
        : Enum.TryParse(char.ToUpperInvariant(c).ToString(), out KeyCode key) ? new[] { key } : new KeyCode[0];

    // Shown on the screen: active, and not on the canvas of a camera that is off.
    static bool Shown(GameObject g) => !(g.GetComponentInParent<Canvas>() is Canvas canvas && canvas.worldCamera != null && !canvas.worldCamera.enabled);

    /// <summary>
    /// Takes the first object, in ActiveObjects order, that is shown, is named exactly as given and
    /// has a T. Names are case-sensitive and whole. Nothing found gives the ArgumentException that
    /// Main reports.
    /// </summary>
    static T Element<T>(string name) => PlayerLoop.ActiveObjects().Where(g => g.name == name && Shown(g)).Select(g => g.GetComponent<T>()).FirstOrDefault(e => e != null)
        ?? throw new ArgumentException("no " + name + " on the screen");

    // A script's exception in a handler is logged, as Unity does, and the program goes on.
    static void Call(Action handler)
    {
        try
        {
            // An error thrown inside a game handler stops here, so it goes to the error stream and
            // never reaches Main's catch; Run's trailing frame still follows.
            handler();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    // What each button's onClick calls in the scene.
    static readonly Dictionary<string, Action<NetworkRoomController, GameObject>> clicks = new Dictionary<string, Action<NetworkRoomController, GameObject>>
    {
        ["Host"] = (room, button) => room.HostPressed(),
        ["Client"] = (room, button) => room.ClientPressed(),
        ["Server"] = (room, button) => room.ServerOnlyPressed(),
        ["Stop"] = (room, button) => room.StopServerOnly(),
        ["Close"] = (room, button) => button.GetComponent<WaitingRoomController>().OnClosedClicked(),
        ["Respawn"] = (room, button) => button.GetComponentInParent<PlaneController>().Respawn(),
        ["Settings"] = (room, button) => button.GetComponentInParent<PlaneController>().SettingsPressed(),
        ["Close Settings"] = (room, button) => button.GetComponentInParent<PlaneController>().CloseSettingsPressed(),
    };

    public static void Run(NetworkRoomController room, string line)
    {
        // At most two pieces, the command and everything after it, so click Close Settings gives
        // rest Close Settings.
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words.FirstOrDefault())
        {
            case null:
                return;
            case "wait":
                // The invariant culture makes the decimal point always a period. wait returns
                // before the trailing frame, so it runs only the frames Frames counts.
                Frames(float.Parse(rest, CultureInfo.InvariantCulture));
                return;
            case "click":
                Button button = Element<Button>(rest);
                // A disabled button, or a name with no entry in clicks, is found but does nothing;
                // the trailing frame still runs.
                if (button.interactable && clicks.TryGetValue(rest, out var click)) Call(() => click(room, button.gameObject));
                break;
            case "type":
                // The field name is only the first word and the text is all after it, spaces
                // included; with no text the field is just emptied.
                string[] field = rest.Split(' ', 2);
                TMP_InputField input = Element<TMP_InputField>(field[0]);
                // Typing is bracketed by StartTyping and StopTyping, and the text grows one
                // character a frame with that character's key held. For example, type Port 7778
                // gives frames holding Alpha7, Alpha7, Alpha7, Alpha8, where only the first Alpha7
                // is a key-down. A character with no key runs its frame with none held.
                room.StartTyping();
                input.text = "";
                foreach (char c in field.Length > 1 ? field[1] : "")
                {
                    input.text += c;
                    if (input == room.usernameInput) room.UsernameChanged();
                    PlayerLoop.Frame(Keys(c));
                }
                room.StopTyping();
                break;
            case "slide":
                // The slider name is all before the last space and the value all after, so slide
                // Sensitivity 2.5 sets 2.5 on Sensitivity.
                int split = rest.LastIndexOf(' ');
                Slider slider = Element<Slider>(rest.Substring(0, split));
                slider.value = float.Parse(rest.Substring(split + 1), CultureInfo.InvariantCulture);
                PlaneController plane = slider.GetComponentInParent<PlaneController>();
                Call(slider == plane.sensSlider ? plane.SensitivityChanged : plane.LinearityChanged);
                break;
            default:
                // Any other first word is KeyCode names joined by +, held together for the given
                // number of frames, one by default; W+Mouse0 10 holds W and Mouse0 for 10 frames.
                KeyCode[] keys = words[0].Split('+').Select(Enum.Parse<KeyCode>).ToArray();
                for (int i = 0; i < (rest == "" ? 1 : int.Parse(rest)); i++) PlayerLoop.Frame(keys);
                break;
        }
        // A final frame with no key held releases the command's keys, so their key-up is seen
        // before the screen is drawn.
        PlayerLoop.Frame();
    }

    static string Color(Color c) => c.Equals(UnityEngine.Color.red) ? "red" : c.Equals(UnityEngine.Color.yellow) ? "yellow" : "white";
    /// <summary>
    /// Only x and y with one decimal: (300, 250, 0) prints as (300.0, 250.0).
    /// </summary>
    static string Place(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", p.x, p.y);

    // The renderer's stand-in: each element a player would see, one line each.
    public static string Screen()
    {
        List<string> lines = new List<string> { string.Format(CultureInfo.InvariantCulture, "-- {0:F2} s", Time.time) };
        foreach (GameObject g in PlayerLoop.ActiveObjects().Where(Shown))
        {
            if (g.GetComponent<Text>() is Text text) lines.Add(g.name + ": \"" + text.text + "\" " + Color(text.color) + (g.transform.parent.name == "Panel" ? " at " + Place(g.transform.localPosition) : ""));
            if (g.GetComponent<TMP_InputField>() is TMP_InputField input) lines.Add(g.name + ": [" + input.text + "]");
            if (g.GetComponent<Slider>() is Slider slider) lines.Add(g.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture));
            if (g.GetComponent<Button>() is Button button) lines.Add("[" + g.name + "]" + (button.interactable ? "" : " (disabled)"));
            if (g.GetComponent<Image>() is Image image && image.sprite != null) lines.Add(image.sprite.name + " at " + Place(g.transform.localPosition));
            if (g.GetComponent<WaitingRotater>() != null) lines.Add(g.name + " icon at " + g.transform.localEulerAngles.z.ToString("F1", CultureInfo.InvariantCulture) + " deg");
            // Bodies show their world position in whole units, e.g. Plane at (500, 100, 500).
            if (g.GetComponent<Rigidbody>() != null)
            {
                Vector3 p = g.transform.position;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} at ({1:F0}, {2:F0}, {3:F0})", g.name, p.x, p.y, p.z));
            }
        }
        return string.Join(Environment.NewLine, lines);
    }
}
