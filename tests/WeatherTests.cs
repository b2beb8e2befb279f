using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WeatherTests
{
    private readonly WeatherScene scene;

    public WeatherTests()
    {
        PlayerLoop.Reset();
        PlayerPrefs.SetString("deviceID", "");
        scene = Program.BuildScene();
        Run(0.1f);
    }

    private static JSONNode Forecast(string city, params string[] conditions) => JSON.Parse(
        "{\"city\":{\"name\":\"" + city + "\"},\"list\":[" + string.Join(",", conditions.Select((c, i) =>
            $"{{\"dt_txt\":\"2026-12-{14 + i} 00:00:00\",\"main\":{{\"temp\":{271 + i}.15}},\"weather\":[{{\"main\":\"{c}\"}}]}}")) + "]}");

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

    [Fact]
    public void BezierCurveFillsTheCallersListFromAToD()
    {
        List<Vector3> points = new List<Vector3> { new Vector3(9f, 9f, 9f) };
        BezierCurve.GetBezierCurve(Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 0f), points);
        Assert.Equal(0f, points[0].y);
        Assert.Equal((0.5f, 0.75f), (points[5].x, points[5].y), (a, b) => Math.Abs(a.Item1 - b.Item1) + Math.Abs(a.Item2 - b.Item2) < 1e-4);
        Assert.Equal((1f, 0f), (points[^1].x, points[^1].y));
    }

    [Fact]
    public void ForecastSetsVisualsTimeDisplayAndListAndAnEmptyOneChangesNothing()
    {
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow", "Rain"));
        WeatherInfo.GetInstance().SetWeather(JSON.Parse("{\"list\":[]}"));
        Run(0.1f);
        Assert.Equal(new[] { false, false, false, true }, scene.Visuals.Select(v => v.activeSelf));
        Assert.Equal("Oslo\n28°F\n2026-12-14 00:00:00", TimeText);
        Assert.Equal(2, scene.Forecast.transform.childCount);
        Assert.Equal("<size=2>Tuesday</size>\n2026-12-15 00:00:00", Entry(1).GetComponent<Text>().text);
    }

    [Fact]
    public void UnitsChangeTheShownTemperature()
    {
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow"));
        WeatherInfo.GetInstance().SetUnitString("metric");
        Assert.StartsWith("Oslo\n-2°C\n", TimeText);
        WeatherInfo.GetInstance().SetUnitString("imperial");
        Assert.StartsWith("Oslo\n28°F\n", TimeText);
    }

    [Fact]
    public void LocalShowsTheFirstForecastAgain()
    {
        WeatherInfo.GetInstance().ShowLocal();
        Assert.Equal("", TimeText);
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow"));
        WeatherInfo.GetInstance().SetWeather(Forecast("Rome", "Clear"));
        WeatherInfo.GetInstance().ShowLocal();
        Assert.StartsWith("Oslo\n", TimeText);
        Assert.True(scene.Visuals[3].activeSelf);
    }

    [Fact]
    public void HomeMovesTheSceneAsideAndBackAndAReversedMoveContinuesFromWhereItIs()
    {
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow"));
        Run(1.6f, KeyCode.Home);
        Assert.Equal((-2.4f, -1.4f), (scene.Scene.transform.position.x, scene.Scene.transform.position.y));
        Assert.Equal(1f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
        Assert.False(scene.TimeDisplay.activeSelf);
        Run(1.6f, KeyCode.Home);
        Assert.Equal(0f, scene.Scene.transform.position.x);
        Assert.Equal(0f, scene.Forecast.GetComponent<CanvasGroup>().alpha);
        Assert.True(scene.TimeDisplay.activeSelf);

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
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow", "Rain", "Clear"));
        Run(1.6f, KeyCode.Home);
        Run(0.6f, KeyCode.Alpha1);
        Assert.Equal(0.4f, ListY, 3);
        Run(0.6f, KeyCode.Alpha2);
        Assert.Equal(4.4f, ListY, 3);
        Assert.True(scene.Visuals[2].activeSelf);
        Assert.StartsWith("Oslo\n30°F\n", TimeText);
        Run(0.6f, KeyCode.Alpha4);
        Run(0.6f, KeyCode.Alpha2);
        Assert.Equal(8.4f, ListY, 3);
        Assert.True(scene.Visuals[0].activeSelf);
        Run(0.6f, KeyCode.Alpha3);
        Assert.Equal(4.4f, ListY, 3);
    }

    [Fact]
    public void TheCentredEntryIsAtFullColourAndPulledForward()
    {
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Snow", "Rain"));
        Run(0.1f);
        Assert.Equal((1f, -5f), (Entry(0).GetComponent<Text>().color.a, Entry(0).localPosition.z));
        Assert.Equal((0.5f, 0f), (Entry(1).GetComponent<Text>().color.a, Entry(1).localPosition.z));
    }

    [Fact]
    public void TheAnimationEventShowsTheImplementOfTheWeatherShown()
    {
        WeatherInfo.GetInstance().SetWeather(Forecast("Oslo", "Rain"));
        scene.Character.ActivateHandObject();
        Assert.Equal(new[] { false, false, true, false }, scene.Implements.Select(i => i.activeSelf));
    }
}
