using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the forecast it is given: the weather visuals named after each entry's condition, the
/// hand implement that goes with them, the time display, the forecast list and the quit cover.
/// </summary>
public class SetVisuals : MonoBehaviour
{
    private static SetVisuals instance;

    [SerializeField] private ForecastControls forecastControls;
    /// <summary>
    /// Each visual is named after the condition it shows ("Snow"); the hand implements are matched
    /// to them by index.
    /// </summary>
    [SerializeField] private GameObject[] weatherVisuals;
    [SerializeField] private GameObject[] handImplements;
    [SerializeField] private Text timeDisplay;
    [SerializeField] private CanvasGroup cover;

    private string city;
    private string[] conditions, temperatures, dateTimes;

    public static SetVisuals GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Called by WeatherInfo with one forecast, its arrays matched by index.
    /// </summary>
    public void SetForecast(string cityName, string[] conditionNames, string[] temperatureTexts, string[] dateTimeStamps, string[] days)
    {
        city = cityName;
        conditions = conditionNames;
        temperatures = temperatureTexts;
        dateTimes = dateTimeStamps;
        forecastControls.SetForecastList(dateTimes, days);
        forecastControls.SetForecastToTop();
        forecastControls.canInteract = true;
        ChangeForecastShowing(0);
    }

    /// <summary>
    /// Shows the weather of forecast entry index.
    /// </summary>
    public void ChangeForecastShowing(int index)
    {
        if (conditions == null)
        {
            return;
        }
        foreach (GameObject visual in weatherVisuals)
        {
            visual.SetActive(visual.name == conditions[index]);
        }
        timeDisplay.text = city + "\n" + temperatures[index] + "\n" + dateTimes[index];
    }

    public void ActivateCurrentWeatherVisuals()
    {
        ChangeForecastShowing(0);
        timeDisplay.gameObject.SetActive(true);
    }

    public void DeactiveCurrentTimeDisplayForForecast()
    {
        timeDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Voice command: as HOME from the normal view.
    /// </summary>
    public void ChangeToForecastView()
    {
        if (conditions != null)
        {
            forecastControls.SetToForecast();
            DeactiveCurrentTimeDisplayForForecast();
        }
    }

    /// <summary>
    /// Voice command: as HOME from the forecast view.
    /// </summary>
    public void ChangeToNormalView()
    {
        if (conditions != null)
        {
            ActivateCurrentWeatherVisuals();
            forecastControls.SetToNormal();
        }
    }

    /// <summary>
    /// Only the hand implement of the active weather visual is shown.
    /// </summary>
    public void ActivateProperHandImplement()
    {
        for (int i = 0; i < handImplements.Length; i++)
        {
            handImplements[i].SetActive(weatherVisuals[i].activeSelf);
        }
    }

    public void FadeInCover()
    {
        StartCoroutine(FadeCover());
    }

    private IEnumerator FadeCover()
    {
        while (cover.alpha < 1f)
        {
            cover.alpha = Mathf.Clamp01(cover.alpha + Time.deltaTime);
            yield return null;
        }
    }
}
