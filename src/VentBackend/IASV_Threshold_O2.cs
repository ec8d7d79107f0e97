namespace VentBackend {
    /// <summary>
    /// One row of the IASV O2 threshold table.
    /// </summary>
    public class IASV_Threshold_O2 {
        public float Peep;
        public float High;
        public float Low;
        public float VeryLow;
    }
}
