using System.Collections.Generic;
using UnityEngine;
using VentBackend;

/// <summary>
/// The ventilator: owns the settings, the parameter logic and the patient model, and while running
/// ventilates the model in 20 ms samples with pressure-controlled breaths.
/// </summary>
public class VentilatorLogic : MonoBehaviour
{
	#region Params
	public const int i_sampleTime_ms = 20;
	public const uint INSPIRATION_FLAG = 1u << 12;

	[SerializeField]
	List<TextAsset> scenarios = new List<TextAsset>();
	#endregion

	#region Properties
	public static VentilatorLogic Instance;

	public IPatientModel patientModel;
	public ParameterLogic parameterLogic;
	public DummyParamSingletonsModeManager SingletonsModeManager;
	public RunMode RunModeActive = RunMode.Standby;

	private float f_pendingTime;
	private float f_breathTime;
	private float f_breathLength;
	private float f_inspLength;
	private bool b_lastInspiration;
	#endregion

	#region Methods
	private void Awake()
	{
		Instance = this;
		SingletonsModeManager = new DummyParamSingletonsModeManager();
		parameterLogic = new ParameterLogic();
		patientModel = new QuasavelAPI(i_sampleTime_ms, parameterLogic, scenarios);
		patientModel.initAutoset(SingletonsModeManager);
	}

	private void Update()
	{
		if (RunModeActive != RunMode.Running)
			return;

		float sampleTime = i_sampleTime_ms / 1000f;
		f_pendingTime += Time.deltaTime;
		while (f_pendingTime >= sampleTime - 1e-5f)
		{
			f_pendingTime -= sampleTime;
			VentilateSample(sampleTime);
		}
	}

	/// <summary>
	/// One sample: a new breath when the last one is over, then the model's interval with the
	/// inspiration and hold flags. An inspiratory hold holds the breath from its first sample after
	/// inspiration, an expiratory hold where the next breath would begin, until the hold ends.
	/// </summary>
	private void VentilateSample(float sampleTime)
	{
		float peep = SingletonsModeManager.GetEditValueFloat("PEEP", false);
		float pinsp = SingletonsModeManager.GetEditValueFloat("Pinsp", false);

		// The summed samples fall a hair short of the breath length; without the margin each
		// breath would run one sample long.
		bool b_breathOver = f_breathTime >= f_breathLength - 1e-4f;
		uint holdFlags = parameterLogic.ManeuverFlags(sampleTime,
			!b_breathOver && b_lastInspiration && f_breathTime >= f_inspLength, b_breathOver);
		if (b_breathOver && holdFlags == 0)
		{
			float ie = SingletonsModeManager.GetEditValueFloat("I_E", false);
			int breath_ms = patientModel.beginInspiration(TriggerType.Time, false,
				SingletonsModeManager.GetEditValueFloat("Rate", false), peep, pinsp,
				SingletonsModeManager.GetEditValueFloat("Oxygen", false), ie);
			f_breathLength = Mathf.Max(breath_ms / 1000f, sampleTime);
			// I:E is inspiration over expiration, e.g. 0.5 gives one third of the breath.
			f_inspLength = f_breathLength * ie / (1 + ie);
			f_breathTime = 0;
		}

		bool b_inspiration = f_breathTime < f_inspLength;
		b_lastInspiration = b_inspiration;
		uint flags = (b_inspiration ? INSPIRATION_FLAG : 0) | holdFlags;
		float pressure = b_inspiration ? peep + pinsp : peep;

		((IVentilatorParameters)patientModel).Interval(flags, pressure, 0);

		if (holdFlags == 0)
			f_breathTime += sampleTime;
	}
	#endregion
}
