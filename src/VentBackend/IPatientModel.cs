/*
 * Declares what is asked of the patient side. This covers scenario and chapter selection and
 * timing, height, gender and IBW, custom mode settings and autoset wiring. It also includes one
 * beginInspiration call per breath, carrying the trigger, whether the breath is volume controlled,
 * and the breath settings.
 */
using System.Collections.Generic;

namespace VentBackend {
    /// <summary>
    /// The patient side of the model: scenarios, chapters, patient data and one model step per
    /// breath.
    /// </summary>
    public interface IPatientModel {
        float GetCustomModeSettingFloat(string value);
        float CustomModeSettingsFloat(string value, float fVal);
        float modifyInitialParameter(string id, float fval);
        void setHeight_cm(float height_cm, bool inStandby);
        void setHeight_inch(float height_inch, bool inStandby);
        void setGender(int gender, bool inStandby);
        float calculateIBW(int gender, float height_cm);
        float getIBW();
        int getNumberOfScenarios();
        int getCurrentScenario();
        int getCurrentChapter();
        int getChapterCount();
        void selectScenario(int scenarioNum);
        void selectChapter(int chapterNum);
        float getScenarioTime();
        float getCurrentScenarioDuration();
        /// <summary>
        /// The list is indexed like getCurrentScenario; the example host reads the current
        /// scenario's name from it that way.
        /// </summary>
        List<string> printScenarioNames();
        void setManualChapterProgression(bool manualProgression);
        void initAutoset(IPatientModelAutoset autoSet);
        int beginInspiration(TriggerType trigger, bool VolumeControlled, float Rate, float Peep, float Pinsp_or_Vt, float FiO2, float I2E);
        int pollSpontaneousRate();
    }
}
