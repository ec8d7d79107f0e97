namespace VentBackend {
    /// <summary>
    /// One PEEP/FiO2 step of the IASV treatment tables.
    /// </summary>
    public class IASV_Treatment {
        public float Peep;
        public float FiO2;
    }
}
