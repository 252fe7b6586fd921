    public enum T_CPR_TYPES
    {
        M_COMPR_SAMPLES 	= 1,
        M_REQ_VENT_SAMPLES  = 2,
        M_VENT_SAMPLES      = 3,
        M_CPR_PULSE         = 4,
        M_CO2_ENABLED       = 5,
        M_PREC_THUMB        = 6
    }

    public enum T_COMMAND_SUB_SIG
    {
        M_COMMAND_CTL 	= 1,
        M_COMMAND_CTLERR 	= 2
    }

    /// <summary>
    /// Values 1 to 45 run in groups of five, one per board in the order head, drug-event or IV,
    /// leg, valve, base. 46 and 47 stand alone. Compressor and pulse each take a block of ten. 68
    /// to 199 are unused.
    /// </summary>
    public enum T_BOOT_TYPES
    {
        M_HEAD_B_ENTER_BOOT = 1,
        M_DRUG_EVENT_B_ENTER_BOOT = 2,
        M_LEG_B_ENTER_BOOT = 3,
        M_VALVE_B_ENTER_BOOT = 4,
        M_BASE_B_ENTER_BOOT = 5,
        M_HEAD_B_PROG_PAGE = 6,
        M_DRUG_EVENT_B_PROG_PAGE = 7,
        M_LEG_B_PROG_PAGE = 8,
        M_VALVE_B_PROG_PAGE = 9,
        M_BASE_B_PROG_DATA = 10,
        M_HEAD_B_BOOT_RESP = 11,
        M_IV_B_BOOT_RESP = 12,
        M_LEG_B_BOOT_RESP = 13,
        M_VALVE_B_BOOT_RESP = 14,
        M_BASE_B_BOOT_RESP = 15,
        M_HEAD_B_EXIT_BOOT = 16,
        M_DRUG_EVENT_B_EXIT_BOOT = 17,
        M_LEG_B_EXIT_BOOT = 18,
        M_VALVE_B_EXIT_BOOT = 19,
        M_BASE_B_EXIT_BOOT = 20,
        M_HEAD_B_ERASE_FLASH = 21,
        M_IV_B_ERASE_FLASH = 22,
        M_LEG_B_ERASE_FLASH = 23,
        M_VALVE_B_ERASE_FLASH = 24,
        M_BASE_B_ERASE_FLASH = 25,
        M_HEAD_B_GET_BOOT_VER = 26,
        M_IV_B_GET_BOOT_VER = 27,
        M_LEG_B_GET_BOOT_VER = 28,
        M_VALVE_B_GET_BOOT_VER = 29,
        M_BASE_B_GET_BOOT_VER = 30,
        M_HEAD_B_GET_BOOT_VER_RESP = 31,
        M_IV_B_GET_BOOT_VER_RESP = 32,
        M_LEG_B_GET_BOOT_VER_RESP = 33,
        M_VALVE_B_GET_BOOT_VER_RESP = 34,
        M_BASE_B_GET_BOOT_VER_RESP = 35,
        M_HEAD_B_ENABLE_USER_PROG = 36,
        M_IV_B_ENABLE_USER_PROG = 37,
        M_LEG_B_ENABLE_USER_PROG = 38,
        M_VALVE_B_ENABLE_USER_PROG = 39,
        M_BASE_B_ENABLE_USER_PROG = 40,
        M_HEAD_B_PROG_ROW = 41,
        M_IV_B_PROG_ROW = 42,
        M_LEG_B_PROG_ROW = 43,
        M_VALVE_B_PROG_ROW = 44,
        M_BASE_B_REBOOT = 45,
        M_FS_REQ_VER = 46,
        M_FS_RESP_VER = 47,
        M_COMPRESSOR_B_ENTER_BOOT = 48,
        M_COMPRESSOR_B_PROG_PAGE = 49,
        M_COMPRESSOR_B_PROG_DATA = 50,
        M_COMPRESSOR_B_BOOT_RESP = 51,
        M_COMPRESSOR_B_EXIT_BOOT = 52,
        M_COMPRESSOR_B_ERASE_FLASH = 53,
        M_COMPRESSOR_B_GET_BOOT_VER = 54,
        M_COMPRESSOR_B_GET_BOOT_VER_RESP = 55,
        M_COMPRESSOR_B_ENABLE_USER_PROG = 56,
        M_COMPRESSOR_B_PROG_ROW = 57,
        M_PULSE_B_ENTER_BOOT = 58,
        M_PULSE_B_PROG_PAGE = 59,
        M_PULSE_B_PROG_DATA = 60,
        M_PULSE_B_BOOT_RESP = 61,
        M_PULSE_B_EXIT_BOOT = 62,
        M_PULSE_B_ERASE_FLASH = 63,
        M_PULSE_B_GET_BOOT_VER = 64,
        M_PULSE_B_GET_BOOT_VER_RESP = 65,
        M_PULSE_B_ENABLE_USER_PROG = 66,
        M_PULSE_B_PROG_ROW = 67,

        /// <summary>
        /// The test board values start at 200, apart from the other blocks, so new board blocks can
        /// grow up to 199 without colliding.
        /// </summary>
        M_TEST_B_ENTER_BOOT = 200,
        M_TEST_B_PROG_PAGE = 201,
        M_TEST_B_BOOT_RESP = 202,
        M_TEST_B_EXIT_BOOT = 203
    }

    public enum T_BOOT_RESP
    {
        /// <summary>
        /// Zero means failure, so a default or zeroed response value reads as BOOT_RESP_FAIL.
        /// </summary>
        BOOT_RESP_FAIL 	= 0,
        BOOT_RESP_SUCCESS 	= 1,
        BOOT_RESP_VER = 2,
        BOOT_RESP_REQ_RETRANSMIT = 3
    }

    public enum T_BUS_ERR
    {
        /// <summary>
        /// M_RESEND is 0, the default value of this enum.
        /// </summary>
        M_RESEND 	= 0,
        M_DRUG_EVENT_NO_DEVICE = 1,
        M_HEAD_NO_DEVICE = 2,
        M_VALVE_NO_DEVICE = 3,
        M_LEG_NO_DEVICE = 4,
        M_IV_B_MSG_RESP = 5,
        M_HEAD_B_MSG_RESP = 6,
        M_VALVE_B_MSG_RESP = 7,
        M_LEG_B_MSG_RESP = 8
    }

    public enum T_ADDRESSPTR_TYPES
    {
        M_DATAPACKET 	= 1,
        M_PACKETLIST 	= 2,
        M_BOOTPACKET = 3
    }
    /// <summary>
    /// One response flag per board plus one for the FPGA update; all are false in
    /// default(T_BOOT_CTRL).
    /// </summary>
    public struct T_BOOT_CTRL
    {
        public bool HeadBoardBootResp;
        public bool ValveBoardBootResp;
        public bool IVBoardBootResp;
        public bool LegBoardBootResp;
        public bool FPGAUpdateResp;
        public bool CompressorBoardBootResp;
        public bool PulseBoardBootResp;
    }

    public enum T_CALIBRATE_PACING_RESPS
    {
        /// <summary>
        /// Starts at 1; default(T_CALIBRATE_PACING_RESPS) is 0, which names no member.
        /// </summary>
        CALIBRATE_PACING_INIT 	= 1,
        CALIBRATE_PACING_OK 	= 2,
        CALIBRATE_PACING_FAILED 	= 3,
        CALIBRATE_PACING_LOW_RANGE_OUT_OF_LIMIT = 4,
        CALIBRATE_PACING_HIGH_RANGE_OUT_OF_LIMIT = 5,
        CALIBRATE_PACING_GAIN_OUT_OF_LIMIT = 6,
        CALIBRATE_PACING_OFFSET_OUT_OF_LIMIT = 7,
        CALIBRATE_PACING_TIMEOUT = 8,
        CALIBRATE_PACING_LOW_RANGE_CURRENT_OUT_OF_LIMIT = 9,
        CALIBRATE_PACING_HIGH_RANGE_CURRENT_OUT_OF_LIMIT = 10,
        CALIBRATE_PACING_WAITING_FOR_PACING_LOW_RANGE = 11,
        CALIBRATE_PACING_WAITING_FOR_PACING_HIGH_RANGE = 12
    }

    public enum T_CALIBRATE_SHOCK_200_RESPS
    {
        /// <summary>
        /// Unlike T_CALIBRATE_PACING_RESPS, this enum puts its init state at 0, so a default value
        /// reads as INIT here.
        /// </summary>
        CALIBRATE_SHOCK_200_INIT = 0,
        CALIBRATE_SHOCK_200_OK = 1,
        CALIBRATE_SHOCK_200_R1_OUT_OF_LIMIT = 2,
        CALIBRATE_SHOCK_200_TIMEOUT = 3,
        CALIBRATE_SHOCK_200_ENERGY_OUT_OF_LIMIT = 4,
        CALIBRATE_SHOCK_200_WAITING_FOR_SHOCK = 5
    }

    public enum T_BP_SUB_SIG
    {
        M_CALIB_CUFF	= 1,
        M_AUSCULT_GAP	= 2,
        M_BP_MEASURED	= 3,
        M_BP_CUFF_STATUS	= 4,
        M_REQ_CUFF_PRESS = 5,
        M_CUFF_PRESS = 6,
        M_CALIB_CUFF_RESULT = 7
    }

    public enum T_ARM
    {
        M_START_LEFT_ARM_CONVULSION	= 1,
        M_STOP_LEFT_ARM_CONVULSION	= 2,
        M_SET_LEFT_ARM_CONV_SPEED	= 3,
        M_START_RIGHT_ARM_CONVULSION = 4,
        M_STOP_RIGHT_ARM_CONVULSION = 5,
        M_SET_RIGHT_ARM_CONV_SPEED	= 6,
        M_REQ_RIGHT_ARM_CONV_SPEED =7,
        M_RIGHT_ARM_CONV_SPEED = 8,
        M_REQ_LEFT_ARM_CONV_SPEED =9,
        M_LEFT_ARM_CONV_SPEED = 10,
        M_REQ_ARM_TEMPERATURE = 11,
        M_ARM_TEMPERATURE = 12,
        M_SET_LEFT_ARM_CONVULSION = 13,
        M_SET_RIGHT_ARM_CONVULSION = 14
    }

    public enum T_COMP
    {
        M_START_LEAK_TEST = 1,
        M_GET_LEAK_TEST_RESULT = 2,
        M_LEAK_TEST_RESULT = 3,
        M_CONFIG_WRITE = 4,
        M_CONFIG_WRITE_RESULT = 5,
        M_REQ_CONFIG_STATUS = 6,
        M_COMPRESSOR_CONFIG_STATUS = 7,
        M_REQ_COMPRESSOR_ALARMS = 8,
        M_COMPRESSOR_ALARMS = 9
    }

    public enum T_BREATHING
    {
        M_INHALE_START	= 1, // command from us to lungs to do inhalation, i.e. lungs will lose air
        M_SET_BREATHING_RATE = 2, // Sets the rate of the breathing cycle (will save the value in EEPROM)
        M_SET_BREATHING_PATTERN	= 3, // command to send a list of pressure values to mimic a breathing pattern
        M_SET_BREATHING_STATUS = 4, // normal resp, irregular resp, no resp or normal resp R wrist only, normal resp L wrist only
        M_EXHALE_START = 5,	// command to task that simulates values from a lung, lungs will gain air
        M_REQ_LUNG_PRESSURE = 6, // request the lungs to send the last lung pressure (T_TYPEMAXMIN)
        M_LUNG_PRESSURE	= 7, // response for the msg above, response data type is T_TYPEMAXMIN
        M_REQ_LUNG_VOLUME = 8, // request the lungs to send the last lung volume (T_TYPE8BIT)
        M_LUNG_VOLUME = 9, 	// response for the msg above, response data type is T_TYPEMAXMIN
        M_REQ_LUNG_DATA_BUFFER = 10, // request a data buffer (not ack/nack style needed) it will use m_data as they send massages
        M_LUNG_DATA_BUFFER = 11,	 // lung data buffer response - as the name says
        M_LUNG_VOL_TM_STAMPED = 12,	// for the this buffer command time is provided returned according to T_TIME_REF_LUNG_VOL
        M_VENT_INCREASE_START = 13, // command to numericaly increase volume by 1 cc
        M_VENT_DECREASE_START = 14, // command to numericaly decrease volume by 1 cc
        M_CLEAR_PNEUMOTHORAX = 15,	// command to clear any pneumothorax coditions
        M_START_BREATH_CYCLE = 16,	// Start the Breath Cycle to displlay the waveform
        M_SET_BREATHING_STRENGTH = 17 //Set the breathing strength, normal 1.0, low = 0.5, high = 2.0.
    }

    public enum RESET_EYE_TYPES
    {
        RESET_EYELID 	= 0,
        RESET_IRIS 	= 1,
        RESET_BOTH = 2
    }

    public enum BOWEL_SOUND_IDs
    {
        BOWEL_HYPOACTIVE = 1,
        BOWEL_HYPERACTIVE = 2,
        BOWEL_BORBORYGMUS = 3,
        BOWEL_NORMAL_BOWEL_20YEAR_OLD = 4,
        BOWEL_NORMAL_BOWEL_60YEAR_OLD = 5,
        BOWEL_CHROHNS_DISEASE = 6,
        BOWEL_DIARRHEA = 7,
        BOWEL_HYPERACTIVE_BOWEL_16YEAR_OLD = 8,
        BOWEL_HYPOACTIVE_BOWEL_CODEINE = 9,
        BOWEL_HYPOACTIVE_BOWEL_POSTOP = 10,
        BOWEL_HYPOACTIVE_BOWEL_PREOP = 11,
        BOWEL_IRRITABLE_BOWEL_SYNDROME = 12,
        BOWEL_ULCERATIVE_COLITIS = 13
    }
    /// <summary>
    /// BS_INHALE is 0, the default value.
    /// </summary>
    public enum T_BR_STATE
    {
        BS_INHALE	= 0,
        BS_EXHALE	= 1
    }
    public enum T_CALIBRATE_200_CMD
    {
        CALIBRATE_200	= 0,
        CALIBRATE_200_FIRST	= 1,
        CALIBRATE_200_LAST	= 2
    }
    public struct T_BATTERIES_STAT
    {
        public byte Batt1ConnStat;
        public byte Batt2ConnStat;
        public ulong Batt1TimeToEmpty;
        public ulong Batt2TimeToEmpty;
        public ulong Batt1RelativeChargeState;
        public ulong Batt2RelativeChargeState;
    }

    /// <summary>
    /// Both primes come first, then pair 1-2 from 1000 and pair 3-4 from 6500. Steps are spaced 500
    /// apart, from 0 to 12000.
    /// </summary>
    public enum T_BLOODVALVE_CAL
    {
        BL_CAL_V12_PRIME = 0,
        BL_CAL_V34_PRIME = 500,
        BL_CAL_V12_INIT =1000,
        BL_CAL_V12_100 = 1500,
        BL_CAL_V12_90 = 2000,
        BL_CAL_V12_80 = 2500,
        BL_CAL_V12_70 = 3000,
        BL_CAL_V12_60 = 3500,
        BL_CAL_V12_50 = 4000,
        BL_CAL_V12_40 = 4500,
        BL_CAL_V12_30 = 5000,
        BL_CAL_V12_20 = 5500,
        BL_CAL_V12_10 = 6000,
        BL_CAL_V34_INIT = 6500,
        BL_CAL_V34_100 = 7000,
        BL_CAL_V34_90 = 7500,
        BL_CAL_V34_80 = 8000,
        BL_CAL_V34_70 = 8500,
        BL_CAL_V34_60 = 9000,
        BL_CAL_V34_50 = 9500,
        BL_CAL_V34_40 = 10000,
        BL_CAL_V34_30 = 10500,
        BL_CAL_V34_20 = 11000,
        BL_CAL_V34_10 = 11500,
        BL_CAL_FINISH = 12000,

        /// <summary>
        /// Result codes start at 50000, far above the last step at 12000, so a value can be told
        /// apart as step or result by range alone.
        /// </summary>
        BL_CAL_FAILED = 50000,
        BL_CAL_SUCCESS = 50001,
        BL_CAL_V12_LOW_FLOW= 50002,
        BL_CAL_V34_LOW_FLOW = 50003,
        BL_CAL_BLTANK_P_ERR = 50004,
        BL_CAL_EE_WRITE_ERR = 50005,
        BL_CAL_EE_READ_ERR = 50006
    }
