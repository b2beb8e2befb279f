// The host's part, as the Unity player does it: builds the scene as its scene file holds it, runs
// the frames, reads console lines and prints the screen.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The objects of the weather scene that the host and the tests reach.
/// </summary>
public class WeatherScene
{
    public GameObject Scene, Forecast, TimeDisplay, Cover, Prompt;
    /// <summary>
    /// Both arrays follow the order of Conditions, so Visuals[i] and Implements[i] belong to the
    /// same condition.
    /// </summary>
    public GameObject[] Visuals, Implements;
    public AnimationFunctions Character;
}

public static class Program
{
    /// <summary>
    /// At 1/60 s a frame, the 120 frames of each Show add up to 2 s.
    /// </summary>
    private const float FrameTime = 1f / 60f;
    /// <summary>
    /// Each visual is named after one of these, so the visual whose name equals a forecast entry's
    /// condition, such as "Rain", is the one that gets switched on.
    /// </summary>
    private static readonly string[] Conditions = { "Clear", "Clouds", "Rain", "Snow" };

    /// <summary>
    /// Builds the weather scene, setting the serialized fields as the scene file does.
    /// </summary>
    public static WeatherScene BuildScene(string serviceURL)
    {
        WeatherScene s = new WeatherScene();
        // Created first, so its Awake and Update run ahead of every other behaviour's in each
        // frame, and EventSystem.current is set from the first frame on.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        s.Scene = new GameObject("Scene");
        s.Visuals = Conditions.Select(c => Child(c, s.Scene, false)).ToArray();
        s.Character = Child("Character", s.Scene).AddComponent<AnimationFunctions>();
        s.Implements = Conditions.Select(c => Child(c + " implement", s.Character.gameObject, false)).ToArray();

        GameObject canvas = new GameObject("Canvas");
        s.Forecast = Child("Forecast", canvas);
        // With scale 0.5 and offset 0.4, a child at local (0, 1, 0) prints at (0.00, 0.90, 0.00),
        // since 0.4 + 0.5 × 1 = 0.9.
        s.Forecast.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        s.Forecast.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, 0.4f, 0f);
        s.Forecast.AddComponent<CanvasGroup>();
        ForecastControls controls = s.Forecast.AddComponent<ForecastControls>();
        // The entry template stays inactive and has no parent, so Print and the frame loop skip
        // it; copies made from it by Instantiate come out active.
        GameObject entry = new GameObject("Entry");
        entry.SetActive(false);
        entry.AddComponent<Text>();
        entry.AddComponent<Outline>();
        entry.AddComponent<ForecastText>();
        // The fields are private, so Set writes them by reflection, the way the scene file's
        // values would be filled in.
        Set(controls, "sceneObj", s.Scene);
        Set(controls, "sceneMovementCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        Set(controls, "textPrefab", entry);
        s.TimeDisplay = Child("TimeDisplay", canvas);
        s.TimeDisplay.AddComponent<Text>();
        s.Cover = Child("Cover", canvas);
        // Starts transparent; the fade adds Time.deltaTime each frame, so at 1/60 s a frame it
        // reaches 1 after 60 frames.
        s.Cover.AddComponent<CanvasGroup>().alpha = 0f;

        s.Prompt = Child("Prompt", canvas);
        ServerListener listener = s.Prompt.AddComponent<ServerListener>();
        Set(listener, "serviceURL", serviceURL);
        Child("Title", s.Prompt).AddComponent<Text>().text = "Device ID";
        Child("Instructions", s.Prompt).AddComponent<Text>().text = "Type the ID of this device, then Return.";
        Child("InputField", s.Prompt).AddComponent<InputField>();
        GameObject confirm = Child("ConfirmPanel", s.Prompt);
        Child("Confirm", confirm).AddComponent<Button>().onClick.AddListener(listener.SubmitDeviceID);
        Child("Cancel", confirm).AddComponent<Button>().onClick.AddListener(listener.CancelDeviceID);
        Child("Text", confirm).AddComponent<Text>();

        GameObject weather = new GameObject("Weather");
        weather.AddComponent<WeatherInfo>();
        SetVisuals visuals = weather.AddComponent<SetVisuals>();
        Set(visuals, "forecastControls", controls);
        Set(visuals, "weatherVisuals", s.Visuals);
        Set(visuals, "handImplements", s.Implements);
        Set(visuals, "timeDisplay", s.TimeDisplay.GetComponent<Text>());
        Set(visuals, "cover", s.Cover.GetComponent<CanvasGroup>());
        return s;
    }

    public static void Main(string[] args)
    {
        using VoiceCommandService service = new VoiceCommandService(args.Length > 0 ? int.Parse(args[0]) : 5080);
        WeatherScene scene = BuildScene(service.Url);
        // The first two seconds run with no input, so every behaviour gets Awake and Start before
        // any line is read.
        bool running = Show(scene, "");
        string line;
        while (running && (line = Console.ReadLine()) != null && line != "quit")
        {
            // A line that is exactly a KeyCode name, such as "Home" or "Alpha2", is pressed as
            // that key with nothing typed.
            bool isKey = Enum.GetNames<KeyCode>().Contains(line);
            // "click Confirm" invokes onClick on the first object named Confirm that is active in
            // the hierarchy and has a Button; if there is none, nothing happens.
            if (line.StartsWith("click "))
            {
                GameObject.All.FirstOrDefault(g => g.name == line.Substring(6) && g.ActiveInHierarchy)
                    ?.GetComponent<Button>()?.onClick.Invoke();
                line = "";
            }
            // Any other non-empty line is typed, and Return is pressed in the same frame, so a
            // selected input field takes the text and then submits it; an empty line presses
            // nothing.
            KeyCode[] keys = isKey ? new[] { Enum.Parse<KeyCode>(line) } : line == "" ? new KeyCode[0] : new[] { KeyCode.Return };
            running = Show(scene, isKey ? "" : line, keys);
        }
        // Frames keep running until one reports that the quit has gone through; a quit cancelled
        // in OnApplicationQuit keeps them going.
        Application.Quit();
        while (PlayerLoop.Frame(FrameTime))
        {
        }
    }

    /// <summary>
    /// Runs 2 s of frames, the first with the input, fires the character's animation event and
    /// prints each active object.
    /// </summary>
    private static bool Show(WeatherScene scene, string typed, params KeyCode[] keys)
    {
        bool running = PlayerLoop.Frame(FrameTime, typed, keys);
        // A quit ends the 2 s of frames early, and the false result stops the input loop.
        for (int i = 1; i < 120 && running; i++)
        {
            running = PlayerLoop.Frame(FrameTime);
        }
        scene.Character.ActivateHandObject();
        Console.WriteLine("----");
        // Only roots that are active themselves are printed, so the inactive entry template is
        // left out.
        foreach (GameObject root in GameObject.All.Where(g => g.transform.parent == null && g.activeSelf))
        {
            Print(root.transform, "");
        }
        return running;
    }

    private static void Print(Transform t, string indent)
    {
        // Each object prints its name and world position, then its alpha, text and selection when
        // it has them, for example: Cover (0.00, 0.00, 0.00) alpha 0.00
        string alpha = t.GetComponent<CanvasGroup>() is CanvasGroup group ? $" alpha {group.alpha:0.00}" : "";
        // Line breaks become " / " so each object stays on one output line: "a\nb" prints as "a /
        // b".
        string text = t.GetComponent<Text>() is Text label ? " \"" + label.text.Replace("\n", " / ") + "\"" : "";
        string selected = EventSystem.current.currentSelectedGameObject == t.gameObject ? " selected" : "";
        Console.WriteLine(indent + t.gameObject.name + " " + t.position + alpha + text + selected);
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                Print(t.GetChild(i), indent + "  ");
            }
        }
    }

    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(active);
        return child;
    }

    private static void Set(object target, string field, object value)
    {
        // Only non-public instance fields declared on the target's own type are found; a wrong
        // name gives null, and the call then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
