namespace VentBackend {
    /// <summary>
    /// The curve and monitoring side of the patient model, stepped by the ventilator each sample.
    /// </summary>
    public interface IVentilatorParameters {
        float getMonitoringValue(mdl_outNum_full_set index);
        float getPpeak();
        float getResistance();
        float getCompliance();
        float getMeasured_Vti();
        float getMeasured_Vte();
        float getLast_Vte();
        float getMeasured_VPRatio();
        float getMeasured_RCExp();
        float getFlow();
        float getFlow_ml_per_sec();
        float getPaw();
        float getVolume();
        float getPCO2();
        float getFCO2();
        void Interval(uint flags, float pressure, float flow);
        void setPEEP(float value);
    }
}
