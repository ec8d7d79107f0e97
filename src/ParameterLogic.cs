using System.Collections.Generic;
using VentBackend;

/// <summary>
/// Receives the patient model's samples and breaths, keeps the info parameters and runs the hold
/// maneuvers: a requested inspiratory hold starts where a breath's inspiration ends, an expiratory
/// hold where its expiration ends; a hold ends after eleven seconds or on a cancel.
/// </summary>
public class ParameterLogic : IVentilatorParameterDataSink
{
	#region Params
	public const float f_holdDuration = 11f;
	public const uint INSP_HOLD_FLAG = 1u << 17;
	public const uint EXP_HOLD_FLAG = 1u << 18;
	#endregion

	#region Properties
	private enum Maneuver
	{
		NONE,
		INSP_HOLD,
		EXP_HOLD
	}

	private readonly Dictionary<InfoParameterID, InfoParameter> dict_infos = new Dictionary<InfoParameterID, InfoParameter>();
	private Maneuver requestedManeuver = Maneuver.NONE;
	private Maneuver runningManeuver = Maneuver.NONE;
	private bool b_cancelRequested;
	private float f_maneuverTime;

	/// <summary>The last curve sample: airway, oesophageal and transpulmonary pressure, flow (L/min), volume, pCO2, fCO2.</summary>
	public float Paw, Peso, Ptp, Flow, Volume, PCO2, FCO2;
	public uint LastFlags;

	/// <summary>The model outputs and IASV outputs of the last breath.</summary>
	public float[] LastBreathModel = new float[0];
	public float[] LastBreathIASV = new float[0];
	#endregion

	#region Methods
	public ParameterLogic()
	{
		dict_infos[InfoParameterID.T_PVMANEUVER] = new InfoParameter(InfoParameterID.T_PVMANEUVER, 0, "F1");
	}

	public InfoParameter GetInfo(InfoParameterID id)
	{
		return dict_infos[id];
	}

	public void StartManeuver_InspHold()
	{
		requestedManeuver = Maneuver.INSP_HOLD;
	}

	public void StartManeuver_ExpHold()
	{
		requestedManeuver = Maneuver.EXP_HOLD;
	}

	/// <summary>
	/// The running or requested hold ends on the next ventilated sample.
	/// </summary>
	public void CancelManeuver()
	{
		b_cancelRequested = true;
	}

	/// <summary>
	/// Called once per ventilated sample before the model runs. Starts a requested hold on the
	/// sample where its phase ends, counts the running one and ends it; returns the hold flag the
	/// model gets with this sample.
	/// </summary>
	public uint ManeuverFlags(float sampleTime_s, bool b_inspirationEnded, bool b_expirationEnded)
	{
		if (b_cancelRequested)
		{
			b_cancelRequested = false;
			Maneuver ended = runningManeuver != Maneuver.NONE ? runningManeuver : requestedManeuver;
			requestedManeuver = Maneuver.NONE;
			EndManeuver(ended);
		}
		else if (runningManeuver == Maneuver.NONE && (requestedManeuver == Maneuver.INSP_HOLD && b_inspirationEnded
			|| requestedManeuver == Maneuver.EXP_HOLD && b_expirationEnded))
		{
			runningManeuver = requestedManeuver;
			requestedManeuver = Maneuver.NONE;
			f_maneuverTime = 0;
			if (runningManeuver == Maneuver.INSP_HOLD)
				EventSystemExtension.StartInspHold.Invoke();
			else
				EventSystemExtension.StartExpHold.Invoke();
		}
		else if (runningManeuver != Maneuver.NONE)
		{
			f_maneuverTime += sampleTime_s;
			if (f_maneuverTime >= f_holdDuration)
				EndManeuver(runningManeuver);
		}

		dict_infos[InfoParameterID.T_PVMANEUVER].SetValue(runningManeuver == Maneuver.NONE ? 0 : f_maneuverTime);

		if (runningManeuver == Maneuver.INSP_HOLD)
			return INSP_HOLD_FLAG;
		if (runningManeuver == Maneuver.EXP_HOLD)
			return EXP_HOLD_FLAG;
		return 0;
	}

	private void EndManeuver(Maneuver maneuver)
	{
		runningManeuver = Maneuver.NONE;
		f_maneuverTime = 0;
		if (maneuver == Maneuver.INSP_HOLD)
			EventSystemExtension.EndInspHold.Invoke();
		else if (maneuver == Maneuver.EXP_HOLD)
			EventSystemExtension.EndExpHold.Invoke();
	}

	void IVentilatorParameterDataSink.writeCurveData(uint flags, float paw, float peso, float ptp, float flow, float vol, float pco2, float fco2)
	{
		LastFlags = flags;
		Paw = paw;
		Peso = peso;
		Ptp = ptp;
		Flow = flow;
		Volume = vol;
		PCO2 = pco2;
		FCO2 = fco2;
	}

	void IVentilatorParameterDataSink.writePerBreathData(TriggerType trigger, float[] model, float[] iasv)
	{
		LastBreathModel = (float[])model.Clone();
		LastBreathIASV = (float[])iasv.Clone();
	}
	#endregion
}
