/*
 * Bridges a native ventilation-model library and the managed simulator by implementing the
 * ventilator-parameter, patient-model and IASV-controller interfaces over one set of shared
 * buffers. On construction the native model is initialized, scenarios are loaded and scenario 0 is
 * run once so that startup defaults exist. Per sample, Interval drives the native RC model with
 * pressure or flow, feeds the resulting flow to a CO2 simulator, writes curve data to the data
 * sink and advances the sample clock. Per breath, beginInspiration post-processes the previous
 * model output, sends it to the sink, calls the full model again and pushes any autoset values it
 * requests. The IASV side keeps a small idle/starting/running state and reuses the same PEEP, FiO2
 * and sample time that the breath path stores.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine; 

using CALL_TYPE = System.Runtime.InteropServices.CallingConvention;

namespace VentBackend {
    /// <summary>
    /// All three interfaces work on one native model session, so m_out_model, m_out_iasv and
    /// m_smp_time are read and written from every region below.
    /// </summary>
    public class QuasavelAPI: IVentilatorParameters, IPatientModel, IIASVController {
        /* Type definitions from DLL */
        // Declare this only in order to know that API returns a negative value if calcualtion failure
        // In order to avoid ambiguity with -1 as a valid value, it's suggested to use more negative
        // NEGATIVE_INVALID as the symbolic expression of invalid calculation.
        const float NEGATIVE_INVALID = -1000000;

        /*---------------------------- declaration of APIs ---------------------------*/
        [DllImport("QuasavelLibrary", EntryPoint = "initModel", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short initModel(StringBuilder s_param);

        /// <summary>
        /// Every import binds an explicit native entry name with the Cdecl convention; short
        /// parameters carry 0/1 flags, as setManualMode shows, and short returns carry status or
        /// count values.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "reInitModel", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void reInitModel();

        [DllImport("QuasavelLibrary", EntryPoint = "addScenario", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short addScenario(StringBuilder s_scen);

        [DllImport("QuasavelLibrary", EntryPoint = "setScenario", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short setScenario(int i);

        [DllImport("QuasavelLibrary", EntryPoint = "getScenarioNum", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern int getScenarioNum();

        /// <summary>
        /// Writes into a caller-owned byte buffer; _printScenarioNames pins a 1,024,000-byte array
        /// for it and parses the result as newline-separated text ending at a zero byte.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "printScenarioNames", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern unsafe void printScenarioNames(byte* out_snms);

        [DllImport("QuasavelLibrary", EntryPoint = "getScenarioTime", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getScenarioTime();

        [DllImport("QuasavelLibrary", EntryPoint = "getCurrentScenarioDuration", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getCurrentScenarioDuration();

        /// <summary>
        /// Together with vml_to_vpkg, converts a volume for a given scenario index; callers pass a
        /// tidal volume in ml to vml_to_vpkg before handing it to callModel.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "vpkg_to_vml", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float vpkg_to_vml(float vpkg, short n_sce);

        [DllImport("QuasavelLibrary", EntryPoint = "vml_to_vpkg", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float vml_to_vpkg(float vml, short n_sce);

        [DllImport("QuasavelLibrary", EntryPoint = "getChapterCount", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern int getChapterCount();

        [DllImport("QuasavelLibrary", EntryPoint = "getChapterNum", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern int getChapterNum();

        [DllImport("QuasavelLibrary", EntryPoint = "getManualMode", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short getManualMode();

        [DllImport("QuasavelLibrary", EntryPoint = "setChapter", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void setChapter(short i);

        [DllImport("QuasavelLibrary", EntryPoint = "setManualMode", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void setManualMode(short en);

        /// <summary>
        /// Results are written into out_IASV, which is m_out_iasv with 30 slots; the IntPtr return
        /// value is not read by the code here.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "callIASV", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern IntPtr callIASV(float p_mv, float p_max, float peep, float fio2, float time, float time_until_in_sbt_range, short iasv_mv_en, short iasv_peep_en, short iasv_o2_en, float co2_shift, float o2_shift, float[] out_IASV);

        [DllImport("QuasavelLibrary", EntryPoint = "updateSBT", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void updateSBT(float[] sbt_settings);

        [DllImport("QuasavelLibrary", EntryPoint = "getSBTInfos", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void getSBTInfos(float[] out_data);

        [DllImport("QuasavelLibrary", EntryPoint = "setIntelliMode", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void setIntelliMode(short ards, short copd, short braininj, short autoRecruit, float minPEEP, float maxPEEP);

        [DllImport("QuasavelLibrary", EntryPoint = "getStandardASVParam", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void getStandardASVParam(ref float out_pmv, ref float out_pinsp, ref float out_rr, ref float out_ie);

        [DllImport("QuasavelLibrary", EntryPoint = "getASVParam", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void getASVParam(float pmv, ref float out_pinsp, ref float out_rr, ref float out_ie);

        [DllImport("QuasavelLibrary", EntryPoint = "getSBTSettings", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void getSBTSettings(float[] out_data);

        [DllImport("QuasavelLibrary", EntryPoint = "setO2CtrLowerFiO2Limit", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void setO2CtrLowerFiO2Limit(float val);

        [DllImport("QuasavelLibrary", EntryPoint = "getO2CtrLowerFiO2Limit", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getO2CtrLowerFiO2Limit();

        [DllImport("QuasavelLibrary", EntryPoint = "isPEEPAutoAllowed", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short isPEEPAutoAllowed(short ards, short copd, short braininj);

        /// <summary>
        /// Each itt_ call fills the ref fields for entry ix and returns a count; IIASVEnumerator
        /// uses that count both to size and to stop its iteration.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "itt_CO2threasholds", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short itt_CO2threasholds(int ix, float co2Shift, ref float ppeak, ref float high, ref float low);

        [DllImport("QuasavelLibrary", EntryPoint = "itt_O2threasholds", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short itt_O2threasholds(int ix, float o2shift, ref float peep, ref float high, ref float low, ref float veryLow);

        [DllImport("QuasavelLibrary", EntryPoint = "itt_PEFIOS_inc", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short itt_PEFIOS_inc(int ix, ref float peep, ref float fio2);

        [DllImport("QuasavelLibrary", EntryPoint = "itt_PEFIOS_dec", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short itt_PEFIOS_dec(int ix, ref float peep, ref float fio2);

        /// <summary>
        /// Fills out_mdloutput (m_out_model, 88 floats) and out_autoSet (m_out_autoSet,
        /// MDL_AUTO_SET_NUM slots); the float return is not read by the code here.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "callModel", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float callModel(float rate, float vt, float pinsp, float fio2, float peep, float i_to_e, float time, float[] out_mdloutput, float[] out_autoSet);

        [DllImport("QuasavelLibrary", EntryPoint = "getASpontRateIfPatientIsSpont", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getASpontRateIfPatientIsSpont();

        [DllImport("QuasavelLibrary", EntryPoint = "getLastModelOut", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void getLastModelOut(float[] out_res);

        [DllImport("QuasavelLibrary", EntryPoint = "modifyParameter", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short modifyParameter(float val, StringBuilder id);

        [DllImport("QuasavelLibrary", EntryPoint = "modifyInitialParameter", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short modifyInitialParameter(float val, StringBuilder id);

        [DllImport("QuasavelLibrary", EntryPoint = "getParameterValue", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getParameterValue(StringBuilder id);

        [DllImport("QuasavelLibrary", EntryPoint = "setRCsampleTime", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void setRCsampleTime(float dt);

        [DllImport("QuasavelLibrary", EntryPoint = "getRCsampleTime", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern float getRCsampleTime();

        /// <summary>
        /// Interval passes single floats by ref with N = 1, so each call advances the RC model by
        /// one sample and overwrites the five ref outputs in place.
        /// </summary>
        [DllImport("QuasavelLibrary", EntryPoint = "callRCmodel", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern short callRCmodel(
            ref float time,
            ref float data,
            int N,
            short state,
            short manuever,
            ref float out_flow,
            ref float out_volume,
            ref float out_p_eso,
            ref float out_p_aw,
            ref float out_p_tp
            );

        [DllImport("QuasavelLibrary", EntryPoint = "resetRC", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void resetRC();

        [DllImport("QuasavelLibrary", EntryPoint = "rcModelCurveReset", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void rcModelCurveReset();

        [DllImport("QuasavelLibrary", EntryPoint = "rcModelCurveInit", CallingConvention = CALL_TYPE.Cdecl)]
        private static extern void rcModelCurveInit();

        /*---------------------------- QuasavelAPI class methods and other stuffs ----------*/

        float m_param_Peep = 5;
        /// <summary>
        /// Pressure limit passed to callIASV and copied into IASV_O_PINSP_LIMIT after each IASV
        /// step; setParam_Plimit replaces it.
        /// </summary>
        float m_param_Pasvlimit = 50;
        float m_param_I2E = 0.5f;
        /// <summary>
        /// Stored as a fraction: beginInspiration divides the percent it receives by 100, so 30
        /// becomes 0.3.
        /// </summary>
        float m_param_FiO2 = 0.3f;

        /// <summary>
        /// Percent of minute volume for callIASV; setParam_MinVol replaces it.
        /// </summary>
        float m_param_percentMinVol = 100f;
        float m_param_time_until_in_sbt_range = 0;

        /// <summary>
        /// These 0/1 shorts enable the minute-volume, PEEP and oxygen parts of callIASV.
        /// </summary>
        short m_param_iasv_mv_en = 1;
        short m_param_iasv_peep_en = 1;
        short m_param_iasv_o2_en = 1;
        float m_param_co2_shift = 0;
        float m_param_o2_shift = 0;

        /// <summary>
        /// Static, so this flag and m_ScenarioCount are shared by every instance in the process
        /// rather than held per object.
        /// </summary>
        private static bool Dll_Initialized = false;
        private static int m_ScenarioCount = 0;

        /// <summary>
        /// Set either by the height and gender setters or from the model defaults in
        /// setStartupParameters; getIBW reads both.
        /// </summary>
        float m_height_cm;
        int m_gender;

        /// <summary>
        /// Seconds per sample; the constructor replaces it, so 20 ms becomes 0.02 s, and the same
        /// step drives m_smp_time, the CO2 simulator and the native RC sample time.
        /// </summary>
        float m_smp_interval = 0.02f;
        /// <summary>
        /// m_smp_time is the model clock: Interval adds one interval per sample and scenario
        /// selection resets it to 0.
        /// </summary>
        float m_smp_time;
        /// <summary>
        /// These are written by ref inside callRCmodel and zeroed by the pressure-inflation and
        /// volume-reset flags in Interval.
        /// </summary>
        float m_smp_paw;
        float m_smp_ptp;
        float m_smp_flow;
        float m_smp_peso;
        float m_smp_pCO2;
        float m_smp_fCO2;
        float m_smp_vol;

        /// <summary>
        /// False means the next pressure-inflation sample zeroes the sample values; Interval sets
        /// it after zeroing and a PV maneuver sample clears it again.
        /// </summary>
        bool resetRCPVInflating;

        /// <summary>
        /// Receives per-sample curve data from Interval and per-breath data from
        /// updatePerBreathValues; it is dereferenced without a null check.
        /// </summary>
        IVentilatorParameterDataSink m_dataSink;
        /// <summary>
        /// Optional; the autoset methods do nothing while it is null, and initAutoset assigns it.
        /// </summary>
        IPatientModelAutoset m_autoSet;
        CO2Simulator m_CO2Simulator;

        bool m_started;
        /// <summary>
        /// Starts at -1 in the constructor so that _selectScenario(0) sees a different number and
        /// runs the initial model call.
        /// </summary>
        int m_ScenarioNumber;
        /// <summary>
        /// Slots hold NEGATIVE_INVALID until the model writes a request; setModeParametersAutoset
        /// re-invalidates them after pushing values so each request is applied once.
        /// </summary>
        float[] m_out_autoSet;
        float[] m_out_model;
        float[] m_out_iasv;

        /// <summary>
        /// Scenario text assets supplied to the constructor; loadScenarios and _AddCustomScenario
        /// re-send all of them to the native library.
        /// </summary>
        List<TextAsset> m_scenarioFiles = new List<TextAsset>();
        /// <summary>
        /// Cached result of the last scenario-name parse, returned by
        /// IPatientModel.printScenarioNames without a native call.
        /// </summary>
        List<string> m_scenarioNames = new List<string>();

        /// <summary>
        /// idle means IASV is off, starting means the next IASV breath loads standard ASV
        /// parameters, and running means each breath calls callIASV.
        /// </summary>
        private enum IASV_State
        {
            idle = 0,
            starting = 1,
            running = 2
        }

        IASV_State m_iasv_state = IASV_State.idle;

        /// <summary>
        /// Step order matters: the output arrays must exist before _selectScenario writes them, and
        /// the native model must be initialized before scenarios or the RC sample time are set.
        /// </summary>
        public QuasavelAPI(int sampleTime_ms, IVentilatorParameterDataSink dataSink, List<TextAsset> scenarios)
        {
            m_smp_interval = sampleTime_ms / 1000f;
            m_CO2Simulator = new CO2Simulator(m_smp_interval);
            m_dataSink = dataSink;

            m_out_autoSet = new float[(int)mdl_auto_set.MDL_AUTO_SET_NUM];
            // Indices from mdl_outNum_full_set address this array directly, so any such index of
            // 88 or more throws IndexOutOfRangeException when read.
            m_out_model = new float[88];
            m_out_iasv = new float[30];
            // Until IASV produces values, every IASV getter returns NEGATIVE_INVALID and
            // getControl_PressureLimited returns false.
            invalidateValues(m_out_iasv);

            // With the static flag false, initialization runs here; _initModel throws
            // QuasavelAPIException when the native init reports less than 1.
            if (!Dll_Initialized) {
                _initModel();
                // Scenarios from the init file are counted first; the supplied assets are loaded
                // only when that count is below 1.
                m_ScenarioCount = getScenarioNum(); // load calculation model scenario of the init
                if (m_ScenarioCount < 1) {
                    if (scenarios != null) {
                        m_scenarioFiles = scenarios;
                        m_ScenarioCount = loadScenarios();
                    } else {
                        // With null scenarios, the count keeps the value from getScenarioNum and
                        // no names are cached.
                        Debug.LogError("scenarios are null");
                    }
                }
            }

            // Keeps the native RC step equal to the interval that Interval adds to m_smp_time.
            setRCsampleTime(m_smp_interval);// this is interesting to synchronize the model update interval

            m_ScenarioNumber = -1;

            // Runs the model once for scenario 0 with fixed settings so the default height and
            // gender exist before any breath.
            _selectScenario(0);
        }


        
        /// <summary>
        /// Reads a slot of the last model output, including any in-place changes made by
        /// updatePerBreathValues or setPEEP.
        /// </summary>
        private float _getMonitoringValue(mdl_outNum_full_set index)
        {
            return m_out_model[(int)index];
        }

        #region IVentilatorParameters

        float IVentilatorParameters.getMonitoringValue(mdl_outNum_full_set index)
        {
            return m_out_model[(int)index];
        }

        float IVentilatorParameters.getPpeak()
        {
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_PMAX);
        }

        float IVentilatorParameters.getResistance()
        {
            // MDL_O_R_INSP or MDL_O_R
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_R_INSP);
        }

        float IVentilatorParameters.getCompliance()
        {
            // MDL_O_C or MDL_O_C_LIN_MIX or MDL_O_C_LIN;
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_C);
        }

        /// <summary>
        /// Inspired, expired and last expired volume all read the same MDL_O_VT slot.
        /// </summary>
        float IVentilatorParameters.getMeasured_Vti()
        {
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_VT);
        }

        float IVentilatorParameters.getMeasured_Vte()
        {
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_VT);
        }

        float IVentilatorParameters.getLast_Vte()
        {
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_VT);
        }

        /// <summary>
        /// Tidal volume divided by the inspiratory transpulmonary pressure, e.g. 500 / 10 gives 50;
        /// zero, negative or NEGATIVE_INVALID pressure returns 0 instead of dividing.
        /// </summary>
        float IVentilatorParameters.getMeasured_VPRatio()
        {
            float P_tp_i = _getMonitoringValue(mdl_outNum_full_set.MDL_O_P_TP_I);
            if (P_tp_i > 0) {
                return _getMonitoringValue(mdl_outNum_full_set.MDL_O_VT) / P_tp_i;
            }

            return 0;
        }

        float IVentilatorParameters.getMeasured_RCExp()
        {
            return _getMonitoringValue(mdl_outNum_full_set.MDL_O_RC_EXP);
        }

        /// <summary>
        /// Converts ml/s to L/min: 500 ml/s times 60 divided by 1000 gives 30 L/min.
        /// </summary>
        float IVentilatorParameters.getFlow()
        {
            return m_smp_flow * 60.0f / 1000.0f;// L/min
        }

        float IVentilatorParameters.getFlow_ml_per_sec()
        {
            return m_smp_flow;// ml/sec
        }

        float IVentilatorParameters.getPaw()
        {
            return m_smp_paw;
        }

        float IVentilatorParameters.getVolume()
        {
            return m_smp_vol;
        }

        float IVentilatorParameters.getPCO2()
        {
            return m_smp_pCO2;
        }

        float IVentilatorParameters.getFCO2()
        {
            return m_smp_fCO2;
        }

        /// <summary>
        /// Runs once per sample: it picks the RC state and maneuver from flag bits, advances the
        /// native RC model, updates CO2, writes curve data and then advances the clock.
        /// </summary>
        void IVentilatorParameters.Interval(uint flags, float pressure, float flow)
        {
            // Bit 12 or bit 13 selects inspiration; any other combination is expiration.
            rcmdl_state_id state_id = ((flags & ((1 << 13) + (1 << 12)/*inspiration*/)) != 0) ? rcmdl_state_id.RCMDL_INSPIRATION : rcmdl_state_id.RCMDL_EXPIRATION;
            rcmdl_maneuver_id maneuver_id = rcmdl_maneuver_id.RCMDL_PCV;

            // Maneuver priority is bit 15, then 17, then 18, then bits 26 and 12 together; with
            // none of them the default PCV stays.
            if ((flags & ((uint)1 << 15)/*PV_MANEUVER*/) == ((uint)1 << 15)) {

                // A PV maneuver clears resetRCPVInflating, so the next pressure-inflation sample
                // zeroes the sample values.
                resetRCPVInflating = false;
                maneuver_id = rcmdl_maneuver_id.RCMDL_PV_MANEUVER;

            } else if ((flags & ((uint)1 << 17)/*inhold*/) != 0) {

                maneuver_id = rcmdl_maneuver_id.RCMDL_INSP_HOLD;

            } else if ((flags & ((uint)1 << 18)/*exhold*/) != 0) {

                maneuver_id = rcmdl_maneuver_id.RCMDL_EXP_HOLD;

            } else if ((flags & (((uint)1 << 26) + ((uint)1 << 12))) == (((uint)1 << 26) + ((uint)1 << 12))) {

                maneuver_id = rcmdl_maneuver_id.RCMDL_VCV;

            }

            // Bit 5 overrides the maneuver chosen above; only the first such sample after a PV
            // maneuver zeroes the values.
            if ((flags & ((uint)1 << 5)/*PRESS_INF*/) == ((uint)1 << 5)) {

                maneuver_id = rcmdl_maneuver_id.RCMDL_PV_MANEUVER;

                // The values are zeroed on the first pressure-inflation sample after a PV maneuver;
                // setting the flag keeps the later samples of that inflation from being zeroed.
                if (!resetRCPVInflating) {
                    m_smp_flow = m_smp_vol = m_smp_peso = m_smp_paw = m_smp_ptp = 0f;
                    resetRCPVInflating = true;
                }
            }

            // Bit 16 also forces PV maneuver but zeroes the values on every sample it is set.
            if ((flags & ((uint)1 << 16)/*VOL_RESET*/) == ((uint)1 << 16)) {

                maneuver_id = rcmdl_maneuver_id.RCMDL_PV_MANEUVER;

                m_smp_flow = m_smp_vol = m_smp_peso = m_smp_paw = m_smp_ptp = 0f;
            }

            // With both bits 26 and 12 set the model is driven by flow, otherwise by pressure;
            // e.g. flags with only bit 12 set give inspiration under PCV driven by pressure.
            if ((flags & (((uint)1 << 26) + ((uint)1 << 12))) == (((uint)1 << 26) + ((uint)1 << 12))) {
                callRCmodel(ref m_smp_time, ref flow, 1, (short)state_id, (short)maneuver_id, ref m_smp_flow, ref m_smp_vol, ref m_smp_peso, ref m_smp_paw, ref m_smp_ptp);
            } else {
                callRCmodel(ref m_smp_time, ref pressure, 1, (short)state_id, (short)maneuver_id, ref m_smp_flow, ref m_smp_vol, ref m_smp_peso, ref m_smp_paw, ref m_smp_ptp);
            }

            // The CO2 simulator takes the flow just computed, so it must run after callRCmodel.
            m_CO2Simulator.update(m_smp_flow, out m_smp_pCO2, out m_smp_fCO2);

            // Flow goes to the sink in L/min while m_smp_flow stays in ml/s.
            m_dataSink.writeCurveData(flags, m_smp_paw, m_smp_peso, m_smp_ptp, m_smp_flow * 60.0f / 1000.0f, m_smp_vol, m_smp_pCO2, m_smp_fCO2);

            // Advanced after the sink write, so the time passed to callRCmodel is the start of
            // this sample.
            m_smp_time += m_smp_interval;
        }

        /// <summary>
        /// Writes straight into the output buffer; updatePerBreathValues later replaces this slot
        /// with m_param_Peep.
        /// </summary>
        void IVentilatorParameters.setPEEP(float value)
        {
            m_out_model[(int)mdl_outNum_full_set.MDL_O_P_EXP] = value;
        }

        #endregion

        #region IPatientModel

        /// <summary>
        /// Parameter ids cross to the native library as StringBuilder text.
        /// </summary>
        float IPatientModel.GetCustomModeSettingFloat(string value)
        {
            StringBuilder sb = new StringBuilder(value);
            return getParameterValue(sb);
        }

        /// <summary>
        /// Returns the value read back from the model after the change rather than fVal; the status
        /// returned by modifyParameter is ignored.
        /// </summary>
        float IPatientModel.CustomModeSettingsFloat(string value, float fVal)
        {
            StringBuilder sb = new StringBuilder(value);
            modifyParameter(fVal, sb);
            return getParameterValue(sb);
        }

        /// <summary>
        /// Same read-back as above, applied to the model's initial parameter set.
        /// </summary>
        float IPatientModel.modifyInitialParameter(string id, float fval)
        {
            StringBuilder sb = new StringBuilder(id);
            modifyInitialParameter(fval, sb);
            return getParameterValue(sb);
        }


        /// <summary>
        /// The current value always changes; the initial value changes too only in standby.
        /// </summary>
        private void _modifyParameter(StringBuilder id, float value, bool inStandby) {
            modifyParameter(value, id);
            if (inStandby) {
                modifyInitialParameter(value, id);
            }
        }


        void IPatientModel.setHeight_cm(float height_cm, bool inStandby)
        {
            m_height_cm = height_cm;

            _modifyParameter(sbHeightId, m_height_cm, inStandby);
        }

        /// <summary>
        /// 70 inches times 2.54 gives 177.8 cm, which is what the model receives.
        /// </summary>
        void IPatientModel.setHeight_inch(float height_inch, bool inStandby)
        {
            m_height_cm = height_inch * 2.540f;

            _modifyParameter(sbHeightId, m_height_cm, inStandby);
        }

        void IPatientModel.setGender(int gender, bool inStandby)
        {
            m_gender = gender;

            _modifyParameter(sbGenderId, gender, inStandby);
        }

        /// <summary>
        /// Shared static builders hold fixed ids, so repeated height and gender updates reuse the
        /// same objects.
        /// </summary>
        private static StringBuilder sbHeightId = new StringBuilder("height");
        private static StringBuilder sbGenderId = new StringBuilder("gender");

        /// <summary>
        /// Piecewise ideal body weight by height. For example, 50 cm gives 5.5, 100 cm gives 15.4,
        /// and 170 cm gives 66.3 for gender 0 or 61.8 otherwise. Gender only matters above 128 cm.
        /// </summary>
        float IPatientModel.calculateIBW(int gender, float height_cm)
        {
            // At exactly 70 cm the first branch gives 8.0 and at exactly 128 cm the second gives
            // about 27.81; a NaN height fails every comparison and returns 0.
            int y70cm = 70;
            float M0 = 0F;

            //fmlaCalculoPesoIdeal= (IF(alturaAttr <= 70; 0.125*alturaAttr - 0.75)
            //    +(IF((alturaAttr > 70) && (alturaAttr <= 128); ((0.0037 * Math.pow(alturaAttr,2)) - (0.4018 * alturaAttr) + 18.62))
            //            + IF((gender == 0) && (alturaAttr > 128); (0.9079 * alturaAttr -88.022))
            //            + IF((gender != 0) && (alturaAttr > 128); (0.9049 * alturaAttr -92.006))))
            if (height_cm <= y70cm) {
                M0 = 0.125f * height_cm - 0.75f;
            } else if ((height_cm > y70cm) && (height_cm <= 128f)) {
                M0 = (0.0037f * height_cm * height_cm - 0.4018f * height_cm + 18.62f);
            } else if ((gender == 0) && (height_cm > 128f)) {
                M0 = (0.9079f * height_cm - 88.022f);
            } else if ((gender != 0) && (height_cm > 128f)) {
                M0 = (0.9049f * height_cm - 92.006f);
            }

            return M0;
        }

        /// <summary>
        /// Uses the stored gender and height, which may come from setters or from scenario
        /// defaults.
        /// </summary>
        float IPatientModel.getIBW()
        {
            return ((IPatientModel)this).calculateIBW(m_gender, m_height_cm);
        }

        int IPatientModel.getNumberOfScenarios()
        {
            return m_ScenarioCount;
        }

        int IPatientModel.getCurrentScenario()
        {
            return m_ScenarioNumber;
        }

        int IPatientModel.getCurrentChapter()
        {
            // Chapter number and count come straight from the native library and are not cached.
            return getChapterNum();
        }

        int IPatientModel.getChapterCount()
        {
            return getChapterCount();
        }

        /// <summary>
        /// Reads defaults from m_out_model, so it is useful only after a callModel has filled that
        /// buffer, as scenario selection does before calling it.
        /// </summary>
        private void setStartupParameters()
        {
            m_height_cm = m_out_model[(int)mdl_outNum_full_set.MDL_O_DEF1_HEIGHT];
            m_gender = (int)m_out_model[(int)mdl_outNum_full_set.MDL_O_DEF1_GENDER];

            if (m_autoSet != null) {
                m_autoSet.setStartupParameters(m_gender, m_height_cm, m_out_model[(int)mdl_outNum_full_set.MDL_O_MVSP]);
            }
        }

        /// <summary>
        /// Pushes the model's autoset requests to the UI parameters between beginUpdate and
        /// endUpdate; the finally block makes endUpdate run even if a setter throws.
        /// </summary>
        private void setModeParametersAutoset()
        {
            if (m_autoSet != null) {
                m_autoSet.beginUpdate();
                try {
                    float val;
                    val = m_out_autoSet[(int)mdl_auto_set.MDL_MV_RESET];
                    // NEGATIVE_INVALID fails every test here, so a slot the model did not write
                    // pushes nothing.
                    if (val > 0) {
                        m_autoSet.setVentilationParameter("Percent_MinVol", val);
                    }
                    val = m_out_autoSet[(int)mdl_auto_set.MDL_PEEP_RESET];
                    // PEEP accepts 0, while minute volume and oxygen need a value above 0.
                    if (val >= 0) {
                        m_autoSet.setVentilationParameter("PEEP", val);
                    }
                    val = m_out_autoSet[(int)mdl_auto_set.MDL_FIO2_RESET];
                    if (val > 0) {
                        // FiO2 comes as a fraction and goes out as percent: 0.4 becomes 40.
                        m_autoSet.setVentilationParameter("Oxygen", 100*val);
                    }

                    EventSystemExtension.TriggerParamRefresh();
                }
                finally {
                    m_autoSet.endUpdate();
                }

                // Clearing after the push means the same request is not re-sent on the next breath
                // unless the model writes it again.
                invalidateValues(m_out_autoSet);
            }
        }

        /// <summary>
        /// Does nothing when the requested scenario is already selected; otherwise it resets the
        /// clock and runs one model call at rate 15, 600 ml converted per scenario, Pinsp 7, FiO2
        /// 0.3, PEEP 5 and I:E 1.
        /// </summary>
        private void _selectScenario(int scenarioNum)
        {
            if (m_ScenarioNumber != scenarioNum) {

                // Cleared first so that only requests from the call below reach later autoset
                // handling.
                invalidateValues(m_out_autoSet);

                m_ScenarioNumber = scenarioNum;
                m_smp_time = 0;
                float t_rate = 15;
                float t_vt = 600;//mli
                float t_pinsp = 7;
                float t_fio2 = 0.3f;
                float t_peep = 5;
                float t_ie = 1;


                setScenario(scenarioNum);
                callModel(
                    t_rate,
                    vml_to_vpkg(t_vt, (short)m_ScenarioNumber),
                    t_pinsp,
                    t_fio2,
                    t_peep,
                    t_ie,
                    m_smp_time,
                    m_out_model,
                    m_out_autoSet
                );

                setStartupParameters();

                // Only running compares greater than starting, so a running IASV goes back to
                // starting and reloads standard parameters on its next breath.
                if (m_iasv_state > IASV_State.starting) {
                    m_iasv_state = IASV_State.starting;
                }
            }
        }

        /// <summary>
        /// Always reloads, with no equality check, and picks the last scenario index, e.g. a count
        /// of 5 selects index 4; AddCustomScenario sets that count.
        /// </summary>
        public void SelectCustomScenario()
        {
            invalidateValues(m_out_autoSet);

            m_ScenarioNumber = m_ScenarioCount-1;
            m_smp_time = 0;
            float t_rate = 15;
            float t_vt = 600;//mli
            float t_pinsp = 7;
            float t_fio2 = 0.3f;
            float t_peep = 5;
            float t_ie = 1;


            setScenario(m_ScenarioNumber);
            callModel(
                t_rate,
                vml_to_vpkg(t_vt, (short)m_ScenarioNumber),
                t_pinsp,
                t_fio2,
                t_peep,
                t_ie,
                m_smp_time,
                m_out_model,
                m_out_autoSet
            );

            setStartupParameters();

            if (m_iasv_state > IASV_State.starting) {
                m_iasv_state = IASV_State.starting;
            }
        }

        void IPatientModel.selectScenario(int scenarioNum)
        {
            _selectScenario(scenarioNum);
        }

        void IPatientModel.selectChapter(int chapterNum)
        {
            // Narrows to short for the native call, then raises the chapter-change event.
            setChapter((short)chapterNum);
            EventSystemExtension.TriggerChangeChapter();
        }

        float IPatientModel.getScenarioTime()
        {
            return getScenarioTime();
        }

        float IPatientModel.getCurrentScenarioDuration()
        {
            return getCurrentScenarioDuration();
        }

        /// <summary>
        /// Parses native scenario names: byte 10 ends a name, which is trimmed and added even if
        /// empty, and byte 0 ends the text, adding any non-empty remainder; each byte maps to one
        /// char, so "A\nB\0" gives A and B.
        /// </summary>
        private unsafe List<string> _printScenarioNames()
        {
            List<string> tmp = new List<string>();
            //verify this lenght should be higher than number of words to read
            int lenght = 1024000;

            byte[] s = new byte[lenght];
            // A zero in the first byte means an empty list if the native call writes nothing.
            s[0] = 0;
            string s_tmp;
            fixed (byte* s_snms = s) {
                printScenarioNames(s_snms);
            }

            s_tmp = "";
            for (int i = 0; i < lenght; ++i) {
                if (s[i] == 0) {
                    if (s_tmp.Length > 0) {
                        tmp.Add(s_tmp);
                    }
                    break;
                } else if (s[i] == 10) {
                    tmp.Add(s_tmp.Trim());
                    s_tmp = "";
                } else {
                    s_tmp += ((char)s[i]) ;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Returns the list cached by the last scenario load, not a fresh native read.
        /// </summary>
        List<string> IPatientModel.printScenarioNames()
        {
            return m_scenarioNames;
        }

        void IPatientModel.setManualChapterProgression(bool manualProgression)
        {
            setManualMode(manualProgression ? (short)1 : (short)0);
        }

        /// <summary>
        /// Startup defaults are sent again at once so the new autoset target gets height, gender
        /// and minute volume.
        /// </summary>
        void IPatientModel.initAutoset(IPatientModelAutoset autoSet)
        {
            m_autoSet = autoSet;
            setStartupParameters();
        }

        /// <summary>
        /// Post-processes and publishes the previous breath's output first, then runs the model for
        /// this breath and pushes any autoset requests.
        /// </summary>
        int IPatientModel.beginInspiration(TriggerType trigger, bool VolumeControlled, float Rate, float Peep, float Pinsp_or_Vt, float FiO2, float I2E)
        {
            updatePerBreathValues(trigger);

            float pinsp = 0;
            float vt = 0;

            // Only one of Vt and Pinsp reaches the model; the other stays 0.
            if (VolumeControlled) {
                
                vt = vml_to_vpkg(Pinsp_or_Vt, (short)m_ScenarioNumber);

            } else {

                pinsp = Pinsp_or_Vt;

                if (pinsp <= 0) {
                    // Pressure control sends at least 0.01, so a zero or negative setting does not
                    // reach the model.
                    pinsp = 0.01f;
                }
            }

            m_param_Peep = Peep;
            m_param_FiO2 = FiO2 / 100.0f;
            m_param_I2E = I2E;

            callModel(
                   Rate,
                   vt,
                   pinsp,
                   m_param_FiO2,
                   m_param_Peep,
                   m_param_I2E,
                   m_smp_time,
                   m_out_model,
                   m_out_autoSet
            );

            setModeParametersAutoset();

            // Returns 60000 divided by the model value, e.g. 15 gives 4000; values below 0.01,
            // including NEGATIVE_INVALID, return 0.
            float TOTCYC = m_out_model[(int)mdl_outNum_full_set.MDL_O_TOTCYCL];
            if (TOTCYC >= 0.01f) {
                return (int)(60000 / TOTCYC);
            }
            return 0;
        }

        int IPatientModel.pollSpontaneousRate()
        {
            // Same conversion as in beginInspiration: 20 gives 3000, and values below 0.01 give 0.
            float ASpontRate = getASpontRateIfPatientIsSpont();

            if (ASpontRate >= 0.01f) {
                return (int)(60000 / ASpontRate);
            }
            return 0;
        }

        /// <summary>
        /// Changes the previous model output in place before sending it to the sink; calling it
        /// twice without a model call in between scales these values twice.
        /// </summary>
        private void updatePerBreathValues(TriggerType trigger)
        {
            m_out_model[(int)mdl_outNum_full_set.MDL_O_V_MAX_INSP] /= 1000;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_V_MAX_NON_LIN] /= 1000;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_V_MAX_EXP] /= 1000;

            //convert O2 percentage
            m_out_model[(int)mdl_outNum_full_set.MDL_O_FIO2] *= 100;

            // VS PeCO2 or VG PeCO2
            m_out_model[(int)mdl_outNum_full_set.MDL_O_VCO2] = ( m_out_model[(int)mdl_outNum_full_set.MDL_O_META_VCO2] > 0.5f ) ?
                m_out_model[(int)mdl_outNum_full_set.MDL_O_VDE_VENTILATOR] : 0;


            // recruitment and rcmodel dependent values
            //
            m_out_model[(int)mdl_outNum_full_set.MDL_O_P_EXP] = m_param_Peep;

            // Plateau pressure and the recruitment slots below are filled from other slots of the
            // same buffer or set to 0, so they depend on the order the model wrote them.
            m_out_model[(int)mdl_outNum_full_set.MDL_O_P_PLAT] = m_out_model[(int)mdl_outNum_full_set.MDL_O_RM_PEEP_DELTA_PMAX];

            // recruitment values 
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_PPEAK] = m_out_model[(int)mdl_outNum_full_set.MDL_O_RM_PEEP_DELTA_PMIN] * m_out_model[(int)mdl_outNum_full_set.MDL_O_MVSP];
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_PEEP] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_PEEP_DELTA] = m_out_model[(int)mdl_outNum_full_set.MDL_O_RM_DELTA_PMAX_FACTOR];

            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_RPM] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_RPM_DELTA] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_MV] = 0;

            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_MVSP] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_MVSP_DELTA] = 0;
            m_out_model[(int)mdl_outNum_full_set.MDL_O_REC_PPEAK_ABS] = m_out_model[(int)mdl_outNum_full_set.MDL_O_VDE_VENTILATOR];

            if (m_out_model[(int)mdl_outNum_full_set.MDL_O_C_LIN] > 0) {
                // Ratio of compliance to linear compliance; a zero, negative or invalid linear
                // compliance gives 1000 instead of a division.
                m_out_model[(int)mdl_outNum_full_set.MDL_O_CS_RCMODEL] = m_out_model[(int)mdl_outNum_full_set.MDL_O_C] / m_out_model[(int)mdl_outNum_full_set.MDL_O_C_LIN];
            } else {
                m_out_model[(int)mdl_outNum_full_set.MDL_O_CS_RCMODEL] = 1000f;//To avoid division by 0;
            }

            // The resistance ratio is computed only when MDL_O_R exceeds 0.1, otherwise it is 0.
            if (m_out_model[(int)mdl_outNum_full_set.MDL_O_R] > 0.1) {
                m_out_model[(int)mdl_outNum_full_set.MDL_O_RS_RCMODEL] = m_out_model[(int)mdl_outNum_full_set.MDL_O_R_INSP] / m_out_model[(int)mdl_outNum_full_set.MDL_O_R];
            } else {
                m_out_model[(int)mdl_outNum_full_set.MDL_O_RS_RCMODEL] = 0;
            }

            // The CO2 simulator gets the previous breath's end-tidal CO2 before the sink sees the
            // data.
            m_CO2Simulator.setEtCO2(m_out_model[(int)mdl_outNum_full_set.MDL_O_PECO2]);

            // The sink receives the live buffers, not copies, so it sees any later change to them.
            m_dataSink.writePerBreathData(trigger, m_out_model, m_out_iasv);
        }

        #endregion

        #region IIASVController

        /// <summary>
        /// Only idle moves to starting; the return value tells whether that change happened.
        /// </summary>
        bool IIASVController.start()
        {
            bool running = m_iasv_state == IASV_State.idle;

            if (running) {
                m_iasv_state = IASV_State.starting;
            }

            return running;
        }

        /// <summary>
        /// Outputs are invalidated only when leaving running; the state always ends idle.
        /// </summary>
        void IIASVController.sleep()
        {
            if (m_iasv_state == IASV_State.running) {
                invalidateValues(m_out_iasv);
            }
            m_iasv_state = IASV_State.idle;
        }

        /// <summary>
        /// The first IASV breath after start loads standard ASV parameters; later breaths run
        /// callIASV with the PEEP, FiO2 and clock stored by the breath path. It returns false only
        /// when idle.
        /// </summary>
        bool IIASVController.beginInspiration()
        {
            bool running = m_iasv_state != IASV_State.idle;

            if (running) {
                //compute them
                if (m_iasv_state == IASV_State.starting) {
                    m_iasv_state = IASV_State.running;
                    float out_pmv = 0;
                    float out_pinsp = 0;
                    float out_rr = 0;
                    float out_ie = 0;

                    getStandardASVParam(
                        ref out_pmv,
                        ref out_pinsp,
                        ref out_rr,
                        ref out_ie
                    );

                    m_out_iasv[(int)iasv_output.IASV_O_RATE] = out_rr;
                    m_out_iasv[(int)iasv_output.IASV_O_I_TO_E] = out_ie;
                    // Standard Pinsp is stored in the IASV_O_V_T slot, which getControl_Pinsp
                    // reads.
                    m_out_iasv[(int)iasv_output.IASV_O_V_T] = out_pinsp;
                    m_out_iasv[(int)iasv_output.IASV_O_MVISCALE] = out_pmv;


                } else {
                    // call iasv
                    callIASV(
                        m_param_percentMinVol,
                        m_param_Pasvlimit,
                        m_param_Peep,
                        m_param_FiO2,
                        m_smp_time,
                        m_param_time_until_in_sbt_range,
                        m_param_iasv_mv_en,
                        m_param_iasv_peep_en,
                        m_param_iasv_o2_en,
                        m_param_co2_shift,
                        m_param_o2_shift,
                        m_out_iasv
                    );
                    // Overwrites whatever callIASV wrote to this slot with the current limit
                    // setting.
                    m_out_iasv[(int)iasv_output.IASV_O_PINSP_LIMIT] = m_param_Pasvlimit;
                }
            }
            
            return running;
        }

        float IIASVController.getControl_Rate()
        {
            return m_out_iasv[(int)iasv_output.IASV_O_RATE];
        }

        float IIASVController.getControl_I2E()
        {
            return m_out_iasv[(int)iasv_output.IASV_O_I_TO_E];
        }

        float IIASVController.getControl_Pinsp()
        {
            // Reads the slot filled with Pinsp by the standard-parameter step.
            return m_out_iasv[(int)iasv_output.IASV_O_V_T];
        }

        float IIASVController.getControl_VTarget()
        {
            return m_out_iasv[(int)iasv_output.IASV_O_VOLSET];
        }

        bool IIASVController.getControl_PressureLimited()
        {
            // NEGATIVE_INVALID and 0 both read as not pressure limited.
            return m_out_iasv[(int)iasv_output.IASV_O_P_LIMIT_PSTATE] > 0;
        }

        void IIASVController.setParam_Plimit(float value)
        {
            m_param_Pasvlimit = value;
        }

        void IIASVController.setParam_MinVol(float value)
        {
            m_param_percentMinVol = value;
        }

        float IIASVController.getOutput(iasv_output id)
        {
            return m_out_iasv[(int)id];
        }

        short IIASVController.isPeepAutoAllowed(short ards, short copd, short braininj)
        {
            return isPEEPAutoAllowed(ards, copd, braininj);
        }

        /// <summary>
        /// Each call creates a new object that is its own enumerator, holding the shift for every
        /// native call it makes.
        /// </summary>
        IEnumerable<IASV_Threshold_CO2> IIASVController.GetEnum_Thresholds_CO2(float co2Shift)
        {
            return new IIASV_Threshold_CO2_Enum(co2Shift);
        }

        IEnumerable<IASV_Threshold_O2> IIASVController.GetEnum_Thresholds_O2(float o2Shift)
        {
            return new IIASV_Threshold_O2_Enum(o2Shift);
        }

        IEnumerable<IASV_Treatment> IIASVController.GetEnum_Previous_inc()
        {
            return new IIASV_Prev_Inc_Enum();
        }

        IEnumerable<IASV_Treatment> IIASVController.GetEnum_Previous_dec()
        {
            return new IIASV_Prev_Dec_Enum();
        }

        /// <summary>
        /// Iterates a native table through APICall: index 0 returns the entry count and fills the
        /// first item, and a count of 0 or less yields nothing. Later steps stop once the index
        /// reaches that count or when a native call returns a different count.
        /// </summary>
        private abstract class IIASVEnumerator<T>: IEnumerable<T>, IEnumerator<T> where T: new() {

            T IEnumerator<T>.Current {
                get { return mCurrent; }
            }

            object IEnumerator.Current {
                get { return mCurrent; }
            }

            protected abstract int APICall(int ix, T item);
            /* iterator methods*/

            void IDisposable.Dispose()
            {
                // foreach disposes the enumerator, and this reset lets the same object be
                // enumerated again; two loops at once would share one index.
                mIndex = -1;
                mCount = 0;
            }

            bool IEnumerator.MoveNext()
            {
                // Each step fills a new item, so the items already yielded keep their values.
                mCurrent = new T();
                if (mIndex < 0) {
                    mCount = APICall(0, mCurrent);
                    if (mCount <= 0) return false;
                    mIndex = 0;
                } else {
                    if (mIndex >= mCount) return false;
                    int count = mCount;
                    if (count != APICall(++mIndex, mCurrent)) return false;
                }
                return true;
            }

            void IEnumerator.Reset()
            {
                mIndex = -1;
                mCount = 0;
            }

            private int mIndex = -1;
            private T mCurrent;
            private int mCount;

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return this;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this;
            }
        }

        /// enumerate methods for IIASV API
        /// 
        private class IIASV_Threshold_CO2_Enum: IIASVEnumerator<IASV_Threshold_CO2>
        {
            public IIASV_Threshold_CO2_Enum(float co2Shift)
            {
                mCo2Shift = co2Shift;
            }

            protected override int APICall(int ix, IASV_Threshold_CO2 item)
            {
                return itt_CO2threasholds(ix, mCo2Shift, ref item.PPeak, ref item.High, ref item.Low);
            }


            private float mCo2Shift;
        }

        private class IIASV_Threshold_O2_Enum: IIASVEnumerator<IASV_Threshold_O2>
        {
            public IIASV_Threshold_O2_Enum(float o2Shift)
            {
                mO2Shift = o2Shift;
            }

            protected override int APICall(int ix, IASV_Threshold_O2 item)
            {
                return itt_O2threasholds(ix, mO2Shift, ref item.Peep, ref item.High, ref item.Low, ref item.VeryLow);
            }

            private float mO2Shift;
        }

        private class IIASV_Prev_Inc_Enum: IIASVEnumerator<IASV_Treatment>
        {
            protected override int APICall(int ix, IASV_Treatment item)
            {
                return itt_PEFIOS_inc(ix, ref item.Peep, ref item.FiO2);
            }
        }

        private class IIASV_Prev_Dec_Enum: IIASVEnumerator<IASV_Treatment>
        {
            protected override int APICall(int ix, IASV_Treatment item)
            {
                return itt_PEFIOS_dec(ix, ref item.Peep, ref item.FiO2);
            }
        }

        #endregion

        #region Internal functions
        /// <summary>
        /// Fills every slot with NEGATIVE_INVALID, which the readers treat as no value through
        /// their &gt; 0 and &gt;= 0 tests.
        /// </summary>
        private void invalidateValues(float[] a)
        {
            for (int i = 0; i < a.Length; ++i) {
                a[i] = NEGATIVE_INVALID;
            }
        }

        /// <summary>
        /// Loads the id list from the streaming assets scenario folder, waits for it and passes its
        /// text to the native init; a native result below 1 throws QuasavelAPIException.
        /// </summary>
        private void _initModel()
        {
            WWW request;

            var filepath = Path.Combine(basepath, configFileName);
            request = new WWW(filepath);

            string text = "";
            // Polls isDone in a loop; every pass advances a new Thread() iterator by one step.
            while (!request.isDone) {
                Thread().GetEnumerator().MoveNext();
            }
            if (request.isDone) {
                text = request.text;
            }

            if (initModel(new StringBuilder(text)) < 1) {
                throw new QuasavelAPIException("Model initialization failed");
            }
        }

        /// <summary>
        /// The first step yields null; _initModel advances each new instance only that far.
        /// </summary>
        IEnumerable Thread()
        {
            yield return null;
            yield return new TimeSpan(2000);
        }

        /// <summary>
        /// Sends each non-empty asset to the native library, then re-reads the names. It returns
        /// the last addScenario result plus one, e.g. 4 gives 5, returns 1 when no asset has text
        /// and returns 0 for a null list.
        /// </summary>
        int loadScenarios()
        {
            // find files and naes in folder 
            if (m_scenarioFiles != null) {

                int loadingResults = 0;

                for (int i = 0; i < m_scenarioFiles.Count; ++i) {

                    // read file content
                    string stext = m_scenarioFiles[i].text;
                    if (stext != "") {
                        // load scenario definitions to DLL
                        loadingResults = addScenario(new StringBuilder(stext));
                    }
                }

                m_scenarioNames = _printScenarioNames();

                return (loadingResults + 1);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the scenario count, which SelectCustomScenario then uses to pick the last
        /// index.
        /// </summary>
        public void AddCustomScenario(string text)
        {
            m_ScenarioCount = _AddCustomScenario(text);
        }

        /// <summary>
        /// Re-sends every asset and then the custom text, so the custom scenario is added last; the
        /// count is the last result plus one and the names are refreshed.
        /// </summary>
        private int _AddCustomScenario(string text)
        {
            if (m_scenarioFiles != null) {

                int loadingResults = 0;

                for (int i = 0; i < m_scenarioFiles.Count; ++i) {

                    // read file content
                    string stext = m_scenarioFiles[i].text;
                    if (stext != "") {
                        // load scenario definitions to DLL
                        loadingResults = addScenario(new StringBuilder(stext));
                    }
                }

                loadingResults = addScenario(new StringBuilder(text));

                m_scenarioNames = _printScenarioNames();

                return (loadingResults + 1);
            }
            return 0;
        }

        private string basepath
        {
            // Builds a file URL from the streaming assets path plus the scenarios folder for the
            // WWW request in _initModel.
            get { return Path.Combine("file:///" + Application.streamingAssetsPath, scenarioFolderName); }
        }
        private const string configFileName = "id_list.csv";
        private const string scenarioFolderName = "scenarios";

        #endregion
        

        /* enums */
        private enum rcmdl_state_id {//Airway Pressure control states
            RCMDL_DO_NOTHING = 0,
            RCMDL_INSPIRATION = 1,
            RCMDL_EXPIRATION = 2
        }

        /// <summary>
        /// These values are cast to short and passed as the maneuver argument of callRCmodel.
        /// </summary>
        private enum rcmdl_maneuver_id
        {
            RCMDL_CPAP_ONLY = 0,
            RCMDL_VCV = 1,
            RCMDL_PCV = 2,
            RCMDL_INSP_HOLD = 3,
            RCMDL_EXP_HOLD = 4,
            RCMDL_PV_MANEUVER = 5,
        }

        private enum if_mdl_qw_status {
            QWIF_FUNCTIONAL_RUNNING = 0,
            QWIF_CONDITIONS_MET_FOR = 1,
            QWIF_SBT_STATE = 2,
            QWIF_SBT_RUNNING_SINCE = 3,
            QWIF_PEEP_NOT_TOO_HIGH = 4,
            QWIF_FiO2_NOT_TOO_HIGH = 5,
            QWIF_VT_NOT_TOO_LOW = 6,
            QWIF_PINSP_NOT_TOO_HIGH = 7,
            QWIF_RSB_NOT_TOO_HIGH = 8,
            QWIF_RR_NOT_TOO_HIGH = 9,
            QWIF_RRSPONT_NOT_TOO_LOW = 10,
            QWIF_SPO2_NOT_TOO_LOW = 11,
            QWIF_RRINC_NOT_TOO_HIGH = 12,
            QWIF_CO2INC_NOT_TOO_HIGH = 13,
            QWIF_START_SBT_IN = 14,
            QWIF_SBT_ENDS_IN = 15,
            QWIF_CONDITIONS_MET_IN = 16,
            QWIF_NUMBER_CHECK_ARRAY=17,//Used for scripting languages that cant handle enumerated names
        }

        private enum mdl_qwif_status
        {
            QWIF_OFF = -1,
            QWIF_COND_NOT_MET = 0,
            QWIF_EVALUATING = 1,
            QWIF_NA = 2,
            QWIF_RUNNING = 3,
            QWIF_ABORTED = 4,
            QWIF_SUCCESS = 5
        }

        /// <summary>
        /// MDL_AUTO_SET_NUM sizes m_out_autoSet at 9 slots; the other members index the reset
        /// requests read in setModeParametersAutoset.
        /// </summary>
        private enum mdl_auto_set
        {
            MDL_SPO2_RESET = 0,
            MDL_ETCO2_RESET = 1,
            MDL_MV_RESET = 2,
            MDL_PEEP_RESET = 3,
            MDL_FIO2_RESET = 4,
            MDL_VP_RESET = 5,
            MDL_SBT_DURATION_RESET = 6,
            MDL_PSS_RESET = 7,
            MDL_TIMEFAKTOR_RESET = 8,
            MDL_AUTO_SET_NUM = 9,
        }

        private enum sbt_settings //String array elements
        {
            SBT_START = 0,
            SBT_AUTO_ENABLE = 1,
            SBT_MAX_FIO2 = 2,
            SBT_MIN_VT = 3,
            SBT_MAX_PEEP = 4,
            SBT_MAX_PINSP = 5,
            SBT_MIN_PINSP = 6,
            SBT_MAX_RSB = 7,
            SBT_MAX_RR = 8,
            SBT_MIN_F_SPONT = 9,
            SBT_MAX_CO2_INC = 10,
            MAX_RR_INC = 11,
            TOL_START = 12,
            TOL_ABORT = 13,
            SBT_T_STRT = 14,
            SBT_DUR = 15,
            SBT_PAUSE = 16,
            SBT_START_PEEP = 17,
            SBT_START_MV = 18,
            SBT_SET_NUMELEMENTS = 19,
        }
    };
}
