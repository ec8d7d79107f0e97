using UnityEngine;

/// <summary>
/// The current screen layout and the layout values the trend chart and trend cursor read.
/// </summary>
public class LayoutManager : MonoBehaviour
{
	#region Params
	public Material LineMaterial;

	/// <summary>Offsets of the curve area: top left from the top left corner, bottom right from the bottom right.</summary>
	public Vector2 PositionCurveTopLeft_TL;
	public Vector2 PositionCurveBottomRight_BR;
	public Vector2 PositionCurveName_TL;
	public Vector2 PositionCurveUnitY_TL;
	public Vector2 PositionCurveUnitX_BR;
	public float DeltaCurveLabelX;
	public float DeltaCurveLabelY;
	public float ExtraDrawWidth;
	public float ExtraDrawHeight;
	public float AxisLineLength;

	/// <summary>Label templates the chart copies.</summary>
	public RectTransform Curve_NameYAxis;
	public RectTransform Curve_UnitYAxis;
	public RectTransform Curve_UnitXAxis;
	public RectTransform Curve_LabelXAxis;
	public RectTransform Curve_LabelYAxis;

	/// <summary>The current layout; 2 is the half layout.</summary>
	public int i_currentLayout;

	[SerializeField]
	bool b_trendCurveIsHalf;
	[SerializeField]
	bool b_trendCurveIsRight;
	#endregion

	#region Methods
	/// <summary>
	/// { the trend curve is half size, the trend curve is on the right }.
	/// </summary>
	public bool[] GetHalfCurvesPositions()
	{
		return new bool[] { b_trendCurveIsHalf, b_trendCurveIsRight };
	}
	#endregion
}
