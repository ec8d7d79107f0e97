using UnityEngine;
using VentBackend;
using Xunit;

public class VentilationTests : TestScene
{
    [Fact]
    public void RunningVentilatorBreathesThePatientModel()
    {
        VentilatorLogic logic = Ventilator();
        EngineHost.Run(9f);
        float[] breath = logic.parameterLogic.LastBreathModel;
        Assert.True(breath[(int)mdl_outNum_full_set.MDL_O_VT] > 100, "VT " + breath[(int)mdl_outNum_full_set.MDL_O_VT]);
        Assert.Equal(20f, breath[(int)mdl_outNum_full_set.MDL_O_PMAX], 1);
    }
}
