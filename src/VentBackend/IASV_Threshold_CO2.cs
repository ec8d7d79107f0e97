namespace VentBackend {
    /// <summary>
    /// One row of the IASV CO2 threshold table.
    /// </summary>
    public class IASV_Threshold_CO2 {
        public float PPeak;
        public float High;
        public float Low;
    }
}
