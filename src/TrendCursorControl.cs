using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves the active freeze slider from keyboard, scroll wheel and mouse drag; the slider value is
/// the normalized x position (0-1) across the drawing area of the chosen curve.
/// </summary>
public class TrendCursorControl : MonoBehaviour
{
    #region PublicVariables
    /// <summary>
    /// Static, so it is shared by every instance; set true in OnEnable and false in OnDisable.
    /// </summary>
    public static bool b_freezeIsActive;

    /// <summary>
    /// Image that contains the (sprite) visuals of the trendCursor.
    /// </summary>
    public Image myImage;

    /// <summary>
    /// Reference to all resolution / ratios
    /// </summary>
    [SerializeField] private List<ResolutionEdges> list_resEdges = new List<ResolutionEdges>();

    /// <summary>
    /// Speed by which the trend cursor moves if the user hold down its mouse key and move it carefully.
    /// </summary>
    [SerializeField] private float f_arrowSpeedSlow = 0.0005f;

    /// <summary>
    /// The normal speed by which the trend cursor moves along its line.
    /// </summary>
    [SerializeField] private float f_arrowSpeedNormal = 0.0035f;

    /// <summary>
    /// Speed by which the trend cursor moves if the user holds down the FAST-key (SHIFT) in addition to its mouse key 
    /// </summary>
    [SerializeField] private float f_arrowSpeedFast = 0.01f;

    /// <summary>
    /// The percentage range of x position the user can drag the CC to the left side but is it's still sensible to recognize the value as min
    /// </summary>
    [SerializeField] private float f_leftSnapRange = 0.02f;

    /// <summary>
    /// The percentage range of x position the user can drag the CC to the right side but is it's still sensible to recognize the value as max
    /// </summary>
    [SerializeField] private float f_rightSnapRange = 0.02f;

    /// <summary>
    /// The width of the actual "drawing" part of the trend curve, in full screen
    /// </summary>
    private float f_leftEdgeInPercent = 25f, f_rightEdgeInPercent = 77.5f, f_rightEdgeInPercentHalf = 50;

    /// <summary>
    /// The width of the actual "drawing" part of the trend curve, in half screen
    /// </summary>
    private float f_leftEdgeInPercentRightSide = 50f, f_rightEdgeInPercentRightSide = 75f;
    #endregion

    #region PrivateVariables
    /// <summary>
    /// If trend cursors image should be using his half size for orientation reasons.
    /// </summary>
    private bool b_isHalfSize;

    /// <summary>
    /// The thubmnail section of the trend cursor which is used to move it (change value of it).
    /// </summary>
    Slider sli_freeze;

    /// <summary>
    /// The slider referenced inside this object which is completely visibly when using the full layout.
    /// </summary>
    [SerializeField] Slider sli_full;

    /// <summary>
    /// The slider referenced inside this object which is completely visibly when using the half layout left side.
    /// </summary>
    [SerializeField] Slider sli_left;

    /// <summary>
    /// The slider referenced inside this object which is completely visibly when using the half layout right side.
    /// </summary>
    [SerializeField] Slider sli_right;

    /// <summary>
    /// The right edge most left of the most right trend curve within half screen
    /// </summary>
    private float f_halfMax;

    /// <summary>
    /// The right max edge of a trend curve, but only for the right side curve when in half screen curve show
    /// </summary>
    private float f_max;

    /// <summary>
    /// References the current project's default edges (used if no ratio matches curr screen size)
    /// </summary>
    ResolutionEdges ref_defaultReso;

    /// <summary>
    /// References the LayoutManager
    /// </summary>
    LayoutManager ref_layoutManager;

    /// <summary>
    /// Holds the current resolution's edge values
    /// </summary>
    ResolutionEdges curResoEdges;

    /// <summary>
    /// The current value of the normalized curves's x position (0-1)
    /// </summary>
    float curNormValue;

    /// <summary>
    /// Used to bypass the auto-snap value behaviour temporarily
    /// </summary>
    float temp;
    #endregion

    #region ListenerActions
    /// <summary>
    /// Called when the trend cursor's position changed.
    /// </summary>
    public static event Action<float> onUpdateTrendCursor;
    #endregion

    #region UnityFunctions
    void Start()
    {
        if (myImage == null)
        {
            myImage = gameObject.GetComponent<Image>();
        }

        if (!sli_freeze)
        {
            sli_freeze = GetComponentInChildren<Slider>();
        }

        if (!ref_layoutManager)
        {
            ref_layoutManager = FindObjectOfType<LayoutManager>();
        }

        if (ref_defaultReso == null)
        {
            // Falls back to the entry named exactly "Default"; if none exists, dragging on an
            // unlisted aspect ratio reads edges from null.
            ref_defaultReso = list_resEdges.Find(res => res.name.Equals("Default"));
        }
    }


    /// <summary>
    /// Keyboard, wheel and drag are all applied in the same frame, and drag runs last, so while the
    /// left button is held its absolute position overwrites any step change.
    /// </summary>
    void Update()
    {
		// Arrow Input (keyboard, extra motion style)
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            // Shift is checked before Control, so holding both gives the fast step.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                sli_freeze.value += f_arrowSpeedFast;
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                sli_freeze.value += f_arrowSpeedSlow;
            }
            else
            {
                sli_freeze.value += f_arrowSpeedNormal;
            }
        }
        else if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                sli_freeze.value -= f_arrowSpeedFast;
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                sli_freeze.value -= f_arrowSpeedSlow;
            }
            else
            {
                sli_freeze.value -= f_arrowSpeedNormal;
            }
		}

        // Scrollwheel Input
        float scrollVal = Input.GetAxis("Mouse ScrollWheel");
        // Wheel values between -0.01 and 0.01 that are not exactly zero move nothing.
        if (!scrollVal.Equals(0))
        {
            if (scrollVal > 0.01f)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    // A wheel notch moves three times the key step, e.g. 0.0035 * 3 = 0.0105 of
                    // the width at normal speed.
                    sli_freeze.value += f_arrowSpeedFast * 3;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    sli_freeze.value += f_arrowSpeedSlow * 3;
                }
                else
                {
                    sli_freeze.value += f_arrowSpeedNormal * 3;
                }
            }
            else if (scrollVal < -0.01f)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    sli_freeze.value -= f_arrowSpeedFast * 3;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    sli_freeze.value -= f_arrowSpeedSlow * 3;
                }
                else
                {
                    sli_freeze.value -= f_arrowSpeedNormal * 3;
                }
            }
        }

        // Dragging Input
        if (Input.GetMouseButton(0))
        {
            // Edges are in screen pixels, recomputed every frame from the current screen size, so
            // a resolution change takes effect on the next drag.
            float f_leftEdge = 0, f_rightEdge = 0;
            Vector2 v2_aspectRatio = Utils.GetAspectRatio(Screen.width, Screen.height);

            curResoEdges = null;

            // trying to find the current resolution edges
            curResoEdges = list_resEdges.Find(res => res.aspectRatio.Equals(v2_aspectRatio)); // find the aspect ratio that match the current screensize

            if (curResoEdges == null)
            { // if not found, then set default
                curResoEdges = ref_defaultReso;
            }

            float f_mousePosX = Input.mousePosition.x;
            // Layout 2 is the half layout; the two flags from GetHalfCurvesPositions pick which
            // edge percentages apply.
            if (ref_layoutManager.i_currentLayout.Equals(2))
            { // if its in half
                bool b_isLeftSide = false;
                bool[] b_halfCurvesPositions = ref_layoutManager.GetHalfCurvesPositions();
                var b_isHalf = b_halfCurvesPositions[0];
                var b_isRightSide = b_halfCurvesPositions[1];
                // True only for a full-size curve placed on the right side, which has its own left
                // edge.
                b_isLeftSide = !b_isHalf && b_isRightSide;
                // Percent fields are 0-100, hence * 0.01; e.g. 1920 px * 25 * 0.01 = 480 px.
                f_leftEdge = Screen.width * (b_isLeftSide ? curResoEdges.leftEdgePercentRightSide : curResoEdges.leftEdgePercent) * 0.01f; //! Please do not remove the paranthesises from the ternary shortening!
				f_rightEdge = Screen.width * (b_isHalf ? curResoEdges.rightEdgePercentHalf : curResoEdges.rightEdgePercentRightSide) * 0.01f;
                // Both bounds are exclusive, so a pointer exactly on an edge falls through to the
                // later branches.
                if (f_mousePosX > f_leftEdge && f_mousePosX < f_rightEdge)
                { // if its within the curve
                    // E.g. edges 480 and 1488 with mouse at 984 give 0.5.
                    curNormValue = Mathf.InverseLerp(f_leftEdge, f_rightEdge, f_mousePosX); // normalize

                    // auto-snap for far left or far right position
                    if (curNormValue < f_leftSnapRange)
                    {
                        curNormValue = 0;
                    }
                    else if (curNormValue > 1 - f_rightSnapRange)
                    {
                        curNormValue = 1;
                    }
                }
                else if (f_mousePosX < f_leftEdge)
                { // if its far left
                    curNormValue = 0;
                }
                else if (!b_isHalf && !b_isRightSide)
                { // if its in left half screen and it moves towards the right edge
                    f_rightEdge = Screen.width * curResoEdges.rightEdgePercent * 0.01f;
                    if (f_mousePosX > f_rightEdge)
                    {
                        curNormValue = 1;
                    }
                }
                else if (f_mousePosX > f_rightEdge)
                { // if its far right
                    curNormValue = 1;
                }
            }
            else
            { // if its full
                f_leftEdge = Screen.width * curResoEdges.leftEdgePercent * 0.01f;
                f_rightEdge = Screen.width * curResoEdges.rightEdgePercent * 0.01f;
                if (f_mousePosX > f_leftEdge && f_mousePosX < f_rightEdge)
                {
                    curNormValue = Mathf.InverseLerp(f_leftEdge, f_rightEdge, f_mousePosX);

                    // auto-snap for far left or far right position
                    if (curNormValue < f_leftSnapRange)
                    {
                        curNormValue = 0;
                    }
                    else if (curNormValue > 1 - f_rightSnapRange)
                    {
                        curNormValue = 1;
                    }
                }
                else if (f_mousePosX < f_leftEdge)
                {
                    curNormValue = 0;
                }
                else if (f_mousePosX > f_rightEdge)
                {
                    curNormValue = 1;
                }
            }

            // Assigned every frame the button is held, so the slider jumps to the last computed
            // value even if the click is elsewhere on screen.
            sli_freeze.value = curNormValue;
        }
    }

    /// <summary>
    /// Resets the trend cursor mode.
    /// </summary>
    public void OnDisable()
	{
        // Sent as the mode value when the cursor is switched off, against 0 sent in OnEnable.
        EventSystemExtension.TriggerChangeTrendCursorMode(-1000000);
        EventSystemExtension.TriggerChangeTimeScale(1);
        b_freezeIsActive = false;
        EventSystemExtension.TriggerResetCurves(); // resetting curve manager
    }

    /// <summary>
    /// Enables the trend cursor and sets its parent slider to visible.
    /// </summary>
    public void OnEnable()
	{
        if (!ref_layoutManager)
        {
            ref_layoutManager = FindObjectOfType<LayoutManager>();
        }

        // Exactly one of the three sliders is kept active and becomes sli_freeze, so the input in
        // Update always moves the visible slider.
        if (ref_layoutManager.i_currentLayout.Equals(2)) // det var halvsida och halv- / fullstor trendkurva
        {
            bool[] b_halfCurvesPositions = ref_layoutManager.GetHalfCurvesPositions();
            var b_isHalf = b_halfCurvesPositions[0];
            var b_isRight = b_halfCurvesPositions[1];
            if (b_isHalf) // om trendkurvan har mindre storlek, och vi ska prata vi den MEN vi prata med lämplig placering i den mindresidigt layoten av kurvorna
            {
                sli_left.gameObject.SetActive(true);
                sli_full.gameObject.SetActive(false);
                sli_right.gameObject.SetActive(false);
                sli_freeze = sli_left;
            }
            else if (b_isRight)
            {
                sli_right.gameObject.SetActive(true);
                sli_left.gameObject.SetActive(false);
                sli_full.gameObject.SetActive(false);
                sli_freeze = sli_right;
            }
            else // annars prata med den stora ("fulla") trendkurvans frysslider
            {
                sli_full.gameObject.SetActive(true);
                sli_left.gameObject.SetActive(false);
                sli_right.gameObject.SetActive(false);
                sli_freeze = sli_full;
            }
        }
        else
        {
            sli_full.gameObject.SetActive(true);
            sli_left.gameObject.SetActive(false);
            sli_right.gameObject.SetActive(false);
            sli_freeze = sli_full;
        }

        b_freezeIsActive = true;
        EventSystemExtension.TriggerChangeTrendCursorMode(0);
        EventSystemExtension.TriggerChangeTimeScale(1);

    }

    /// <summary>
    /// Edits the snap slider value but keeps it without snapping to the current position.
    /// </summary>
    /// <param name="value">The edit slider value of the normalized curve value (0-1).</param>
    public void EditSlider(float value)
    {
        // The value is applied after a 0.01 s delay through AdjustSlider, so it lands after the
        // current frame's input handling.
        temp = value;
        Invoke("AdjustSlider", 0.01f);
    }
    public void AdjustSlider()
    {
        sli_freeze.value = temp;
    }

	/// <summary>
	/// Passes the moved trend cursor slider value on to the listeners.
	/// </summary>
	/// <param name="value">The current normalized curve value (0-1).</param>
	public void OnValueChanged(float value)
    {
        
        onUpdateTrendCursor?.Invoke(value); // pass event to curve manager
    }

    #endregion

    #region PrivateStructs
    /// <summary>
    /// Defines resolution ratios, form 4:3 to all wide-screen ratios used, with corresponding graph edge values for the trend cursor.
    /// </summary>
    [System.Serializable]
    public class ResolutionEdges
    {
        public string name = "";

        /// <summary>
        /// The current screen's aspect ratio (ex: "16:9")
        /// </summary>
        public Vector2 aspectRatio;

        /// <summary>
        /// The width of the actual "drawing" part of the trend curve, in full screen
        /// </summary>
        public float leftEdgePercent, leftEdgePercentRightSide;

        /// <summary>
        /// The width of the actual "drawing" part of the trend curve, in full screen
        /// </summary>
        public float rightEdgePercent, rightEdgePercentHalf, rightEdgePercentRightSide;
    }
    #endregion
}
