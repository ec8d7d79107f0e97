namespace VentBackend {
    /// <summary>
    /// Indices of the IASV output buffer (30 entries) filled by the native callIASV.
    /// </summary>
    public enum iasv_output
    {
        IASV_O_RATE = 0,
        IASV_O_I_TO_E = 1,
        IASV_O_V_T = 2,
        IASV_O_VOLSET = 3,
        IASV_O_P_LIMIT_PSTATE = 4,
        IASV_O_MVISCALE = 5,
        IASV_O_PINSP_LIMIT = 6,
    }
}
