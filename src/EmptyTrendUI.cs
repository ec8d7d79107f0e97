using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the empty chart grid into a render texture shown by a RawImage, builds the axis labels and
/// shows the current time.
/// </summary>
public class EmptyTrendUI : MonoBehaviour
{
    #region PublicVariables
    [SerializeField]
    public List<Color> OrderedValueColors;
    public Text TimeLabel;

    #endregion

    #region PrivateVariables
    LayoutManager myLayoutManager;

    public float timeRange = 3600;

    ParamFacade[] ParamFacades;

    RectTransform myRectTransform;

    /// <summary>
    /// The scale factor of the current screen resolution to the reserence resolution, specified in the canvas scaler.
    /// </summary>
    float currentScale = 0;
    RenderTexture myRenderTexture;

    private Camera myCamera;

    private float YAxisTop;
    private float YAxisBottom;

    private float myHeight;
    private float myWidth;

    /// <summary>
    /// Both stay 1, so the Convert methods return the plain pixel span times the input.
    /// </summary>
    private float heightDivisor = 1, widthDivisor = 1; // divides time and value by this number to determin the relative size of the parameter amplitudes and length on the y, x axis respectively.
    private float yScaleDivisions = 2;

    Vector3 topleft;
    Vector3 bottomright;
    float rightLineX;
    float baseLineY;
    float xAxisPosY;

    int yAxisLines; // the amount of gridlines on y axis
    float yAxisDelta; // the distance between each grid line

    int xAxisLines; // the amount of gridlines on x axis
    float xAxisDelta; // the distance between each grid line

    float axisLineLength; // each line has the same length

    Vector3 zero;

    /// <summary>
    /// The amount of x pixel for each second.
    /// </summary>
    Vector3 curveXScale;

    /// <summary>
    /// The amount of y pixel for each second.
    /// </summary>
    Vector3 curveYScale;
    List<RectTransform> labels;
    #endregion


    #region UnityFunctions
    void Start()
    {
        myLayoutManager = FindObjectOfType<LayoutManager>();
    }

    /// <summary>
    /// CalcValues runs twice, once inside Startup and again here, because labels and grid need
    /// values before the texture is set up.
    /// </summary>
    public void CreateEmptyTrendUI(ParamFacade[] paramFacades)
    {
        this.ParamFacades = paramFacades;
        if (myLayoutManager == null) { myLayoutManager = FindObjectOfType<LayoutManager>(); }
        Startup();
        CalcValues();
    }

    /// <summary>
    /// Update the time label.
    /// </summary>
    private void Update()
    {
        if(TimeLabel != null)
        {
            System.DateTime now = System.DateTime.Now;
            // Refreshed every frame, showing 24-hour hours and minutes, e.g. "14:05".
            TimeLabel.text = now.ToString("HH:mm");
        }
    }

    /// <summary>
    /// Draws the grid lines on a render texture.
    /// </summary>
    void OnPostRender()
    {
        // Called by Unity for the camera on this object; GL draws in pixel coordinates after
        // LoadPixelMatrix, with y from the bottom.
        GL.PushMatrix();
        myLayoutManager.LineMaterial.SetPass(0); // sets the line material used to draw the lines

        GL.LoadPixelMatrix();
        GL.Begin(GL.LINES);

        GL.Color(Color.white);
        GL.Vertex(new Vector3(topleft.x, xAxisPosY, 0)); // horizontal line with same length as vertical
        GL.Vertex(new Vector3(bottomright.x, xAxisPosY, 0));
        // Ticks start at topleft.x and are spaced by xAxisDelta; with 13 lines the last tick sits
        // on rightLineX.
        for (int i = 0; i < xAxisLines; i++) // x axis
        {
            GL.Vertex(new Vector3(topleft.x + i * xAxisDelta, xAxisPosY, 0));
            GL.Vertex(new Vector3(topleft.x + i * xAxisDelta, xAxisPosY - axisLineLength, 0));
           
        }
        GL.Color(Color.white);
        GL.Vertex(topleft);
        GL.Vertex(new Vector3(topleft.x, xAxisPosY, 0)); // vertical line with same length as horizontal
        // With 3 lines, ticks sit at the bottom, middle and top of the y axis.
        for (int i = 0; i < yAxisLines; i++) // y axis
        {
            GL.Vertex(new Vector3(topleft.x, xAxisPosY + i * yAxisDelta, 0));
            GL.Vertex(new Vector3(topleft.x - axisLineLength, xAxisPosY + i * yAxisDelta, 0));
        }
        GL.End();

        GL.PopMatrix();
    }
    #endregion

    #region PrivateFunctions

    /// <summary>
    /// Initialize.
    /// </summary>
    public void Startup()
    {
        // CalcValues reads myRectTransform, so it must be set before that call.
        myRectTransform = transform.GetComponent<RectTransform>();
        CalcValues();
        CreateLabels();
        int rtWidth = Mathf.FloorToInt(myRectTransform.rect.width);
        int rtHeight = Mathf.FloorToInt(myRectTransform.rect.height);
        int x = 1;
        int y = 1;
        // Rounds the size up to a power of two, capped at 1024; e.g. width 700 gives 1024 and
        // height 300 gives 512.
        for (int n = 0; n < 10 && 1 << n < rtWidth; n++) // loop to increase the render texture (a raw image) to a power of two
        {
            x = 1 << (n + 1);
        }
        for (int n = 0; n < 10 && 1 << n < rtHeight; n++)
        {
            y = 1 << (n + 1);
        }
        if (myRenderTexture != null) { Destroy(myRenderTexture); } // a rebuild frees the previous texture
        myRenderTexture = new RenderTexture(x, y, 0); // render texture to hold the grid lines rendered by the camera
        myRenderTexture.useMipMap = true;
        myRenderTexture.autoGenerateMips = true;
        myRenderTexture.filterMode = FilterMode.Trilinear;
        myRenderTexture.anisoLevel = 8;


        myCamera = gameObject.GetComponent<Camera>();
        if (myCamera == null)
        {
            myCamera = gameObject.AddComponent<Camera>(); // add camera
        }
        // Culling mask 0 means the camera draws no scene objects and only OnPostRender output
        // lands in the texture.
        myCamera.cullingMask = 0; // render no objects, just render the grid lines (OnPostRender() is executed regardless of culling mask)
        myCamera.clearFlags = CameraClearFlags.Color; // don't render sky box
        myCamera.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.01f); // render background as gray (to use alphachannel if needed)
        myCamera.targetTexture = myRenderTexture; // render texture to hold the gridlines
        // Renders once here; the grid changes only when Startup runs again.
        myCamera.Render(); // renders the grid lines into the render texture

        RawImage myRawImage = gameObject.GetComponent<RawImage>();
        if (myRawImage == null)
        {
            myRawImage = gameObject.AddComponent<RawImage>();  // the raw image holds the render texture to make it possible to render the lines
        }
        myRawImage.color = new Color(1, 1, 1, 1);
        myRawImage.texture = myRenderTexture;
        // Shows only the used part of the power-of-two texture; e.g. 700/1024 ≈ 0.68 of the width.
        myRawImage.uvRect = new Rect(0, 0, (rtWidth * 1f) / x, (rtHeight * 1f) / y);
    }

    /// <summary>
    /// Recalculate the position values
    /// </summary>
    private void CalcValues()
    {
        myHeight = myRectTransform.rect.height;
        myWidth = myRectTransform.rect.width;
        // Converts the layout's top-left offset into bottom-up pixel coordinates by subtracting
        // from the height.
        topleft = new Vector3(myLayoutManager.PositionCurveTopLeft_TL.x, myHeight - myLayoutManager.PositionCurveTopLeft_TL.y, 1);
        YAxisTop = myHeight - myLayoutManager.PositionCurveTopLeft_TL.y; // above this is outside of the render texture
        bottomright = new Vector3(myWidth - myLayoutManager.PositionCurveBottomRight_BR.x, myLayoutManager.PositionCurveBottomRight_BR.y, 1);
        rightLineX = bottomright.x - myLayoutManager.ExtraDrawWidth;
        baseLineY = 0 + myLayoutManager.ExtraDrawHeight;
        xAxisPosY = baseLineY; // above this is outside of the render texture
        YAxisBottom = xAxisPosY;

        yAxisLines = 3; // each line has even spacing between the next (see below calc)
        // Three lines give two intervals, so the delta is half the axis height.
        yAxisDelta = (topleft.y - xAxisPosY) / (yAxisLines - 1); // the distance between each y axis
        xAxisLines = 13; // even spacing between lines on the x axis
        // 13 lines make 12 intervals, so the last tick lands on rightLineX.
        xAxisDelta = (rightLineX - topleft.x) / (xAxisLines - 1); // the distance between each x axis

        axisLineLength = myLayoutManager.AxisLineLength;

        zero = new Vector3(topleft.x, xAxisPosY, 0);
        // Pixels per second across the time range; e.g. 1040 px / 3600 s ≈ 0.29 px per second.
        curveXScale = new Vector3(((rightLineX - topleft.x) / timeRange), 0, 0);

        float factor = 0; // used as top
        float totalDivide = 1 - factor; // -//-
        // factor is 0, so totalDivide is 1 and the y scale equals the full axis height in pixels.
        curveYScale = new Vector3(0, (topleft.y - xAxisPosY) / totalDivide, 0);
    }

    /// <summary>
    /// Deletes all the labels by destroying the objects. Empties the labels list.
    /// </summary>
    private void DeleteLabels()
    {
        if (labels != null)
        {
            foreach (RectTransform l in labels)
            {
                // Destroy is deferred to the end of the frame, but the list is dropped right away,
                // so a rebuild does not reuse old labels.
                GameObject.Destroy(l.gameObject);
            }
            labels = null;
        }
    }

    /// <summary>
    /// Creates the axis labels
    /// </summary>
    private void CreateLabels()
    {
        DeleteLabels();
        labels = new List<RectTransform>();
        RectTransform newLabel;
        List<string> unitsInUse = new List<string>();
        // The unit decision runs once, at the last parameter with a non-empty label.
        int lastShown = System.Array.FindLastIndex(ParamFacades, f => f.Label != "");
        // OrderedValueColors needs at least as many entries as there are parameters, since it is
        // indexed by p.
        for (int p = 0; p < ParamFacades.Length; p++)
        { // for all parameters
            if (ParamFacades[p].Label != "")
            { // that are active in this trend
                // Name labels are set half the plot width apart, so the first two parameters sit
                // at the left and the middle.
                newLabel = CreateLabel(myLayoutManager.Curve_NameYAxis, new Vector2(myLayoutManager.PositionCurveName_TL.x + p * ((rightLineX - topleft.x) / 2), myLayoutManager.PositionCurveName_TL.y), AnchorPos.TL); // create the name for the y axis
                newLabel.GetComponent<Text>().text = ParamFacades[p].Label + " : ---";
                newLabel.GetComponent<Text>().color = OrderedValueColors[p];
                labels.Add(newLabel);
                newLabel.GetComponent<Text>().color = OrderedValueColors[p];
                labels.Add(newLabel);
                unitsInUse.Add(ParamFacades[p].Unit);

                if (p == lastShown)
                {
                    bool theseWillFit = true;

                    foreach (string unit in unitsInUse)
                    {
                        // One shared unit gives a single unit label; any mismatch gives one label
                        // per unit, all at the same position.
                        if (unit != unitsInUse[0])
                        {
                            theseWillFit = false;
                        }
                    }

                    if (theseWillFit)
                    {
                        newLabel = CreateLabel(myLayoutManager.Curve_UnitYAxis, myLayoutManager.PositionCurveUnitY_TL, AnchorPos.TL); // y axis unit / axis line scaling
                        newLabel.GetComponent<Text>().text = unitsInUse[0];
                        labels.Add(newLabel);
                    }
                    else
                    {
                        for (int i = 0; i < ParamFacades.Length; i++)
                        {
                            if (ParamFacades[i].Label == "") { continue; } // hidden parameters get no unit label
                            newLabel = CreateLabel(myLayoutManager.Curve_UnitYAxis, myLayoutManager.PositionCurveUnitY_TL, AnchorPos.TL); // y axis unit / axis line scaling
                            newLabel.GetComponent<Text>().text = ParamFacades[i].Unit;
                            newLabel.GetComponent<Text>().color = OrderedValueColors[i];
                            labels.Add(newLabel);
                        }
                    }
                }
            }
        }

        newLabel = CreateLabel(myLayoutManager.Curve_UnitXAxis, new Vector2(myLayoutManager.PositionCurveUnitX_BR.x, myLayoutManager.PositionCurveUnitX_BR.y + xAxisPosY), AnchorPos.BR); // x axis unit
        newLabel.GetComponent<Text>().text = "min";
        labels.Add(newLabel);

        // Runs i = 11, 9, ... 1 with 13 lines; a label is placed on tick i - 1.
        for (int i = xAxisLines - 2; i >= 0; i -= 2) // el: 12, 10, .. 0
        {  // create the x labels values
            if (i > 0) // if we've run out of minutes, dont create an x axis label!
            {
                newLabel = CreateLabel(myLayoutManager.Curve_LabelXAxis, new Vector2(topleft.x + (i - 1) * xAxisDelta, xAxisPosY - myLayoutManager.DeltaCurveLabelX), AnchorPos.BL); // x axis line scaling
                // E.g. i = 11 gives -(2 * 60 / 12) = -10, and i = 1 gives -60.
                newLabel.GetComponent<Text>().text = "-" + Mathf.RoundToInt((xAxisLines - i) * 60 / (xAxisLines - 1));
                labels.Add(newLabel);
            }
        }

        for (int y = 0; y < yAxisLines; y++)
        { // create the y labels values
            newLabel = CreateLabel(myLayoutManager.Curve_LabelYAxis, new Vector2(topleft.x - myLayoutManager.DeltaCurveLabelY, xAxisPosY + y * yAxisDelta), AnchorPos.BL); // y axis line scaling
            // currentScale is never set here, so all y labels show 0 unless it is assigned
            // elsewhere.
            newLabel.GetComponent<Text>().text = "" + Mathf.RoundToInt(y * currentScale / (yAxisLines - 1));
            labels.Add(newLabel);
        }
    }

    /// <summary>
    /// Creates a new RectTransform label from the specified position with a passed anchor
    /// </summary>
    /// <param name="orig">The original RectTransform label object to duplicate</param>
    /// <param name="pos">The position as Vector2 for the anchor</param>
    /// <param name="ap">An enumeration with anchor options to position a UI element on</param>
    /// <returns>The new label.</returns>
    private RectTransform CreateLabel(RectTransform orig, Vector2 pos, AnchorPos ap)
    {
        // Each label is a fresh copy of the template, placed under this rect with local position,
        // rotation and scale reset.
        RectTransform newLabel = Instantiate<RectTransform>(orig);
        newLabel.SetParent(myRectTransform);
        newLabel.localPosition = Vector3.zero;
        newLabel.localRotation = Quaternion.identity;
        newLabel.localScale = Vector3.one;
        switch (ap)
        {
            case AnchorPos.TL:
                newLabel.anchoredPosition = new Vector2(pos.x, -pos.y);
                break;
            case AnchorPos.TR:
                newLabel.anchoredPosition = new Vector2(myRectTransform.rect.width - pos.x, -pos.y);
                break;
            case AnchorPos.BL:
                // Bottom anchors turn a bottom-up y into a negative offset from the top, e.g.
                // height 300 and y 20 give -280.
                newLabel.anchoredPosition = new Vector2(pos.x, -myRectTransform.rect.height + pos.y);
                break;
            case AnchorPos.BR:
                newLabel.anchoredPosition = new Vector2(myRectTransform.rect.width - pos.x, -myRectTransform.rect.height + pos.y);
                break;
            default:
                break;
        }
        return newLabel;
    }

    private float ConvertWidthToPxPerUnit(float x) // converts seconds to pixel value, useful for calculating subdivision size
    {
        if (myRectTransform != null)
        {
            float conversion = (rightLineX - topleft.x) / widthDivisor;
            return x * conversion;
        }
        else
        {
            return 0;
        }
    }

    private float ConvertHeightToPxPerUnit(float y) // converts a graph magnitude to pixel value, useful for calculating subdivision size
    {
        if (myRectTransform != null)
        {
            float conversion = (YAxisTop - YAxisBottom) / heightDivisor;
            return y * conversion;
        }
        else
        {
            return 0;
        }
    }
    #endregion
}
