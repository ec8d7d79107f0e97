using System;

namespace VentBackend {
    /// <summary>
    /// The capnogram from the flow: while the patient breathes out (negative flow) CO2 rises
    /// towards the end-tidal value, while breathing in it falls to zero, and it holds without flow.
    /// </summary>
    public class CO2Simulator {
        // Barometric pressure in mmHg; the fraction is the partial pressure over it.
        const float BAROMETRIC_PRESSURE = 760f;
        // Time constant of the rise and fall in seconds.
        const float TAU_S = 0.1f;

        float m_etCO2;
        float m_pCO2;
        readonly float m_step;

        public CO2Simulator(float sampleInterval_s)
        {
            m_step = 1f - (float)Math.Exp(-sampleInterval_s / TAU_S);
        }

        public void setEtCO2(float etCO2)
        {
            m_etCO2 = etCO2;
        }

        public void update(float flow_ml_per_s, out float pCO2, out float fCO2)
        {
            if (flow_ml_per_s < 0) {
                m_pCO2 += (m_etCO2 - m_pCO2) * m_step;
            } else if (flow_ml_per_s > 0) {
                m_pCO2 -= m_pCO2 * m_step;
            }
            pCO2 = m_pCO2;
            fCO2 = m_pCO2 / BAROMETRIC_PRESSURE;
        }
    }
}
