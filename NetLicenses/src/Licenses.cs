/*
 * Declares the plain data the license code passes around: a record for each key, the result codes
 * that returnCodeToString turns into messages, and the numeric package ids that acquirablePackages
 * and getFormattedLicenseString hand out.
 */
namespace NetLicenses
{
	/// <summary>
	/// One license entry as listed by allPackages; acquirablePackages keeps a package only when
	/// validMachine and activated are set, deleted is clear and daysRemaining is zero or more.
	/// </summary>
	public struct LicenseInfo
	{
		public Package packageId;
		public string key;
		public bool activated;
		public int year;
		public int month;
		public int day;
		public int daysRemaining;
		public bool validMachine;
		public bool deleted;
		public ushort machineId;
	}

	/// <summary>
	/// The numbering has gaps, so any value without a case in returnCodeToString, including an int
	/// cast such as 2, reads as unknown error.
	/// </summary>
	public enum ReturnCode : int
	{
		Ok =			0,
		KeyInUse =		1,

		Expiration =	4,
		Host =			5,
		Program =		7,
		Server =		8,
		UnknownMacro =	14,
		SignatureBad =	15,
		
		Unreachable =	21,
		Rejected =		22
	}

	/// <summary>
	/// Several members share a number: NLNVol2Scenarios and SimMan3Scenario_250 are both 250. In C#
	/// such members are the same value, so comparisons, Contains and switch cases treat them alike,
	/// and ToString may print either name. The numbers, not the names, are what
	/// getFormattedLicenseString emits.
	/// </summary>
	public enum Package : int
	{
		Unknown =				-1,

		Devel =					18,
		SimManStandard =		951,
		Support =				950,

		NLNVol2Scenarios =		250,
		ACLSVol1Scenarios =		251,
		NLNVol1Scenarios =		252,

		EmergencyPreparednessScenarios =
								253,
		AllInOnescenarioAndPatientCaseProducts =
								254,

		NLNVol1PatientCases =	255,
		NLNVol2PatientCases =	256,
		EmergencyPatientCases =	257,
		TraumaPatientCases =	260,

		SimManEssential =		263,
		SimManEssentialBleeding =
								265,

		ACLSVol1PatientCases =	290,

		SimMan3Scenario_250 = 250,
		SimMan3Scenario_251 = 251,
		SimMan3Scenario_252 = 252,
		SimMan3Scenario_253 = 253,
		SimMan3Scenario_254 = 254,
		SimMan3Scenario_255 = 255,
		SimMan3Scenario_256 = 256,
		SimMan3Scenario_257 = 257,
		SimMan3Scenario_258 = 258,
		SimMan3Scenario_259 = 259,

		SimMan3Scenario_260 = 260,
		SimMan3Scenario_261 = 261,
		SimMan3Scenario_262 = 262,

		SimMan3Scenario_263 = 263,
		SimMan3Scenario_264 = 264,

		SimMan3Scenario_265 = 265,
		SimMan3Scenario_266 = 266,
		SimMan3Scenario_267 = 267,
		SimMan3Scenario_268 = 268,

		SimMan3Scenario_269 = 269,
		SimMan3Scenario_270 = 270,
		SimMan3Scenario_271 = 271,
		SimMan3Scenario_272 = 272,
		SimMan3Scenario_273 = 273,
		SimMan3Scenario_274 = 274,
		SimMan3Scenario_275 = 275,
		SimMan3Scenario_276 = 276,
		SimMan3Scenario_277 = 277,
		SimMan3Scenario_278 = 278,
		SimMan3Scenario_279 = 279,

		SimMan3Scenario_280 = 280,
		SimMan3Scenario_281 = 281,
		SimMan3Scenario_282 = 282,
		SimMan3Scenario_283 = 283,
		SimMan3Scenario_284 = 284,
		SimMan3Scenario_285 = 285,
		SimMan3Scenario_286 = 286,
		SimMan3Scenario_287 = 287,
		SimMan3Scenario_288 = 288,
		SimMan3Scenario_289 = 289,

		SimMan3Scenario_290 = 290,
		SimMan3Scenario_291 = 291,
		SimMan3Scenario_292 = 292,
		SimMan3Scenario_293 = 293,
		SimMan3Scenario_294 = 294,
		SimMan3Scenario_295 = 295,
		SimMan3Scenario_296 = 296,
		SimMan3Scenario_297 = 297,
		SimMan3Scenario_298 = 298,
		SimMan3Scenario_299 = 299
	}
}
