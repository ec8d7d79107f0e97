/*
 * Tests the trend chart and the trend cursor. Layout builds a LayoutManager whose margins, axis
 * length and current layout both of them read. Chart sizes an EmptyTrendUI, runs one frame and
 * builds axes, ticks and labels for the given parameters, which the tests check through
 * GL.vertices and cloned Text labels. Cursor wires three sliders and two sets of screen-edge
 * percentages into a TrendCursorControl. Drags then moves a pressed mouse between two edges and
 * checks the normalized, snapped and clamped slider value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Edges = TrendCursorControl.ResolutionEdges;

public class TrendTests : TestScene
{
    Slider[] sliders;

    /// <summary>
    /// A parameter with only a label and a unit; an empty label marks a parameter not shown in the
    /// trend.
    /// </summary>
    static ParamFacade P(string label, string unit) => new ParamFacade { Label = label, Unit = unit };

    /// <summary>
    /// current selects the layout, and half and right pick the trend placement. For the cursor,
    /// that placement decides which slider and which edges apply. Private fields are set through
    /// EngineHost.SetField before activation.
    /// </summary>
    static void Layout(int current, bool half = false, bool right = false)
    {
        GameObject go = Inactive("Layout");
        LayoutManager layout = go.AddComponent<LayoutManager>();
        layout.LineMaterial = new Material();
        layout.PositionCurveTopLeft_TL = new Vector2(50, 20);
        layout.PositionCurveBottomRight_BR = new Vector2(30, 10);
        layout.ExtraDrawWidth = 10;
        layout.AxisLineLength = 5;
        foreach (string t in new[] { "NameYAxis", "UnitYAxis", "UnitXAxis", "LabelXAxis", "LabelYAxis" })
            EngineHost.SetField(layout, "Curve_" + t, Make<Text>(t).transform);
        layout.i_currentLayout = current;
        EngineHost.SetField(layout, "b_trendCurveIsHalf", half);
        EngineHost.SetField(layout, "b_trendCurveIsRight", right);
        go.SetActive(true);
    }

    /// <summary>
    /// Colours go by parameter position in the list: first red, second green, third blue.
    /// </summary>
    static EmptyTrendUI Chart(float width, float height, params ParamFacade[] facades)
    {
        Layout(0);
        GameObject go = Inactive("Chart");
        EmptyTrendUI chart = go.AddComponent<EmptyTrendUI>();
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        chart.OrderedValueColors = new List<Color> { Color.red, Color.green, Color.blue };
        chart.TimeLabel = Make<Text>("Time");
        go.SetActive(true);
        EngineHost.RunFrame(0.02f);
        chart.CreateEmptyTrendUI(facades);
        return chart;
    }

    /// <summary>
    /// Instantiate names each copy after its template plus "(Clone)", which is how the labels built
    /// from a template are found.
    /// </summary>
    static Text[] Labels(EmptyTrendUI chart, string template) =>
        chart.GetComponentsInChildren<Text>().Where(t => t.name == template + "(Clone)").ToArray();

    [Fact]
    public void ChartDrawsTicksToTheRightLineAndLabelsTheMinutes()
    {
        string before = DateTime.Now.ToString("HH:mm");
        EmptyTrendUI chart = Chart(700, 300, P("Pressure", "cmH2O"), P("PEEP", "cmH2O"));
        // From the layout: axes from (50, 0) to the right line at 700 - 30 - 10 and the top at 300 - 20.
        float left = 50, span = 700 - 30 - 10 - left;

        // X ticks hang AxisLineLength (5) below the axis at y 0. With span 610 the 13 ticks fall
        // every 610 / 12 ≈ 50.83 units, from x 50 to 660.
        IEnumerable<float> xTicks = GL.vertices.Where(v => v.y == -5).Select(v => v.x);
        Assert.Equal(Enumerable.Range(0, 13).Select(i => left + i * span / 12), xTicks, (a, b) => Math.Abs(a - b) < 1e-3);
        // Y ticks end 5 left of the axis, at x 45. They sit at 0, 140 and 280, where 280 is the
        // height 300 minus the top margin 20.
        Assert.Equal(new[] { 0f, 140, 280 }, GL.vertices.Where(v => v.x == left - 5).Select(v => v.y));
        Texture texture = chart.GetComponent<RawImage>().texture;
        // Each side is the next power of two at least the chart size: 700 gives 1024 and 300 gives
        // 512.
        Assert.Equal((1024, 512), (texture.width, texture.height));

        Text[] names = Labels(chart, "NameYAxis");
        Assert.Equal(new[] { "Pressure : ---", "PEEP : ---" }, names.Select(t => t.text));
        Assert.Equal(new[] { Color.red, Color.green }, names.Select(t => t.color));
        Assert.Equal("cmH2O", Labels(chart, "UnitYAxis").Single().text);
        // Six labels run from -10 to -60. For example, -10 sits at 50 + 50 / 60 · 610 ≈ 558.33.
        Text[] minutes = Labels(chart, "LabelXAxis");
        Assert.Equal(Enumerable.Range(1, 6).Select(k => "-" + 10 * k), minutes.Select(t => t.text));
        // Minute m sits at (60 + m) / 60 of the span: the chart shows the last hour.
        Assert.All(minutes, t => Assert.Equal(left + (60 + int.Parse(t.text)) * span / 60, t.GetComponent<RectTransform>().anchoredPosition.x, 3));

        EngineHost.RunFrame(0.02f);
        // Either minute is accepted, since the clock can move on between the two readings.
        Assert.Contains(chart.TimeLabel.text, new[] { before, DateTime.Now.ToString("HH:mm") });
    }

    [Fact]
    public void RenderTextureKeepsAnExactPowerOfTwoAndIsCappedAt1024()
    {
        // The width 512 is already a power of two and is kept. The height 1500 would need 2048, so
        // it is capped at 1024 and the uvRect height becomes 1500 / 1024 ≈ 1.46.
        RawImage image = Chart(512, 1500, P("Pressure", "cmH2O")).GetComponent<RawImage>();
        Assert.Equal((512, 1024), (image.texture.width, image.texture.height));
        Assert.Equal(new Rect(0, 0, 1, 1500 / 1024f), image.uvRect);
    }

    [Fact]
    public void MixedUnitsGiveOneUnitLabelEachInTheirColours()
    {
        // A parameter not shown in this trend (empty label) between the two shown ones.
        EmptyTrendUI chart = Chart(700, 300, P("Pressure", "cmH2O"), P("", "ml"), P("Flow", "l/min"));
        Text[] units = Labels(chart, "UnitYAxis");
        // The hidden parameter still uses up green, because colours follow list position; Flow,
        // third, is blue.
        Assert.Equal(new[] { "cmH2O", "l/min" }, units.Select(t => t.text));
        Assert.Equal(new[] { Color.red, Color.blue }, units.Select(t => t.color));
        Assert.Equal(Labels(chart, "NameYAxis").Select(t => t.color), units.Select(t => t.color));
    }

    [Fact]
    public void ScrollbarInAClonedPanelScrollsToTheDropdownChoiceAndAgainLater()
    {
        Dropdown dropdown = Make<Dropdown>("TrendsDropdown");
        dropdown.options.AddRange(Enumerable.Range(0, 6).Select(i => new Dropdown.OptionData("T" + i)));
        // With six options and index 3 chosen, the expected value is 1 - 3 / (6 - 2) = 0.25.
        dropdown.value = 3;
        GameObject panel = Inactive("TrendPanel");
        GameObject bar = Inactive("Bar", panel);
        bar.AddComponent<Scrollbar>();
        bar.AddComponent<EventSensitiveScrollRect>();
        bar.SetActive(true);

        // Only the cloned panel is expected to scroll to the choice. Set back to 0, it returns to
        // 0.25 within 0.06 s, while the original panel's bar stays at 0.
        GameObject clone = UnityEngine.Object.Instantiate(panel);
        clone.SetActive(true);
        Scrollbar scroll = clone.GetComponentInChildren<Scrollbar>();
        Assert.Equal(1 - 3f / (6 - 2), scroll.value);
        scroll.value = 0;
        EngineHost.Run(0.06f);
        Assert.Equal(1 - 3f / (6 - 2), scroll.value);

        panel.SetActive(true);
        Assert.Equal(0, bar.GetComponent<Scrollbar>().value);
    }

    /// <summary>
    /// Keeps the sliders in the sliders field and sets each into the cursor field of the same name.
    /// The Wide entry is for 16:9 screens and Default is used otherwise; it sets only left and
    /// right edges.
    /// </summary>
    TrendCursorControl Cursor(int current = 0, bool half = false, bool right = false)
    {
        Layout(current, half, right);
        GameObject go = Inactive("TrendCursor");
        TrendCursorControl cursor = go.AddComponent<TrendCursorControl>();
        sliders = new[] { "sli_full", "sli_left", "sli_right" }.Select(n => Make<Slider>(n, go)).ToArray();
        foreach (Slider s in sliders) EngineHost.SetField(cursor, s.name, s);
        EngineHost.SetField(cursor, "list_resEdges", new List<Edges> { new Edges { name = "Wide", aspectRatio = new Vector2(16, 9), leftEdgePercent = 20,
            leftEdgePercentRightSide = 55, rightEdgePercent = 80, rightEdgePercentHalf = 45, rightEdgePercentRightSide = 70 },
            new Edges { name = "Default", leftEdgePercent = 10, rightEdgePercent = 70 } });
        EngineHost.SetField(cursor, "f_arrowSpeedNormal", 0.02f);
        EngineHost.SetField(cursor, "f_leftSnapRange", 0.1f);
        EngineHost.SetField(cursor, "f_rightSnapRange", 0.1f);
        go.SetActive(true);
        EngineHost.RunFrame(0.02f);
        return cursor;
    }

    // Drags to each fraction f between two edges in percent of the screen width and expects the value.
    static void Drags(Slider slider, float leftPercent, float rightPercent, params (float f, float value)[] steps)
    {
        // A fraction f maps to l + f · (r - l) pixels, with both edges taken as percentages of
        // Screen.width; y stays at 500.
        float l = Screen.width * leftPercent / 100, r = Screen.width * rightPercent / 100;
        foreach (var (f, value) in steps)
        {
            EngineHost.SetMouse(new Vector3(l + f * (r - l), 500, 0), true);
            EngineHost.RunFrame(0.02f);
            Assert.Equal(value, slider.value, 4);
        }
    }

    [Fact]
    public void CursorRaisesItsModesAndMovesItsFullSliderWithOrWithoutAListener()
    {
        List<float> raised = new List<float>();
        Action<int> mode = m => raised.Add(m);
        Action reset = () => raised.Add(-1);
        EventSystemExtension.ChangeTrendCursorMode += mode;
        EventSystemExtension.ChangeTimeScale += raised.Add;
        EventSystemExtension.ResetCurves += reset;
        TrendCursorControl cursor = Cursor();
        // In layout 0 only the full slider is shown.
        Assert.Equal(new[] { true, false, false }, sliders.Select(s => s.gameObject.activeSelf));
        Slider s = sliders[0];
        s.onValueChanged.AddListener(cursor.OnValueChanged);
        // Nothing listens to onUpdateTrendCursor yet: the move must not throw.
        EngineHost.SetKey(KeyCode.RightArrow, true);
        // One frame with RightArrow held moves the value by f_arrowSpeedNormal, 0.02.
        EngineHost.RunFrame(0.02f);
        EngineHost.SetKey(KeyCode.RightArrow, false);
        Assert.Equal(0.02f, s.value, 4);

        TrendCursorControl.onUpdateTrendCursor += raised.Add;
        // EditSlider is expected to leave the slider's value as it was.
        cursor.EditSlider(0.4f);
        Assert.Equal(0.02f, s.value, 4);
        EngineHost.RunFrame(0.02f);
        TrendCursorControl.onUpdateTrendCursor -= raised.Add;
        // The object is disabled before the listeners are removed, so events raised on disabling
        // are recorded too.
        cursor.gameObject.SetActive(false);
        EventSystemExtension.ChangeTrendCursorMode -= mode;
        EventSystemExtension.ChangeTimeScale -= raised.Add;
        EventSystemExtension.ResetCurves -= reset;

        // Every raised value is listed in order: mode numbers, time scales, cursor updates, and -1
        // for each ResetCurves.
        Assert.Equal(new[] { 0, 1, 0.4f, -1000000, 1, -1 }, raised);
    }

    [Fact]
    public void DragInTheFullLayoutNormalizesSnapsAndClampsAtTheEdges()
    {
        Cursor();
        // Between 20 % and 80 % of the width, 0.3 stays 0.3 and -0.2 clamps to 0. 0.95 is within
        // the 0.1 snap range of the right end and gives 1, 0.05 snaps to 0, and 1.2 clamps to 1.
        Drags(sliders[0], 20, 80, (0.3f, 0.3f), (-0.2f, 0), (0.95f, 1), (0.05f, 0), (1.2f, 1));
        // 1000 x 1000 is not listed: the "Default" edges apply.
        EngineHost.SetScreen(1000, 1000, false);
        Drags(sliders[0], 10, 70, (0.3f, 0.3f));
    }

    /// <summary>
    /// Builds the cursor in layout 2 and checks that only the slider at index slider is shown.
    /// </summary>
    Slider Placed(bool half, bool right, int slider)
    {
        EngineHost.Reset();
        Cursor(2, half, right);
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == slider), sliders.Select(s => s.gameObject.activeSelf));
        return sliders[slider];
    }

    [Fact]
    public void HalfLayoutPlacementsDragOnTheirOwnSliderAndEdges()
    {
        // The half placement uses sli_left, between leftEdgePercent 20 and rightEdgePercentHalf
        // 45. The right placement uses sli_right, between leftEdgePercentRightSide 55 and
        // rightEdgePercentRightSide 70.
        Drags(Placed(true, false, 1), 20, 45, (0.3f, 0.3f), (0.95f, 1), (0.05f, 0), (1.2f, 1));
        Drags(Placed(false, true, 2), 55, 70, (0.3f, 0.3f), (-0.2f, 0));
        // A full-size curve on the left reaches 1 only past the full layout's right edge.
        Drags(Placed(false, false, 0), 20, 70, (0.3f, 0.3f));
        // At 75 % the value stays at 0.3, left from the previous drag; at 82 % it becomes 1.
        Drags(sliders[0], 70, 80, (0.5f, 0.3f), (1.2f, 1));
    }
}
