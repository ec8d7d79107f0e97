/*
 * Gives each slot of the per-breath output buffer a name so callers index it by meaning. The
 * native library fills the same positions, so no entry's value may change, or the code would read
 * a different output.
 */
namespace VentBackend {
    /// <summary>
    /// Indices of the per-breath model output buffer (88 entries) filled by the native callModel.
    /// The native library uses the same indices.
    /// </summary>
    public enum mdl_outNum_full_set
    {
        /// <summary>
        /// Every member has an explicit value, so adding a name between two others shifts none of
        /// the existing indices.
        /// </summary>
        MDL_O_VT = 0,
        MDL_O_PMAX = 1,
        MDL_O_C = 2,
        MDL_O_C_LIN = 3,
        MDL_O_R = 4,
        MDL_O_R_INSP = 5,
        MDL_O_RC_EXP = 6,
        MDL_O_TOTCYCL = 7,
        MDL_O_FIO2 = 8,
        MDL_O_PECO2 = 9,
        MDL_O_MVSP = 10,
        MDL_O_DEF1_HEIGHT = 11,
        MDL_O_DEF1_GENDER = 12,
        MDL_O_P_EXP = 13,
        MDL_O_P_PLAT = 14,
        MDL_O_P_TP_I = 15,
        MDL_O_META_VCO2 = 16,
        MDL_O_VCO2 = 17,
        MDL_O_VDE_VENTILATOR = 18,
        MDL_O_V_MAX_INSP = 19,
        MDL_O_V_MAX_NON_LIN = 20,
        MDL_O_V_MAX_EXP = 21,
        MDL_O_RM_PEEP_DELTA_PMAX = 22,
        MDL_O_RM_PEEP_DELTA_PMIN = 23,
        MDL_O_RM_DELTA_PMAX_FACTOR = 24,
        MDL_O_REC = 25,
        MDL_O_REC_PPEAK = 26,
        MDL_O_REC_PEEP = 27,
        MDL_O_REC_PEEP_DELTA = 28,
        MDL_O_REC_RPM = 29,
        MDL_O_REC_RPM_DELTA = 30,
        MDL_O_REC_MV = 31,
        MDL_O_REC_MVSP = 32,
        MDL_O_REC_MVSP_DELTA = 33,
        MDL_O_REC_PPEAK_ABS = 34,
        MDL_O_CS_RCMODEL = 35,
        MDL_O_RS_RCMODEL = 36,
    }
}
