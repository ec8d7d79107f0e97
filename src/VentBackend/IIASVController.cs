/*
 * Declares the IASV controller's contract. start and sleep change its state, beginInspiration
 * opens a breath and the getControl_ methods read the controls for that breath. The setParam_
 * methods take limits, and the GetEnum_ methods expose the threshold tables and previous
 * treatments as sequences.
 */
using System.Collections.Generic;

namespace VentBackend {
    /// <summary>
    /// The IASV closed-loop controller: its state, its per-breath controls and its tables.
    /// </summary>
    public interface IIASVController {
        bool start();
        void sleep();
        bool beginInspiration();
        float getControl_Rate();
        float getControl_I2E();
        float getControl_Pinsp();
        float getControl_VTarget();
        bool getControl_PressureLimited();
        void setParam_Plimit(float value);
        void setParam_MinVol(float value);
        float getOutput(iasv_output id);
        short isPeepAutoAllowed(short ards, short copd, short braininj);
        IEnumerable<IASV_Threshold_CO2> GetEnum_Thresholds_CO2(float co2Shift);
        IEnumerable<IASV_Threshold_O2> GetEnum_Thresholds_O2(float o2Shift);
        IEnumerable<IASV_Treatment> GetEnum_Previous_inc();
        IEnumerable<IASV_Treatment> GetEnum_Previous_dec();
    }
}
