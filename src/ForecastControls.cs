using UnityEngine;
using UnityEngine.UI;
using HoloPlaySDK;

/// <summary>
/// Controls all forecast functionality of the app. This script has slots to place all text objects 
/// inside the canvas (i.e. the forecasted weather info) and buttons to scroll through that list.
/// This script also initiates all functions for the forecast being brought to the front and the 
/// scene being brought to the normal weather view.
/// </summary>
public class ForecastControls : MonoBehaviour 
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    ////////////////////////////////// TIMERS FOR SCENE STATE CHANGES //////////////////////////////////
    private const float sceneMovementTimeConst = 1.5f;
    /// <summary>
    /// Pose of the scene while the forecast is showing: moved left and down, turned 45 degrees and
    /// scaled to 80%.
    /// </summary>
    private readonly Vector3 scenePos = new Vector3(-2.4f, -1.4f, 0f);
    private readonly Quaternion sceneRot = Quaternion.Euler(new Vector3(0f, -45f, 0f));
    private readonly Vector3 sceneScale = new Vector3(0.8f, 0.8f, 0.8f);
    [SerializeField] private GameObject sceneObj;
    [SerializeField] private AnimationCurve sceneMovementCurve;
    [SerializeField] private float sceneMovementTime = sceneMovementTimeConst;
    private float sceneMovementTimer = 0f;
    private const float moveTimeConst = 0.5f;
    [SerializeField] private float moveTime = moveTimeConst;
    private CanvasGroup canvasGroup;
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /////////////////////////////// SCENE STATE FOR FORECAST INPUT HANDLING ////////////////////////////
    private SceneState currentState = SceneState.Normal;
    private enum SceneState
    {
        MoveToSide, Forecast, MoveBack, Normal
    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////// FORECAST TEXT SCROLLING VARIABLES /////////////////////////////////
    [SerializeField] private GameObject textPrefab;
    private RectTransform rTrans;   // Container of forecast info
    private float startYOffset;
    /// <summary>
    /// Scroll distance between forecast entries, scaled in Awake by the parent's x scale. With a
    /// scale of 0.5 it becomes 4.
    /// </summary>
    [HideInInspector] public float yJump = 8f;
    private int viewIndex = 0;      // The index of the text object you are currently looking at in the child array
    private float lastY;
    private float moveTimer = 0f;
    public bool canInteract = false;
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    #region UI TEXT
    // You have to split the list content into two lists because the textUI component can't
    // tell where the break is between the date and time.
    private string[] storedDateTimes;
    #endregion

    private bool buttonMove = false;
    private bool startLerp = false;
    private Vector3 lerpStartPos, lerpTarget;

    #region ENCLOSING SPHERE
    /// <summary>
    /// Z the centred forecast entry is pulled to; each ForecastText reads it in its own Awake.
    /// </summary>
    [HideInInspector] public float zForwardPos = -5f;
    #endregion

    private void Awake()
    {
        // Get components
        canvasGroup = GetComponent<CanvasGroup>();
        rTrans = GetComponent<RectTransform>();

        // Get Initial Y position for where text should start in its movement up and down
        startYOffset = rTrans.anchoredPosition3D.y;

        // Offset the distance the text moves based on the scale of the parent.
        yJump *= transform.localScale.x;

        // Initialize State
        SetState(SceneState.Normal);
    }

    /// <summary>
    /// State changes go only through here, so timers are reset or mirrored in one place.
    /// </summary>
    private void SetState(SceneState newState)
    {
        var oldState = currentState;
        currentState = newState;

        switch (newState)
        {
            case SceneState.MoveToSide:
                if (oldState == SceneState.MoveBack)
                {
                    // If the move back is reversed midway, the timer is mirrored so the scene
                    // continues from where it is. Example: 0.5 s into a 1.5 s move back becomes
                    // 1.0 s into moving to the side.
                    sceneMovementTimer = sceneMovementTime - sceneMovementTimer;
                }
                break;
            case SceneState.Forecast:
                sceneMovementTimer = 0f;
                break;
            case SceneState.MoveBack:
                if (oldState == SceneState.MoveToSide)
                {
                    sceneMovementTimer = sceneMovementTime - sceneMovementTimer;
                }
                break;
            case SceneState.Normal:
                viewIndex = 0;
                buttonMove = false;
                startLerp = false;
                // Coming back to normal stops any scroll, resets the list to its first entry and
                // hides it, so the next forecast opens at the top.
                rTrans.anchoredPosition3D = new Vector3(0, startYOffset, 0);
                sceneMovementTimer = 0f;
                canvasGroup.alpha = 0f;
                break;
            default:
                break;
        }
    }

    private void Update()
    {
        // Until canInteract is set, buttons and scene movement are ignored.
        if (!canInteract)
        {
            return;
        }

        CheckHomeButtonPress();

        if (currentState == SceneState.MoveToSide)
        {
            // The curve output is clamped, so an overshooting curve cannot push the scene past its
            // end pose. The move only finishes when the clamped value reaches 1, so the curve must
            // end at 1 or more.
            var t = Mathf.Clamp01(sceneMovementCurve.Evaluate(sceneMovementTimer / sceneMovementTime));
            sceneObj.transform.position = Vector3.Lerp(Vector3.zero, scenePos, t);
            sceneObj.transform.rotation = Quaternion.Lerp(Quaternion.identity, sceneRot, t);
            sceneObj.transform.localScale = Vector3.Lerp(Vector3.one, sceneScale, t);

            // The forecast canvas fades in as the scene moves aside.
            canvasGroup.alpha = t;

            sceneMovementTimer += Time.deltaTime;
            if (t >= 1f)
            {
                SetState(SceneState.Forecast);
            }
        }
        else if (currentState == SceneState.Forecast)
        {
            TrackInput();
        }
        else if (currentState == SceneState.MoveBack)
        {
            var t = Mathf.Clamp01(sceneMovementCurve.Evaluate(sceneMovementTimer / sceneMovementTime));
            sceneObj.transform.position = Vector3.Lerp(scenePos, Vector3.zero, t);
            sceneObj.transform.rotation = Quaternion.Lerp(sceneRot, Quaternion.identity, t);
            sceneObj.transform.localScale = Vector3.Lerp(sceneScale, Vector3.one, t);

            canvasGroup.alpha = 1 - t;

            sceneMovementTimer += Time.deltaTime;
            if (t >= 1f)
            {
                SetState(SceneState.Normal);
            }
        }
    }

    /// <summary>
    /// Public method for the SetVisuals script to set the scene to the home weather view
    /// </summary>
    public void SetToNormal()
    {
        SetState(SceneState.MoveBack);
    }

    /// <summary>
    /// Public method for the TrackTap script to bring the forecast to the front of the scene view
    /// </summary>
    public void SetToForecast()
    {
        // Can't bring the forecast view if it's in the process of being 
        // brought in or is already in forecast view
        bool valid = (currentState == SceneState.Normal || currentState == SceneState.MoveBack);
        if(valid)
        {
            SetState(SceneState.MoveToSide);
        }
    }

    /// <summary>
    /// Toggle between the normal view and forecast view based on what view 
    /// is currently active.
    /// </summary>
    private void CheckHomeButtonPress()
    {
        if (HoloPlayButton.GetButtonDown(HP_Button.HOME))
        {
            // HOME works as a toggle. A press during the move to the side reverses it, and a press
            // during the move back sends it forward again.
            if(currentState == SceneState.Forecast || currentState == SceneState.MoveToSide)
            {
                SetVisuals.GetInstance().ActivateCurrentWeatherVisuals();
                SetToNormal();
            }
            else
            {
                SetToForecast();
                SetVisuals.GetInstance().DeactiveCurrentTimeDisplayForForecast();
            }
        }
    }

    /// <summary>
    /// This is called by the SetVisuals script to assign all the text components with
    /// the forecast info.
    /// </summary>
    public void SetForecastList(string[] dateTimeStamps, string[] days)
    {
        // The arrays are matched by index, so days must be at least as long as dateTimeStamps.
        storedDateTimes = new string[dateTimeStamps.Length];

        for(int i=0; i<dateTimeStamps.Length; i++)
        {
            storedDateTimes[i] = "<size=2>" + days[i] + "</size>\n" + dateTimeStamps[i];
            GameObject textUI;

            // Children are created only when there are more entries than exist, and reused
            // otherwise. Extra children from a longer earlier list are removed below.
            if (transform.childCount <= i)
            {
                textUI = Instantiate(textPrefab, this.transform);
                // New entries are stacked downward one jump apart. The scale is divided out
                // because anchoredPosition3D is local. With yJump 4 and scale 0.5, entry 2 sits at
                // y = -16 local.
                textUI.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -yJump * i / transform.localScale.x, 0);
            }
            else
            {
                textUI = transform.GetChild(i).gameObject;
            }
            textUI.GetComponent<Text>().text = storedDateTimes[i];
        }
        for (int i = transform.childCount - 1; i >= dateTimeStamps.Length; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    private void TrackInput()
    {
        // Toggle the view up and down
        if (HoloPlayButton.GetButtonDown(HP_Button.ONE) || HoloPlayButton.GetButtonDown(HP_Button.THREE))
        {
            if (viewIndex > 0)
            {
                viewIndex--;
                buttonMove = true;
                StartForecastLerp();
            }
        }
        else if (HoloPlayButton.GetButtonDown(HP_Button.TWO) || HoloPlayButton.GetButtonDown(HP_Button.FOUR))
        {
            // Scrolling stops at the last child, so the child count sets the limit.
            if (viewIndex < transform.childCount - 1)
            {
                buttonMove = true;
                viewIndex++;
                StartForecastLerp();
            }
        }

        // Lerp towards the view you want to look at
        if (buttonMove)
        {
            // SetForecastToTop only raises buttonMove, and the lerp start is set up here on the
            // next frame.
            if (!startLerp)
                StartForecastLerp();
            else
            {
                moveTimer += Time.deltaTime;
                float t = Mathf.Clamp01(moveTimer / moveTime);
                rTrans.anchoredPosition3D = Vector3.Lerp(lerpStartPos, lerpTarget, t);
                // When at the target position, stop lerping.
                if (t == 1)
                {
                    startLerp = false;
                    buttonMove = false;
                    moveTimer = 0f;
                    // The shown forecast is updated only once the scroll finishes, not while it is
                    // moving.
                    SetVisuals.GetInstance().ChangeForecastShowing(viewIndex);
                }
            }
        }
    }

    /// <summary>
    /// This is called when you are at a specific forecast date view that is
    /// not today to go back to the top of the scrolling list.
    /// </summary>
    public void SetForecastToTop()
    {
        viewIndex = 0;
        buttonMove = true;
    }

    /// <summary>
    /// Start the lerp camera movement step.
    /// </summary>
    private void StartForecastLerp()
    {
        moveTimer = 0f;
        lerpStartPos = rTrans.anchoredPosition3D;
        // Moving the container up by one jump brings the next entry, placed one jump lower, to the
        // starting position.
        lerpTarget = new Vector3(0, yJump * viewIndex + startYOffset, 0);
        startLerp = true;
    }
}
