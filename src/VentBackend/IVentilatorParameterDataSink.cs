namespace VentBackend {
    /// <summary>
    /// Receives the curve samples and the per-breath outputs of the patient model.
    /// </summary>
    public interface IVentilatorParameterDataSink {
        void writeCurveData(uint flags, float paw, float peso, float ptp, float flow, float vol, float pco2, float fco2);
        void writePerBreathData(TriggerType trigger, float[] model, float[] iasv);
    }
}
