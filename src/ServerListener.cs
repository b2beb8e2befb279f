using SimpleJSON;
using System;
using System.IO.Ports;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using HoloPlaySDK;

/// <summary>
/// This script polls the web service for the latest command sent to this app.
/// It uses the device ID in PlayerPrefs and prompts for one when none is stored.
/// </summary>
public class ServerListener : MonoBehaviour
{
    [SerializeField] private KeyCode reenterDeviceIDKeyCode = KeyCode.BackQuote;
    [SerializeField] private string serviceURL = "http://voice-commands.example/";

    private string appName = "HoloWeather";

    private string deviceID, tempDeviceID;
    private bool triedQuit = false;
    private bool enteringPrompt = false;
    private GameObject instructionsText;
    private InputField inputField;
    private GameObject confirmObject;
    private Button confirmButton;

    private void Start()
    {
        // Children 1, 2 and 3 must be the instructions, the input field and the confirm panel, in
        // that order.
        instructionsText = transform.GetChild(1).gameObject;

        // Set input field components
        inputField = transform.GetChild(2).GetComponent<InputField>();
        InputField.SubmitEvent se = new InputField.SubmitEvent();
        se.AddListener(FinishedEnteringID);
        // Finishing the edit, including leaving the field, opens the confirmation for whatever
        // text is there, even if it is empty.
        inputField.onEndEdit = se;
        inputField.gameObject.SetActive(false);

        // Set confirm object components
        confirmObject = transform.GetChild(3).gameObject;
        confirmButton = confirmObject.transform.GetChild(0).GetComponent<Button>();

        confirmObject.SetActive(false);
        instructionsText.SetActive(false);

        // launch
        LaunchDeviceID();
    }

    private void Update()
    {
        ReenterDeviceID();
    }

    private void LaunchDeviceID()
    {
        // Get and check device ID playerprefs
        deviceID = PlayerPrefs.GetString("deviceID");
        // PlayerPrefs.GetString returns an empty string when the key is missing, so an empty value
        // means no ID has been stored.
        if (deviceID == string.Empty || deviceID == null)
        {
            // Prompt for the ID
            enteringPrompt = true;
            instructionsText.SetActive(true);
            inputField.gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
        }
        else
        {
            // Start with the ID we have. (Double check or correct this ID later through button press)
            StartCoroutine(DownloadWebService());
        }
    }

    private void ReenterDeviceID()
    {
        if (Input.GetKeyDown(reenterDeviceIDKeyCode))
        {
            if (!enteringPrompt)
            {
                // Stop searching for device id with web service
                StopAllCoroutines();

                // Launch Prompt to find new device id
                instructionsText.SetActive(true);
                inputField.gameObject.SetActive(true);
                inputField.interactable = true;
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                enteringPrompt = true;
            }
            else
            {
                // Stop searching for new device ID, and revert back to original ID searcher
                StopAllCoroutines();
                instructionsText.SetActive(false);
                inputField.gameObject.SetActive(false);
                enteringPrompt = false;
                confirmObject.SetActive(false);
                StartCoroutine(DownloadWebService());
            }
        }
    }

    private void FinishedEnteringID(string inputString)
    {
        // save inputString for check
        tempDeviceID = inputString;
        LaunchConfirmObject(inputString);
    }

    /// <summary>
    /// Launch the confimation object for the entered device ID
    /// </summary>
    /// <param name="deviceNum"></param>
    private void LaunchConfirmObject(string deviceNum)
    {
        confirmObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(confirmButton.gameObject);
        confirmObject.transform.GetChild(2).GetComponent<Text>().text = "App ID: " + deviceNum;
        // The field is locked while the confirmation is open, so a second submit can't change the
        // ID being confirmed.
        inputField.interactable = false;
    }

    /// <summary>
    /// This is the button callback for the confirm button and sets the prefs device ID
    /// </summary>
    public void SubmitDeviceID()
    {
        deviceID = tempDeviceID;
        PlayerPrefs.SetString("deviceID", deviceID);
        inputField.text = string.Empty;
        confirmObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        instructionsText.SetActive(false);
        inputField.interactable = true;
        enteringPrompt = false;

        // A coroutine is started on every submit. Reopening the prompt with the key stops the old
        // one first.
        StartCoroutine(DownloadWebService());
    }

    /// <summary>
    /// This is the button callback for the cancel button that essentially deletes the temp device id
    /// and lets you enter a new one
    /// </summary>
    public void CancelDeviceID()
    {
        tempDeviceID = string.Empty;
        inputField.text = string.Empty;
        confirmObject.SetActive(false);
        inputField.interactable = true;
        EventSystem.current.SetSelectedGameObject(inputField.gameObject);
    }

    IEnumerator DownloadWebService()
    {
        while (true)
        {
            //Wait for commands from the service
            WWW w = new WWW(serviceURL + "getLatestCommand/" + deviceID + "/" + appName + "/");

            yield return w;

            //Extract the Command from the JSON, unless the request failed
            if (w.error == null && w.text != "{}")
                ExtractCommand(w.text);
            w.Dispose();

            //Wait some time
            yield return new WaitForSeconds(.2f);
        }
    }

    void ExtractCommand(string json)
    {
        JSONNode node = JSON.Parse(json);
        // Besides the keywords, the command string may itself be JSON weather data, which is
        // parsed again below.
        string command = node["command"];

        Debug.Log(command);

        if (command == "Local")
        {
            WeatherInfo.GetInstance().ShowLocal();
        }
        else if(command == "metric" || command == "imperial")
        {
            WeatherInfo.GetInstance().SetUnitString(command);
        }
        else if(command == "forecast")
        {
            SetVisuals.GetInstance().ChangeToForecastView();
        }
        else if(command == "normalview")
        {
            SetVisuals.GetInstance().ChangeToNormalView();
        }
        else
        {
            JSONNode jNode = JSON.Parse(command);
            WeatherInfo.GetInstance().SetWeather(jNode);
        }
        // The latest command is cleared after it is handled; if it isn't cleared, the same command
        // would come back on the next poll.
        StartCoroutine(CleanWebService());
    }

    IEnumerator CleanWebService()
    {
        //Clean up service for this command
        WWW w2 = new WWW(serviceURL + "clearLatestCommand/" + deviceID + "/" + appName + "/");
        yield return w2;
        w2.Dispose();
    }

    IEnumerator ShutDown()
    {
        WWW w = new WWW(serviceURL + "setInactive/" + deviceID + "/" + appName + "/");
        yield return w;
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        if (!triedQuit)
        {
            SetVisuals.GetInstance().FadeInCover();
            triedQuit = true;
            //Cancel the quit from the Unity side
            Application.CancelQuit();
            //Show we are quitting on the cloud
            StartCoroutine(ShutDown());
        }
    }
}
