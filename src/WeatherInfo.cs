using System;
using System.Globalization;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Turns forecast JSON (the 5-day forecast, temperatures in kelvin) into the texts SetVisuals
/// shows, in the unit chosen by voice. The first forecast given is the local one.
/// </summary>
public class WeatherInfo : MonoBehaviour
{
    private static WeatherInfo instance;

    private string unitString = "imperial";
    private JSONNode localWeather, shownWeather;

    public static WeatherInfo GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows a forecast; one with no entries changes nothing.
    /// </summary>
    public void SetWeather(JSONNode node)
    {
        JSONNode list = node["list"];
        if (list.Count == 0)
        {
            return;
        }
        localWeather = localWeather ?? node;
        shownWeather = node;

        string[] conditions = new string[list.Count], temperatures = new string[list.Count];
        string[] dateTimes = new string[list.Count], days = new string[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            conditions[i] = list[i]["weather"][0]["main"];
            double kelvin = list[i]["main"]["temp"].AsFloat;
            temperatures[i] = unitString == "metric"
                ? (int)Math.Round(kelvin - 273.15) + "°C"
                : (int)Math.Round(kelvin * 9 / 5 - 459.67) + "°F";
            dateTimes[i] = list[i]["dt_txt"];
            days[i] = DateTime.TryParse(dateTimes[i], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date.DayOfWeek.ToString() : "";
        }
        SetVisuals.GetInstance().SetForecast(node["city"]["name"], conditions, temperatures, dateTimes, days);
    }

    /// <summary>
    /// Shows the local forecast again, once one has come.
    /// </summary>
    public void ShowLocal()
    {
        if (localWeather != null)
        {
            SetWeather(localWeather);
        }
    }

    /// <summary>
    /// Keeps the unit ("metric" or "imperial") and shows the forecast on view again in it.
    /// </summary>
    public void SetUnitString(string units)
    {
        unitString = units;
        if (shownWeather != null)
        {
            SetWeather(shownWeather);
        }
    }
}
