/*
 * Runs the weather scene frame by frame through a simulated player loop and checks it end to end.
 * Every test gets a reset loop and a new scene that polls one shared command service on port 5081,
 * and the stored device ID decides whether the ID prompt shows. Forecasts reach the scene either
 * straight through WeatherInfo or as commands posted to the service. Parallel runs are turned off
 * because the service, PlayerPrefs, the player loop and the console are shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WeatherTests
{
    /// <summary>
    /// Static, so one listener on a fixed port serves every test instance.
    /// </summary>
    private static readonly VoiceCommandService Service = new VoiceCommandService(5081);
    private WeatherScene scene;

    public WeatherTests() => Start("");

    /// <summary>
    /// The device ID is stored before the scene is built, since the scene reads it then: with "2"
    /// stored, the prompt is already hidden. The 0.1 s run lets the first frames set up the scene.
    /// </summary>
    private void Start(string storedID)
    {
        PlayerLoop.Reset();
        PlayerPrefs.SetString("deviceID", storedID);
        scene = Program.BuildScene(Service.Url);
        Run(0.1f);
    }

    /// <summary>
    /// Entry i is dated day 14 + i and has temp 271 + i .15 kelvin. For example, entry 1 is 272.15
    /// K, which is -1 °C or 30.2 °F, and the scrolling test expects "30°F".
    /// </summary>
    private static string Forecast(string city, params string[] conditions) =>
        "{\"city\":{\"name\":\"" + city + "\"},\"list\":[" + string.Join(",", conditions.Select((c, i) =>
            $"{{\"dt_txt\":\"2026-12-{14 + i} 00:00:00\",\"main\":{{\"temp\":{271 + i}.15}},\"weather\":[{{\"main\":\"{c}\"}}]}}")) + "]}";

    private static void Show(string json) => WeatherInfo.GetInstance().SetWeather(JSON.Parse(json));

    /// <summary>
    /// Sends GET when no command is given and POST with the command as body otherwise, and blocks
    /// on the result. The "/HoloWeather/" suffix makes a three-part path, so "setLatestCommand/2"
    /// is stored under "2/HoloWeather".
    /// </summary>
    private static string Send(string request, string command = null) => new HttpClient().SendAsync(new HttpRequestMessage(
        command == null ? HttpMethod.Get : HttpMethod.Post, Service.Url + request + "/HoloWeather/")
        { Content = command == null ? null : new StringContent(command) }).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Runs round(seconds × 60) frames of 1/60 s, and the keys go only to the first frame. For
    /// example, 0.1 s is 6 frames and 1/60 s is one frame with no loop. Returns whether the loop
    /// still runs after the last frame, which the quit test checks.
    /// </summary>
    private static bool Run(float seconds, params KeyCode[] keys)
    {
        bool running = PlayerLoop.Frame(1f / 60f, "", keys);
        for (int i = 1; i < Math.Round(seconds * 60f); i++)
        {
            running = PlayerLoop.Frame(1f / 60f);
        }
        return running;
    }

    private string TimeText => scene.TimeDisplay.GetComponent<Text>().text;
    private float ListY => scene.Forecast.GetComponent<RectTransform>().anchoredPosition3D.y;
    private Transform Entry(int index) => scene.Forecast.transform.GetChild(index);
    private GameObject Prompt(int child) => scene.Prompt.transform.GetChild(child).gameObject;

    [Fact]
    public void BezierCurveFillsTheCallersListFromAToD()
    {
        // The list starts with a junk point, so the y = 0 check shows that the list is refilled
        // and not appended to.
        List<Vector3> points = new List<Vector3> { new Vector3(9f, 9f, 9f) };
        BezierCurve.GetBezierCurve(Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 0f), points);
        Assert.Equal(0f, points[0].y);
        // Point 5 equals the cubic curve at t = 0.5: x = 3·0.5·0.25 + 0.125 = 0.5 and y = 0.375 +
        // 0.375 = 0.75.
        Assert.Equal(0.5f, points[5].x, 4);
        Assert.Equal(0.75f, points[5].y, 4);
        Assert.Equal((1f, 0f), (points[^1].x, points[^1].y));
    }

    [Fact]
    public void ForecastSetsVisualsTimeDisplayAndListAndAnEmptyOneChangesNothing()
    {
        Show(Forecast("Oslo", "Snow", "Rain"));
        // A forecast with an empty list must leave the Oslo forecast in place.
        Show("{\"list\":[]}");
        Run(0.1f);
        // The first entry is Snow, which lights visual 3.
        Assert.Equal(new[] { false, false, false, true }, scene.Visuals.Select(v => v.activeSelf));
        Assert.Equal("Oslo\n28°F\n2026-12-14 00:00:00", TimeText);
        Assert.Equal(2, scene.Forecast.transform.childCount);
        Assert.Equal("<size=2>Tuesday</size>\n2026-12-15 00:00:00", Entry(1).GetComponent<Text>().text);
    }

    [Fact]
    public void UnitsChangeTheShownTemperature()
    {
        Show(Forecast("Oslo", "Snow"));
        WeatherInfo.GetInstance().SetUnitString("metric");
        // 271.15 K is -2 °C, or 28.4 °F, which shows as 28°F.
        Assert.StartsWith("Oslo\n-2°C\n", TimeText);
        WeatherInfo.GetInstance().SetUnitString("imperial");
        Assert.StartsWith("Oslo\n28°F\n", TimeText);
    }

    [Fact]
    public void LocalShowsTheFirstForecastAgain()
    {
        WeatherInfo.GetInstance().ShowLocal();
        // With no forecast yet, ShowLocal leaves the text empty. After two forecasts it goes back
        // to the first one received.
        Assert.Equal("", TimeText);
        Show(Forecast("Oslo", "Snow"));
        Show(Forecast("Rome", "Clear"));
        WeatherInfo.GetInstance().ShowLocal();
        Assert.StartsWith("Oslo\n", TimeText);
        Assert.True(scene.Visuals[3].activeSelf);
    }

    [Fact]
    public void HomeMovesTheSceneAsideAndBackAndAReversedMoveContinuesFromWhereItIs()
    {
        Assert.Equal(0f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
        Show(Forecast("Oslo", "Snow"));
        // Home moves the scene aside. 1.6 s is long enough for the move, the list fade-in and
        // hiding the time display to finish.
        Run(1.6f, KeyCode.Home);
        Assert.Equal((-2.4f, -1.4f), (scene.Scene.transform.position.x, scene.Scene.transform.position.y));
        Assert.Equal(1f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
        Assert.False(scene.TimeDisplay.activeSelf);
        Run(1.6f, KeyCode.Home);
        Assert.Equal(0f, scene.Scene.transform.position.x);
        Assert.Equal(0f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
        Assert.True(scene.TimeDisplay.activeSelf);

        // Pressing Home again at 0.5 s, before the move ends, reverses it from the current x
        // without a jump. The final 0.5 s is enough to bring it back to the start.
        Run(0.5f, KeyCode.Home);
        float x = scene.Scene.transform.position.x;
        Run(1f / 60f, KeyCode.Home);
        Assert.InRange(scene.Scene.transform.position.x, x - 0.1f, x + 0.1f);
        Run(0.5f);
        Assert.Equal(0f, scene.Scene.transform.position.x);
        Assert.Equal(0f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void ButtonsScrollTheForecastAndStopAtBothEnds()
    {
        Show(Forecast("Oslo", "Snow", "Rain", "Clear", "Snow", "Rain"));
        // The second forecast replaces the first list, so only three entries remain.
        Show(Forecast("Oslo", "Snow", "Rain", "Clear"));
        Run(1.6f, KeyCode.Home);
        Assert.Equal(3, scene.Forecast.transform.childCount);
        // Each step moves the list 4 units: 0.4, 4.4, 8.4. Key 1 at the top and key 2 at the last
        // entry leave it in place. Stepping also shows that entry's weather and temperature, so
        // Rain lights visual 2 and Clear lights visual 0.
        Run(0.6f, KeyCode.Alpha1);
        Assert.Equal(0.4f, ListY, 3);
        Run(0.6f, KeyCode.Alpha2);
        Assert.Equal(4.4f, ListY, 3);
        Assert.True(scene.Visuals[2].activeSelf);
        Assert.StartsWith("Oslo\n30°F\n", TimeText);
        Run(0.6f, KeyCode.Alpha4);
        Run(0.6f, KeyCode.Alpha2);
        Run(0.6f, KeyCode.Alpha2);
        Assert.Equal(8.4f, ListY, 3);
        Assert.True(scene.Visuals[0].activeSelf);
        Run(0.6f, KeyCode.Alpha3);
        Assert.Equal(4.4f, ListY, 3);
        // Moving the scene back and then aside again starts the list at its top.
        Run(0.1f, KeyCode.Alpha2);
        Run(1.6f, KeyCode.Home);
        Run(2.2f, KeyCode.Home);
        Assert.Equal(0.4f, ListY, 3);
    }

    [Fact]
    public void TheCentredEntryIsAtFullColourAndPulledForward()
    {
        Show(Forecast("Oslo", "Snow", "Rain"));
        Run(0.1f);
        // The centred entry has full alpha and sits at z = -5, while its neighbour has half alpha
        // and z = 0.
        Assert.Equal((1f, -5f), (Entry(0).GetComponent<Text>().color.a, Entry(0).localPosition.z));
        Assert.Equal((0.5f, 0f), (Entry(1).GetComponent<Text>().color.a, Entry(1).localPosition.z));
    }

    [Fact]
    public void TheAnimationEventShowsTheImplementOfTheWeatherShown()
    {
        Show(Forecast("Oslo", "Rain"));
        // Called directly, as the animation event would call it. Rain shows implement 2.
        scene.Character.ActivateHandObject();
        Assert.Equal(new[] { false, false, true, false }, scene.Implements.Select(i => i.activeSelf));
    }

    [Fact]
    public void ThePromptConfirmsOrCancelsTheTypedIDAndAStoredIDPollsAtOnce()
    {
        Assert.True(Prompt(1).activeSelf);
        Assert.Same(Prompt(2), EventSystem.current.currentSelectedGameObject);
        // Typing "12" and pressing Return opens the confirm panel (prompt child 3) and locks the
        // field. Pressing that panel's child 1 button cancels, which clears and unlocks the field
        // and hides the panel.
        PlayerLoop.Frame(1f / 60f, "12", KeyCode.Return);
        Assert.Equal("App ID: 12", Prompt(3).transform.GetChild(2).GetComponent<Text>().text);
        Assert.False(Prompt(2).GetComponent<InputField>().interactable);
        Prompt(3).transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(("", true, false), (Prompt(2).GetComponent<InputField>().text, Prompt(2).GetComponent<InputField>().interactable, Prompt(3).activeSelf));

        PlayerLoop.Frame(1f / 60f, "2", KeyCode.Return);
        // A second Return confirms: the ID is stored, the prompt closes, and polling then picks up
        // the posted forecast within 0.5 s.
        Run(0.1f, KeyCode.Return);
        Assert.Equal("2", PlayerPrefs.GetString("deviceID"));
        Assert.False(Prompt(1).activeSelf || Prompt(2).activeSelf || Prompt(3).activeSelf);
        Send("setLatestCommand/2", Forecast("Oslo", "Snow"));
        Run(0.5f);
        Assert.StartsWith("Oslo", TimeText);

        Start("2");
        Assert.False(Prompt(1).activeSelf);
        Send("setLatestCommand/2", Forecast("Rome", "Snow"));
        Run(0.5f);
        Assert.StartsWith("Rome", TimeText);
    }

    [Fact]
    public void BackQuoteOpensThePromptAndStopsPollingAndPressedAgainClosesIt()
    {
        Start("3");
        // Back quote reopens the prompt with the field focused. While it is open, the posted
        // command is not applied. Closing the prompt resumes polling, and the waiting command is
        // then applied.
        Run(0.1f, KeyCode.BackQuote);
        Assert.Same(Prompt(2), EventSystem.current.currentSelectedGameObject);
        Send("setLatestCommand/3", Forecast("Oslo", "Snow"));
        Run(0.5f);
        Assert.Equal("", TimeText);
        Run(0.1f, KeyCode.BackQuote);
        Assert.False(Prompt(1).activeSelf || Prompt(2).activeSelf);
        Run(0.5f);
        Assert.StartsWith("Oslo", TimeText);
    }

    [Fact]
    public void CommandsAreHandledAndClearedAndNoCommandChangesNothing()
    {
        Start("4");
        Send("setLatestCommand/4", Forecast("Oslo", "Snow", "Rain"));
        Run(0.5f);
        // Once a command is handled it is cleared on the service. Polls that then find nothing
        // must write nothing to the console.
        Assert.Equal("{}", Send("getLatestCommand/4"));
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Run(0.5f);
        Console.SetOut(console);
        Assert.Equal("", log.ToString());

        Send("setLatestCommand/4", "metric");
        Run(0.5f);
        Assert.StartsWith("Oslo\n-2°C", TimeText);
        // The commands "forecast" and "normalview" do what the Home key does.
        Send("setLatestCommand/4", "forecast");
        Run(2f);
        Assert.Equal(-2.4f, scene.Scene.transform.position.x);
        Send("setLatestCommand/4", "normalview");
        Run(2f);
        Assert.Equal(0f, scene.Scene.transform.position.x);

        PlayerLoop.Reset();
        // With "missing/" in the URL, each polled path has four parts, so the service answers 404.
        // Even then, nothing may be logged.
        scene = Program.BuildScene(Service.Url + "missing/");
        Console.SetOut(log);
        Run(0.5f);
        Console.SetOut(console);
        Assert.Equal("", log.ToString());
    }

    [Fact]
    public void QuitFadesInTheCoverAndTellsTheServiceBeforeTheAppEnds()
    {
        Start("5");
        Application.Quit();
        // After Quit, the loop still runs for one frame, and in that frame the cover starts to
        // fade in and the device is reported inactive. Within 0.1 s more, the loop stops.
        Assert.True(Run(1f / 60f));
        Assert.True(scene.Cover.GetComponent<CanvasGroup>().alpha > 0f);
        Assert.Contains("5/HoloWeather", Service.Inactive);
        Assert.False(Run(0.1f));
    }
}
