namespace VentBackend {
    /// <summary>
    /// The ventilator settings the patient model may set: the patient's start values and the
    /// settings a scenario asks to reset.
    /// </summary>
    public interface IPatientModelAutoset {
        void setStartupParameters(int gender, float height_cm, float mvsp);
        void beginUpdate();
        void setVentilationParameter(string id, float value);
        void endUpdate();
    }
}
