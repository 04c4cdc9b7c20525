/*
 * Decides whether a blood pressure reading can be used. GetNCode turns the systolic and diastolic
 * values into a two-bit plausibility code, and IsReadingUnreal weighs that code against the volume
 * SNR and selected FTestCodes bits; any one failing check rejects the reading.
 */
using ElsaFen.BpControl;

public static class BpReadingEvaluation {
	public static bool CheckIsReadingUsable(smiBpReading aBpReading) {
		byte n_code = BpReadingEvaluation.GetNCode(aBpReading);
		if (BpReadingEvaluation.IsReadingUnreal(aBpReading, n_code, aBpReading.vSnr)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Bit 1 flags values outside wide limits and bit 2 values outside narrower ones. For example,
	/// systolic 210 with diastolic 130 breaks only the diastolic limit of 120, giving 2.
	/// </summary>
	private static byte GetNCode(smiBpReading aBpReading) {
		byte nCode = 0;
		if (aBpReading.Diastolic > 140) {
			nCode |= 1;
		}
		if (aBpReading.Systolic > 280) {
			nCode |= 1;
		}
		if (aBpReading.Diastolic < 20) {
			nCode |= 1;
		}
		if (aBpReading.Systolic < 50) {
			nCode |= 1;
		}
		if (aBpReading.Systolic - aBpReading.Diastolic < 10) {
			nCode |= 1;
		}
		if (aBpReading.Systolic > 10 * aBpReading.Diastolic) {
			nCode |= 1;
		}
		if (aBpReading.Systolic < 2 * aBpReading.Diastolic - 90 && aBpReading.Systolic > 120) {
			nCode |= 1;
		}
		if (aBpReading.Diastolic > 120) {
			nCode |= 2;
		}
		if (aBpReading.Systolic > 220) {
			nCode |= 2;
		}
		if (aBpReading.Diastolic < 40) {
			nCode |= 2;
		}
		if (aBpReading.Systolic < 100) {
			nCode |= 2;
		}
		if (aBpReading.Systolic - aBpReading.Diastolic < 20) {
			nCode |= 2;
		}
		if (2 * aBpReading.Systolic > 10 * aBpReading.Diastolic) {
			nCode |= 2;
		}
		if (aBpReading.Systolic < 3 * aBpReading.Diastolic - 180 && aBpReading.Systolic > 120) {
			nCode |= 2;
		}
		return nCode;
	}

	/// <summary>
	/// Bit 1 or an SNR below 6 rejects outright, while bit 2 rejects only when SNR is also under
	/// 20. FTestCodes must have entries at indexes 1, 2 and 4.
	/// </summary>
	private static bool IsReadingUnreal(smiBpReading aBpReading, byte aNCode, ushort aVolumeSnr) {
		bool result = false;
		if ((aBpReading.FTestCodes[1] & 6) != 0) {
			result = true;
		}
		if ((aNCode & 1) != 0) {
			result = true;
		}
		if (aVolumeSnr < 6) {
			result = true;
		}
		if (aVolumeSnr < 20 && (aNCode & 2) != 0) {
			result = true;
		}
		if ((aBpReading.FTestCodes[2] & 224) != 0 || (aBpReading.FTestCodes[4] & 108) != 0) {
			result = true;
		}
		return result;
	}

	private const int cMinPossibleVolumeSnr = 20;

	private const int cMinAllowableVolumeSnr = 6;
}
