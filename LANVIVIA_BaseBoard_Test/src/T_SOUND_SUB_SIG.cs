/// <summary>
/// Sub-signal codes for the sound board; the values are sent on the wire, so members must keep
/// their numbers.
/// </summary>
public enum T_SOUND_SUB_SIG
{
    /// <summary>
    /// Numbered from 1, so M_SET_BOWEL_SOUND falls on 29 by implicit counting.
    /// </summary>
    M_SOUND_SET_VOL = 1,											// Same as M_SET_OPT_VOL or M_SETBPARM_VOL
    M_SOUND_SET_SOUND,												// Same as M_SET_BPARM_SOUND or M_SET_OPT_SOUND
    M_SET_LUNG_LU_SOUND,										// Set lu group lung sound curve to use
    M_SET_LUNG_LL_SOUND,										// Set ll group lung sound curve to use
    M_SET_LUNG_RU_SOUND,										// Set ru group lung sound curve to use
    M_SET_LUNG_RL_SOUND,										// Set rl group lung sound curve to use
    M_SET_LUNG_BACK_LU_SOUND,								// Set back lu group lung sound curve to use
    M_SET_LUNG_RM_SOUND,										// Set rm group lung sound curve to use
    M_SET_LUNG_BACK_LL_SOUND,								// Set back ll group lung sound curve to use
    M_SET_LUNG_BACK_RU_SOUND,								// Set back ru group lung sound curve to use
    M_SET_LUNG_BACK_RL_SOUND,								// Set back rl group lung sound curve to use
    M_SET_LUNG_LU_VOL,												// Set lu group lung sound volume
    M_SET_LUNG_LL_VOL,												  // Set ll group lung sound volume
    M_SET_LUNG_RU_VOL,											  // Set ru group lung sound volume
    M_SET_LUNG_RL_VOL,												// Set rl group lung sound volume
    M_SET_LUNG_BACK_LU_VOL,									// Set back lu group lung sound volume
    M_SET_LUNG_RM_VOL,											// Set rm group lung sound volume
    M_SET_LUNG_BACK_LL_VOL,									// Set back ll group lung sound volume
    M_SET_LUNG_BACK_RU_VOL,		 							// Set back ru group lung sound volume
    M_SET_LUNG_BACK_RL_VOL,										// Set back rl group lung sound volume
    M_SET_HEART_RUSB,											// Set Heart sound for right upper sternal border
    M_SET_HEART_LUSB,											  // Set Heart sound for left upper sternal border
    M_SET_HEART_LLSB,											// Set Heart sound for left lower sternal border
    M_SET_HEART_APEX,											// Set Heart sound for Apex
    M_SET_HEART_RUSB_VOL,										// Set Heart sound volume for right upper sternal border
    M_SET_HEART_LUSB_VOL,										// Set Heart sound volume for left upper sternal border
    M_SET_HEART_LLSB_VOL,										// Set Heart sound volume for left lower sternal border
    M_SET_HEART_APEX_VOL,										// Set Heart sound volume for Apex
    M_SET_BOWEL_SOUND,											// Set Bowel sound
    /// <summary>
    /// Explicit 33 leaves 30 to 32 unused; adding members before this line changes none of the
    /// later codes, but could collide with this one.
    /// </summary>
    M_SET_BOWEL_VOL=33,										// Set Bowel sound volume
    /// <summary>
    /// Explicit 37 skips 34 to 36; the members that follow count on from here, so M_AUSCULTATE_EN
    /// is 43.
    /// </summary>
    M_SET_VOCAL_SOUND=37,											// Set Vocal resonance sound
    M_SET_VOCAL_VOL,												// Set Vocal resonance volume
    M_SET_OPT_SOUND,											// Set Opt-in sound sample
    M_SET_BPARM_SOUND,											// Set Bparm-in sound sample
    M_SET_OPT_VOL,										   	// Set opt-in sound sample volume
    M_SETBPARM_VOL,										  	// Set Bparm-in sound sample volume
    M_AUSCULTATE_EN											// Enables automatic set breathing sound based on lung parameters
}
