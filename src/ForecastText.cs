using UnityEngine;
using UnityEngine.UI;

public class ForecastText : MonoBehaviour
{
    /// <summary>
    /// World y where an entry counts as centred. Entries within lerpDistance (1 unit) of it brighten
    /// and come forward.
    /// </summary>
    private float canvasCenterInWorldCoords = 0.4f;
    private ForecastControls controlsScript;
    private float lerpDistance;
    private float zForwardPos;
    private RectTransform rTrans;

    private Text uiText;
    private Color mainColor, inactiveColor;
    private Outline textOutline;
    private Color outlineMainCol, outlineInactiveCol;

    private void Awake()
    {
        controlsScript = GetComponentInParent<ForecastControls>();
        lerpDistance = 1f;
        rTrans = GetComponent<RectTransform>();

        zForwardPos = controlsScript.zForwardPos;

        uiText = GetComponent<Text>();
        mainColor = uiText.color;
        inactiveColor = mainColor;
        // Inactive entries use the same colour at half alpha.
        inactiveColor.a = 0.5f;
        uiText.color = inactiveColor;

        textOutline = GetComponent<Outline>();
        outlineMainCol = textOutline.effectColor;
        outlineInactiveCol = outlineMainCol;
        outlineInactiveCol.a = 0.5f;
        textOutline.effectColor = outlineInactiveCol;
    }

    private void Update()
    {
        float distFromCanCenter = Mathf.Abs(transform.position.y - canvasCenterInWorldCoords);
        if (distFromCanCenter < lerpDistance)
        {
            // distance 0 gives full colour and full forward z, and distance near lerpDistance gives
            // the inactive colour at z 0. Example: a distance of 0.25 gives lerpT 0.25 and
            // z = 0.75 * zForwardPos.
            float lerpT = Mathf.Clamp01(distFromCanCenter / lerpDistance);
            uiText.color = Color.Lerp(mainColor, inactiveColor, lerpT);
            textOutline.effectColor = Color.Lerp(outlineMainCol, outlineInactiveCol, lerpT);
            float lerpZ = Mathf.Lerp(0, zForwardPos, 1 - lerpT);
            rTrans.anchoredPosition3D = new Vector3(0, rTrans.anchoredPosition3D.y, lerpZ);
        }
        else
        {
            rTrans.anchoredPosition3D = new Vector3(0, rTrans.anchoredPosition3D.y, 0);
            uiText.color = inactiveColor;
            textOutline.effectColor = outlineInactiveCol;
        }
    }
}
