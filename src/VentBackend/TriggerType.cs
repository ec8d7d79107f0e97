namespace VentBackend {
    /// <summary>
    /// What started a breath: the ventilator's timer or the patient's own effort.
    /// </summary>
    public enum TriggerType
    {
        Time = 0,
        Patient = 1,
    }
}
