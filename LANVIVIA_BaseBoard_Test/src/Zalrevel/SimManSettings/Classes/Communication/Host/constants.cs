/*
 * Declares fixed numeric codes as enumerations, plus one struct of pulse-palpation flags, and
 * contains no logic or shared state. T_SIGNAL holds the top-level signal codes. Most other enums
 * list sub-codes whose names pair with one of its members, such as T_EYE_TYPES with C_EYE or
 * T_LOG_COMMANDS with C_LOG. Many enums start again at 1, so a number means something only
 * together with its enum type. Where values are left implicit, a member's position in the list
 * decides its code, so reordering or inserting members changes the numbers.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

#endregion

namespace Zalrevel.SimManSettings.Classes.Communication.Host
{
    #region Enumerations

    /// <summary>
    /// Types of signals
    /// </summary>
    public enum T_SIGNAL
    {
        /// <summary>
        /// Every member fits in one byte, the largest being 0xFF, so any of them can be cast to
        /// byte without loss. Casting an arbitrary number back to T_SIGNAL does not fail even when
        /// no member has that value, so Enum.IsDefined is needed to tell unknown codes apart.
        /// </summary>
        C_VERSION = 0x01,
        C_DRUG_EVENT = 0x02,
        C_SOUND = 0x03,
        C_ECG = 0x04,
        C_EYE = 0x05,
        C_GENERAL = 0x06,
        C_BOOT = 0x07,
        C_PAT_VITAL_DATA = 0x08,
        C_EVENTS = 0x09,
        C_HEAD = 0x0a,
        C_THROAT = 0x0b,
        C_POWERSAVE = 0x0c,
        C_ARM = 0x0d,
        C_LEG = 0x0e,
        C_MOUTH = 0x0f,
        C_VALVE = 0x10,
        C_BREATHING = 0x11,
        C_POWER = 0x12,
        C_CPR = 0x13,

        C_BP = 0x14,

        C_LOG = 0x15,

        /// <summary>
        /// 0x16 has no member, so C_FILE_TRANSFER does not follow C_LOG directly.
        /// </summary>
        C_FILE_TRANSFER = 0x17,

        C_MANIKIN_FUNCTIONS = 0x18,

        C_COMP = 0x19,

        C_LEGPULSE = 0x1a,

        /// <summary>
        /// From here on every code has the top bit set (0x80 and above), apart from the low run
        /// 0x01–0x1a above.
        /// </summary>
        C_DRUG_EVENT_DATA = 0x81,

        C_PULSE = 0x83,

        /// <summary>
        /// 0x8C through 0x92 form one contiguous run of seven codes. C_HW_VB, C_HW_DB and C_HW_HB
        /// share their suffixes with T_HW_VB_TEST, T_HW_DB_TEST and T_HW_HB_TEST below.
        /// </summary>
        C_ADDRESSPOINTER = 0x8C,
        C_BUS_STAT = 0x8D,
        C_HW_TEST = 0x8E,
        C_HW_VB = 0x8F,
        C_HW_DB = 0x90,
        C_HW_CB = 0x91,
        C_HW_HB = 0x92,

        /// <summary>
        /// The last four members fill 0xFC–0xFF, ending at the largest value a byte can hold.
        /// </summary>
        C_COMMAND = 0xFC,
        C_DEBUG = 0xFD,
        C_TEST = 0xFE,
        S_OSTIMEOUT = 0xFF,
    };//End enum


    /// <summary>
    /// No explicit values, so MT_NONE is 0, which is also the default of an uninitialized field of
    /// this type; MT_COMMAND is 1 and MT_DATA is 2.
    /// </summary>
    public enum T_MSG_TYPE
    {
        MT_NONE,
        MT_COMMAND,
        MT_DATA,
    };

    /// <summary>
    /// Eventsignals codes
    /// </summary>
    public enum T_EVENTS
    {
        /// <summary>
        /// Only the first member is numbered, so the rest follow as 2, 3 and 4, making
        /// M_LEGB_PULSE_EVENTS equal to 4.
        /// </summary>
        M_GET_EVENTS = 1,
        M_EVENTS,
        M_GET_LEGB_PULSE_EVENTS,
        M_LEGB_PULSE_EVENTS,
    };

    /// <summary>
    /// Version signals codes
    /// </summary>
    public enum T_REQ_VERSION_CMD
    {
        /// <summary>
        /// Requests and responses alternate: each request is odd and its response is the next even
        /// value, e.g. M_REQ_VERSION_FPGA 0x0b and M_RESP_VERSION_FPGA 0x0c.
        /// </summary>
        M_REQ_VERSION_BASE_B = 0x01,
        M_RESP_VERSION_BASE_B = 0x02,
        M_REQ_VERSION_DRUG_EV_B = 0x03,
        M_RESP_VERSION_DRUG_EV_B = 0x04,
        M_REQ_VERSION_HEAD_B = 0x05,
        M_RESP_VERSION_HEAD_B = 0x06,
        M_REQ_VERSION_VALVE_B = 0x07,
        M_RESP_VERSION_VALVE_B = 0x08,
        M_REQ_VERSION_LEG_B = 0x09,
        M_RESP_VERSION_LEG_B = 0x0a,
        M_REQ_VERSION_FPGA = 0x0b,
        M_RESP_VERSION_FPGA = 0x0c,
        M_REQ_VERSION_COMP_B = 0x0d,
        M_RESP_VERSION_COMP_B = 0x0e,
        M_REQ_VERSION_PULSE_B = 0x0f,
        M_RESP_VERSION_PULSE_B = 0x10,

    };


    /// <summary>
    /// Drug event command codes
    /// </summary>
    public enum T_DRUG_EVENT_CMD
    {
        /// <summary>
        /// Its only code, 0x01, equals the first code of most other enums here, so the enum type
        /// and not the number tells them apart.
        /// </summary>
        M_SET_DR_EV_DATA_TYPE = 0x01,
    };

    /// <summary>
    /// Drug event Data codes
    /// </summary>
    public enum T_DRUG_EVENT_DATA
    {
        M_REQ_ACK_VOLUME = 0x01,
        M_ACK_VOLUME = 0x02,
        M_REQ_ARM_TAG_ID = 0x03,
        M_ARM_TAG_ID = 0x04,
        /// <summary>
        /// From here the values are implicit: M_CLEAR_VOLUME is 0x05 and each next member adds one,
        /// up to M_SET_CAL_CONSTANT at 0x10. Inserting a member inside this run shifts every later
        /// code in it.
        /// </summary>
        M_CLEAR_VOLUME,
        M_REQ_NUMBER_OF_ARM_ID_TAGS,
        M_NUMBER_OF_ARM_ID_TAGS,
        M_REQ_NUMBER_OF_HEAD_ID_TAGS,
        M_NUMBER_OF_HEAD_ID_TAGS,
        M_REQ_HEAD_TAG_ID,
        M_HEAD_TAG_ID,
        M_CALIBRATE_FLOWSENSOR,
        M_REPORT_FIRST_CAL_LIMIT,
        M_REPORT_SECOND_CAL_LIMIT,
        M_REPORT_THIRD_CAL_LIMIT,
        M_SET_CAL_CONSTANT,
        /* IV new added 090915 */
        M_ARM_TAG_ID_ALL = 0x18,
        /// <summary>
        /// Explicit numbering resumes at 0x18 with M_ARM_TAG_ID_ALL just above, leaving 0x11–0x17
        /// without a member. From there each value is written out, so these codes do not depend on
        /// the implicit run before them.
        /// </summary>
        M_HEAD_TAG_ID_ALL = 0x19,
        M_REQ_ARM_TAG_ID_ALL = 0x1a,
        M_REQ_HEAD_TAG_ID_ALL = 0x1b,
        M_SET_VALVE_CONFIG = 0x1c,
        M_GET_VALVE_CONFIG = 0x1d,
        M_INVERT_DIRECTION = 0x1e,
        M_REQ_POSITION = 0x1f,
        M_POSITION = 0x20,
        M_VALVE_CONFIG = 0x21,
    };


    /// <summary>
    /// Used when we need to identify a heart sound in SimMan3G (TLI + others...).
    /// </summary>
    public enum T_HEART_SOUND_IDs
    {
        /// <summary>
        /// No explicit values: HEART_NORMAL is 0, each next member adds one, and HEART_NO_SOUND is
        /// 16, so the position in this list is the identifier. A default-initialized value is
        /// HEART_NORMAL.
        /// </summary>
        HEART_NORMAL,
        HEART_SYSTOLIC_MURMUR,
        HEART_DIASTOLIC_MURMUR,
        HEART_FRICTION_RUB,
        HEART_MITRAL_VALVE_PROLAPS,
        HEART_AORTIC_STENOSIS,
        HEART_AUSTIN_FLINT_MURMUR,
        HEART_OS70,
        HEART_STILLS_MURMUR,
        HEART_VENTRICULAR_SEPTAL_DEFECT,
        HEART_ATRIAL_SEPTAL_DEFECT,
        HEART_PULMONARY_STENOSIS,
        HEART_EARLY_SYSTOLIC_MURMUR,
        HEART_HOLOSYSTOLIC_MURMUR,
        HEART_CONTINUOUS_MURMUR,
        HEART_GALLOP,
        HEART_NO_SOUND,
    }

    /// <summary>
    /// Eye command codes
    /// </summary>
    public enum T_EYE_TYPES
    {
        /// <summary>
        /// Codes 0x01–0x0f are all used, one per member, with no gap.
        /// </summary>
        M_SET_EYELID_POSITION = 0x01,
        M_SET_EYELID_BLINK_SPEED = 0x02,
        M_SET_EYELID_CAN_BLINK = 0x03,
        M_DO_EYELID_VIBRATE = 0x04,
        M_DO_EYELID_BLINK = 0x05,
        M_SET_IRIS_ADAPTION = 0x06,
        M_SET_IRIS_MODE = 0x07,
        M_SET_IRIS_SIZE = 0x08,
        M_REQ_IRIS_LIGHT_SENSOR_VALUE = 0x09,
        M_IRIS_LIGHT_SENSOR_VALUE = 0x0a,
        M_EYE_CALIBRATE = 0x0b,
        M_EYE_RESET = 0x0c,
        M_SET_EYELID_FREE_MODE = 0x0d,
        M_SET_IRIS_ADJUST_CONSTRICTED = 0x0e,
        M_SET_IRIS_ADJUST_DILATED = 0x0f,

    };

    /// <summary>
    /// General command codes
    /// </summary>
    public enum T_GENERAL_TYPES
    {
        /// <summary>
        /// Requests sit directly before their responses, e.g. M_SESSION_TIMER_REQ_STATE 0x02 then
        /// M_SESSION_TIMER_RESP_STATE 0x03. The codes run without gaps up to M_RESET_BASEBOARD at
        /// 0x0f.
        /// </summary>
        M_SESSION_TIMER_RESET = 0x01,
        M_SESSION_TIMER_REQ_STATE = 0x02,
        M_SESSION_TIMER_RESP_STATE = 0x03,
        M_SESSION_TIMER_SET_STATE = 0x04,
        M_SESSION_TIMER_REQ_TICKS_MS = 0x05,
        M_SESSION_TIMER_RESP_TICKS_MS = 0x06,
        M_SESSION_TIMER_SET_TICKS_MS = 0x07,
        M_SESSION_TIMER_REQ_MS_TICK_CONST = 0x08,
        M_SESSION_TIMER_RESP_MS_TICK_CONST = 0x09,
        M_SLAVE_REQ_CONNECTED = 0x0a,
        M_SLAVE_RESP_CONNECTED = 0x0b,
        M_SESSION_PAUSE_TICK = 0x0c,
        M_REQUEST_M_REQ_URINARY_CATHETER = 0x0d,
        M_URINARY_CATHETER = 0x0e,
        M_RESET_BASEBOARD = 0x0f,

        /// <summary>
        /// 0x10–0x13 have no member. The serial-number group pairs each command with a response one
        /// higher, e.g. M_READ_SERIAL 0x14 and M_READ_SERIAL_RESPONSE 0x15.
        /// </summary>
        M_READ_SERIAL = 0x14,
        M_READ_SERIAL_RESPONSE = 0x15,
        M_STORE_SERIAL = 0x16,
        M_STORE_SERIAL_RESPONSE = 0x17,
    };

    /// <summary>
    /// Commands for head board
    /// </summary>
    public enum T_HEAD_TYPES
    {
        /// <summary>
        /// M_REQ_NECK_TILT and M_NECK_TILT are consecutive, 0x01 and 0x02, like the request/reply
        /// pairs in the other enums.
        /// </summary>
        M_REQ_NECK_TILT = 0x01,
        M_NECK_TILT = 0x02,
        M_SET_CERVICAL_PRESSURE = 0x03,
    };

    /// <summary>
    /// Command for left/right leg messaging
    /// </summary>
    public enum T_LEG
    {
        /// <summary>
        /// Codes 0x01 to 0x0e are used with no gap; requests and their replies are adjacent, such
        /// as M_REQ_LEG_TEMPERATURE 0x09 and M_LEG_TEMPERATURE 0x0a.
        /// </summary>
        M_REQ_PRESSURE = 0x01,
        M_PRESSURE = 0x02,
        M_ENABLE_PRESSURE_CTRL = 0x03,
        M_DISABLE_PRESSURE_CTRL = 0x04,
        M_SET_UPPER_PRESSURE_LIMIT = 0x05,
        M_SET_LOWER_PRESSURE_LIMIT = 0x06,
        M_START_COMPRESSOR = 0x07,
        M_STOP_COMPRESSOR = 0x08,
        M_REQ_LEG_TEMPERATURE = 0x09,
        M_LEG_TEMPERATURE = 0x0a,

        M_REQ_COMPRESSOR_ON_TIME = 0x0b,
        M_COMPRESSOR_ON_TIME = 0x0c,

        M_REQ_COMPRESSOR_STATE = 0x0d,
        M_COMPRESSOR_STATE = 0x0e,
    };

    /// <summary>
    /// Command for tongue and airwaymovment
    /// </summary>
    public enum T_MOUTH_TYPES
    {
        M_SET_TOUNGE_PRESSURE = 0x01,
        /// <summary>
        /// M_REQ_JAW_POSITION 0x02 and M_JAW_POSITION 0x03 form a request and its reply between two
        /// setters.
        /// </summary>
        M_REQ_JAW_POSITION = 0x02,
        M_JAW_POSITION = 0x03,
        M_SET_TRISMUS_PRESSURE = 0x04,
        M_SET_BLUELIP_STRENGTH = 0x05,
    };


    /// <summary>
    /// Patient vital data codes
    /// </summary>
    public enum T_PAT_VITAL_DATA
    {
        M_SET_HEART_RATE = 0x01,
        /// <summary>
        /// M_SET_BP at 0x02 sits beside separate systolic and diastolic setters at 0x03 and 0x04.
        /// </summary>
        M_SET_BP = 0x02,
        M_SET_SYSTOLIC_BP = 0x03,
        M_SET_DIASTOLIC_BP = 0x04,

    };

    /// <summary>
    /// Power command codes
    /// </summary>
    public enum T_POWER
    {
        /// <summary>
        /// Battery queries pair a request with its reply one higher, e.g. M_BATTERY_REQ_VOLTAGE
        /// 0x0d and M_BATTERY_VOLTAGE 0x0e.
        /// </summary>
        M_BASE_B_POWER_OFF = 0x01,
        M_BASE_B_WLAN_ONOFF = 0x02,
        M_BATTERY_REQ_AVG_TIME_TO_EMPTY = 0x03,
        M_BATTERY_AVG_TIME_TO_EMPTY = 0x04,
        M_BATTERY_REQ_REMAINING_CAPACITY = 0x05,
        M_BATTERY_REMAINING_CAPACITY = 0x06,
        M_BATTERY_REQ_RELATIVE_CHARGE_STATE = 0x07,
        M_BATTERY_RELATIVE_CHARGE_STATE = 0x08,
        M_BATTERY_REQ_TIME_TO_EMPTY = 0x09,
        M_BATTERY_TIME_TO_EMPTY = 0x0a,
        M_BATTERY_REQ_TEMPERATURE = 0x0b,
        M_BATTERY_TEMPERATURE = 0x0c,
        M_BATTERY_REQ_VOLTAGE = 0x0d,
        M_BATTERY_VOLTAGE = 0x0e,
        M_BATTERY_REQ_CURRENT = 0x0f,
        M_BATTERY_CURRENT = 0x10,
        M_BATTERY_REQ_AVG_CURRENT = 0x11,
        M_BATTERY_AVG_CURRENT = 0x12,

        /// <summary>
        /// 0x13–0x16 have no member, and numbering resumes here at 0x17 with the same request/reply
        /// pairing.
        /// </summary>
        M_BATTERY_REQ_STATUS = 0x17,
        M_BATTERY_STATUS = 0x18,
        M_BATTERY_REQ_CYCLE_COUNT = 0x19,
        M_BATTERY_CYCLE_COUNT = 0x1a,
        M_BATTERY_REQ_DESIGN_CAPACITY = 0x1b,
        M_BATTERY_DESIGN_CAPACITY = 0x1c,
        M_BATTERY_REQ_DESIGN_VOLTAGE = 0x1d,
        M_BATTERY_DESIGN_VOLTAGE = 0x1e,
        M_BATTERY_REQ_MANUFACURER_DATE = 0x1F,
        M_BATTERY_MANUFACURER_DATE = 0x20,
        M_BATTERY_REQ_SERIALNUMBER = 0x21,
        M_BATTERY_SERIALNUMBER = 0x22,

        /// <summary>
        /// From 0x23 the codes no longer keep a strict request/reply pattern; several stand alone.
        /// </summary>
        M_FS_SHUTDOWN = 0x23,
        M_SOM_SHUTDOWN = 0x24,
        M_BATTERIES_AVG_TIME_TO_EMPTY = 0x25,
        M_BATTERIES_RELATIVE_CHARGE_STATE = 0x26,
        M_BATTERIES_STATUS = 0x27,
        M_BATTERY_SET_CHARGE = 0x28,
        M_BATTERY_ALARM = 0x29,
        M_GET_POWER_ONBOARD_STATUS = 0x2A,
        M_POWER_ONBOARD_STATUS = 0x2B,
        M_TEMP_POWERDOWN_1MIN = 0x2c,
        /// <summary>
        /// 0x2d–0x2f are unused, so M_SET_RFID_ON_OFF starts again at 0x30.
        /// </summary>
        M_SET_RFID_ON_OFF = 0x30,
        M_GET_BASE_BOARD_TEMP = 0x31,
        M_BASE_BOARD_TEMP = 0x32,
        M_BATTERY_REQ_FULL_CAPACITY = 0x33,
        M_BATTERY_FULL_CAPACITY = 0x34,
        M_BASE_BOARD_SHUTDOWN = 0x35,
    };

    /// <summary>
    /// Power saver command codes
    /// </summary>
    public enum T_POWERSAVE
    {
        M_ENTER_POWERSAVE_MODE = 0x01,
        M_EXIT_POWERSAVE_MODE = 0x02,
        M_SET_IV_POWER_REDUCTION = 0x03,
        /// <summary>
        /// M_GET_IV_POWER_REDUCTION 0x04 and M_IV_POWER_REDUCTION 0x05 form a query and its reply.
        /// </summary>
        M_GET_IV_POWER_REDUCTION = 0x04,
        M_IV_POWER_REDUCTION = 0x05
    };

    /// <summary>
    /// ECG command codes
    /// </summary>
    public enum T_ECG
    {
        /// <summary>
        /// All 18 codes from 0x01 to 0x12 are used with no gap.
        /// </summary>
        M_ECG_DATA = 0x01,
        M_ECG_COMMAND = 0x02,
        M_ECG_HEARTBEAT = 0x03,
        M_PACING_THRESHOLD = 0x04,
        M_ACCEPTED_PACING_OCCURRED = 0x05,
        M_NOT_ACCEPTED_PACING_OCCURRED = 0x06,
        M_DEFIB_OCCURRED = 0x07,
        M_PACING_SIGNAL = 0x08,
        M_BUFFER = 0x09,
        M_CALIBRATE_SHOCK_200 = 0x0a,
        M_CALIBRATE_SHOCK_200_RESP = 0x0b,
        M_ECG_TEST_PWM_DC = 0x0c,
        M_DISABLE_PULSE_SIM = 0x0d,
        M_ENABLE_PULSE_SIM = 0x0e,
        M_CALIBRATE_PACING = 0x0f,
        M_CALIBRATE_PACING_RESP = 0x10,
        M_CALIBRATE_PACING_PACING_LOW_RANGE_APPLIED = 0x11,
        M_CALIBRATE_PACING_PACING_HIGH_RANGE_APPLIED = 0x12,
    };

    /// <summary>
    /// ECG Sub signal codes
    /// </summary>
    public enum T_ECG_SUB_SIG
    {
        /// <summary>
        /// This has the same name and value, M_ECG_DATA = 0x01, as the member in T_ECG. The two are
        /// different types, so comparing them needs a cast to an integer first.
        /// </summary>
        M_ECG_DATA = 0x01,
    };

    /// <summary>
    /// Only the first member is numbered and the rest count up by one, so M_TEST_VALVE_BOOTLOADER
    /// is 12, M_GET_NET_STAT 19 and M_PUT_TASK_LIST_IV 27. Blank lines in the list do not skip
    /// numbers, but inserting or removing a member renumbers everything after it.
    /// </summary>
    public enum T_DEBUG_SUB_SIG
    {
        M_DEBUG_TXT_OUT = 0x01,
        M_I2C_TEST_SIG,
        M_I2C_SEND,
        M_TEST_NETW_TEST,
        M_TEST_PING,
        M_TEST_GET_CPU_LOAD,
        M_TEST_USERLED_FLIP,
        M_TEST_ETH_SER,
        M_SET_SOUND_CLOCK,
        M_SET_SPI_SOUND_CLK,
        M_TEST_DHRYSTONE,
        M_TEST_VALVE_BOOTLOADER,

        M_REQ_STACK_USAGE_INFO,
        M_STACK_USAGE_INFO,
        M_REQ_EYELID_AD_VALUE,
        M_EYELID_AD_VALUE,
        M_REQ_IRIS_AD_VALUE,
        M_IRIS_AD_VALUE,
        M_GET_NET_STAT,

        M_START_AD_NOISE_INV,
        M_REQ_BALLOON_AD_PRESSURE,

        M_BALLOON_AD_PRESSURE,
        M_REQ_EYELID_PWM,
        M_EYELID_PWM,
        M_TEST_CPU_LOAD,
        M_SET_EYELID_PID,
        M_PUT_TASK_LIST_IV,
    };



    /// <summary>
    /// File transfer command codes
    /// </summary>
    public enum T_FILE_TRANSFER_TYPES
    {
        /// <summary>
        /// Implicit numbering gives START 1, DATA 2, END 3, RESP 4 and SIZE 5.
        /// </summary>
        M_FT_FILE_TO_BASE_B_START = 0x01,
        M_FT_FILE_TO_BASE_B_DATA,
        M_FT_FILE_TO_BASE_B_END,
        M_FT_FILE_TO_BASE_B_RESP,
        M_FT_FILE_TO_BASE_B_SIZE,

    };

    /// <summary>
    /// Log command codes
    /// </summary>
    public enum T_LOG_COMMANDS
    {
        /// <summary>
        /// 0x06 has no member; M_RESET_COMPRESSOR_TIME_SINCE_REPLACED is set explicitly to 0x07.
        /// </summary>
        M_REQ_LOG = 0x01,
        M_RESP_LOG = 0x02,
        M_FLUSH_LOG = 0x03,
        M_REQ_SUMLOG = 0x04,
        M_RESP_SUMLOG = 0x05,
        M_RESET_COMPRESSOR_TIME_SINCE_REPLACED = 0x07,
    };

    /// <summary>
    /// Manikin functions command codes
    /// </summary>
    public enum T_MANIKIN_FUNCTIONS
    {
        /// <summary>
        /// The values are implicit from 1. The per-board GET codes are 3–7, the matching replies
        /// 8–12 in the same board order, and the SET codes 13–17. A reply is therefore its GET code
        /// plus 5 and a setter its GET code plus 10, e.g. leg board 5, 10 and 15. M_MANIKIN_TYPE
        /// ends the list at 21.
        /// </summary>
        M_GET_MANIKIN_FUNCTIONS = 0x01,
        M_MANIKIN_FUNCTIONS,
        M_GET_HEAD_BOARD_FUNCTIONS,
        M_GET_IV_BOARD_FUNCTIONS,
        M_GET_LEG_BOARD_FUNCTIONS,
        M_GET_VALVE_BOARD_FUNCTIONS,
        M_GET_BASE_BOARD_FUNCTIONS,
        M_HEAD_BOARD_FUNCTIONS,
        M_IV_BOARD_FUNCTIONS,
        M_LEG_BOARD_FUNCTIONS,
        M_VALVE_BOARD_FUNCTIONS,
        M_BASE_BOARD_FUNCTIONS,
        M_SET_HEAD_BOARD_FUNCTIONS,
        M_SET_IV_BOARD_FUNCTIONS,
        M_SET_LEG_BOARD_FUNCTIONS,
        M_SET_VALVE_BOARD_FUNCTIONS,
        M_SET_BASE_BOARD_FUNCTIONS,
        M_SET_MANIKIN_FUNCTIONS,
        M_SET_MANIKIN_TYPE,
        M_GET_MANIKIN_TYPE,
        M_MANIKIN_TYPE
    };

    //---------------------------------------------------------------
    // HW TEST SUB SIGNALS DEFINITIONS
    //---------------------------------------------------------------

    public enum T_HW_VB_TEST
    {

        /// <summary>
        /// The first member is written in decimal and the rest in hex. The codes are consecutive
        /// from 0x01 to 0x18, with requests directly before their replies, e.g. M_REQ_FLOW 0x10 and
        /// M_FLOW 0x11.
        /// </summary>
        M_REQ_EEPROM_STATUS = 1,
        M_EEPROM_STATUS = 0x02,
        M_REQ_HW_REV = 0x03,
        M_HW_REV = 0x04,
        M_CAL_PRESSURES = 0x05,
        M_REQ_P_CAL_RESULT = 0x06,
        M_P_CAL_RESULT = 0x07,
        M_REQ_PRESSURES = 0x08,
        M_PRESSURES = 0x09,
        M_STEPPER_MOTOR_LEFT = 0x0A,
        M_STEPPER_MOTOR_RIGHT = 0x0B,
        M_CLOSE_VALVES = 0x0C,
        M_OPEN_VALVES = 0x0D,
        M_REQ_TEMP_BOARD = 0x0E,
        M_TEMP_BOARD = 0x0F,
        M_REQ_FLOW = 0x10,
        M_FLOW = 0x11,
        M_SET_OSC = 0x12,
        M_STOP_OSC = 0x13,
        M_REQ_PF_STATUS = 0x14,
        M_PF_STATUS = 0x15,
        M_CAL_STOMACH_INFLATION = 0x16,
        M_CAL_STOMACH_INFLATION_RESULT = 0x17,
        M_START_BLOODVALVES_CALIBRATION = 0x18,


    };

    /// <summary>
    /// The values run without gaps from 0x01 up to M_SEL_RFID_ANTENNA at 0x3B. The first four
    /// codes, EEPROM status and hardware revision with their replies, have the same numbers as in
    /// T_HW_VB_TEST and T_HW_HB_TEST.
    /// </summary>
    public enum T_HW_DB_TEST
    {
        M_REQ_EEPROM_STATUS_DB = 1,
        M_EEPROM_STATUS_DB = 0x02,
        M_REQ_HW_REV_DB = 0x03,
        M_HW_REV_DB = 0x04,
        M_SET_PULSE1_DRIVE_10L_DB = 0x05,
        M_SET_PULSE1_DRIVE_10H_DB = 0x06,
        M_REQ_PULSE1_FREQ_DB = 0x07,
        M_PULSE1_FREQ_DB = 0x08,
        M_SET_PULSE2_DRIVE_10L_DB = 0x09,
        M_SET_PULSE2_DRIVE_10H_DB = 0x0A,
        M_REQ_PULSE2_FREQ_DB = 0x0B,
        M_PULSE2_FREQ_DB = 0x0C,
        M_SET_SPASM1_P25_DB = 0x0D,
        M_SET_SPASM1_P75_DB = 0x0E,
        M_SET_SPASM1_M25_DB = 0x0F,
        M_SET_SPASM1_M75_DB = 0x10,
        M_REQ_SPASM1_FB_DB = 0x11,
        M_SPASM1_FB_DB = 0x12,
        M_SET_SPASM2_P25_DB = 0x13,
        M_SET_SPASM2_P75_DB = 0x14,
        M_SET_SPASM2_M25_DB = 0x15,
        M_SET_SPASM2_M75_DB = 0x16,
        M_REQ_SPASM2_FB_DB = 0x17,
        M_SPASM2_FB_DB = 0x18,
        M_SET_VALVES_OFF_DB = 0x19,
        M_SET_VALVE1_L_DB = 0x1A,
        M_SET_VALVE1_H_DB = 0x1B,
        M_SET_VALVE2_L_DB = 0x1C,
        M_SET_VALVE2_H_DB = 0x1D,
        M_REQ_FLOW_DB = 0x1E,
        M_FLOW_DB = 0x1F,
        M_REQ_RS232_STATUS_DB = 0x20,
        M_RS232_STATUS_DB = 0x21,
        /// <summary>
        /// Seven MPX channels each get a low and a high setter in consecutive pairs from 0x22 to
        /// 0x2F; channel n is at 0x20 + 2n and 0x21 + 2n, e.g. channel 4 at 0x28 and 0x29.
        /// </summary>
        M_SET_MPX1_L_DB = 0x22,
        M_SET_MPX1_H_DB = 0x23,
        M_SET_MPX2_L_DB = 0x24,
        M_SET_MPX2_H_DB = 0x25,
        M_SET_MPX3_L_DB = 0x26,
        M_SET_MPX3_H_DB = 0x27,
        M_SET_MPX4_L_DB = 0x28,
        M_SET_MPX4_H_DB = 0x29,
        M_SET_MPX5_L_DB = 0x2A,
        M_SET_MPX5_H_DB = 0x2B,
        M_SET_MPX6_L_DB = 0x2C,
        M_SET_MPX6_H_DB = 0x2D,
        M_SET_MPX7_L_DB = 0x2E,
        M_SET_MPX7_H_DB = 0x2F,
        M_REQ_TEMP_BOARD_DB = 0x30,
        M_TEMP_BOARD_DB = 0x31,
        M_REQ_TEMP_EXT1_DB = 0x32,
        M_TEMP_EXT1_DB = 0x33,
        M_REQ_TEMP_EXT2_DB = 0x34,
        M_TEMP_EXT2_DB = 0x35,
        M_SET_OSC_DB = 0x36,
        M_STOP_OSC_DB = 0x37,
        M_REQ_PF_STATUS_DB = 0x38,
        M_PF_STATUS_DB = 0x39,
        M_RFID_ONOFF = 0x3A,
        M_SEL_RFID_ANTENNA = 0x3B,

    };

    /// <summary>
    /// The values run without gaps from 0x01 to 0x54.
    /// </summary>
    public enum T_HW_HB_TEST
    {

        M_REQ_EEPROM_STATUS_HB = 1,
        M_EEPROM_STATUS_HB = 0x02,
        M_REQ_HW_REV_HB = 0x03,
        M_HW_REV_HB = 0x04,
        M_SET_VALVES_OFF_HB = 0x05,
        /// <summary>
        /// Ten valves each get a low and a high setter in consecutive pairs; valve n is at 0x04 +
        /// 2n and 0x05 + 2n, e.g. valve 3 at 0x0A and 0x0B and valve 10 at 0x18 and 0x19.
        /// </summary>
        M_SET_VALVE1_L_HB = 0x06,
        M_SET_VALVE1_H_HB = 0x07,
        M_SET_VALVE2_L_HB = 0x08,
        M_SET_VALVE2_H_HB = 0x09,
        M_SET_VALVE3_L_HB = 0x0A,
        M_SET_VALVE3_H_HB = 0x0B,
        M_SET_VALVE4_L_HB = 0x0C,
        M_SET_VALVE4_H_HB = 0x0D,
        M_SET_VALVE5_L_HB = 0x0E,
        M_SET_VALVE5_H_HB = 0x0F,
        M_SET_VALVE6_L_HB = 0x10,
        M_SET_VALVE6_H_HB = 0x11,
        M_SET_VALVE7_L_HB = 0x12,
        M_SET_VALVE7_H_HB = 0x13,
        M_SET_VALVE8_L_HB = 0x14,
        M_SET_VALVE8_H_HB = 0x15,
        M_SET_VALVE9_L_HB = 0x16,
        M_SET_VALVE9_H_HB = 0x17,
        M_SET_VALVE10_L_HB = 0x18,
        M_SET_VALVE10_H_HB = 0x19,
        /// <summary>
        /// Lid and iris setters come in groups of P25, P75, M25 and M75, four codes per item in
        /// left-then-right order, from 0x1A to 0x29. The lips have only the two P variants at 0x36
        /// and 0x37.
        /// </summary>
        M_SET_LIDL_P25_HB = 0x1A,
        M_SET_LIDL_P75_HB = 0x1B,
        M_SET_LIDL_M25_HB = 0x1C,
        M_SET_LIDL_M75_HB = 0x1D,
        M_SET_LIDR_P25_HB = 0x1E,
        M_SET_LIDR_P75_HB = 0x1F,
        M_SET_LIDR_M25_HB = 0x20,
        M_SET_LIDR_M75_HB = 0x21,
        M_SET_IRISL_P25_HB = 0x22,
        M_SET_IRISL_P75_HB = 0x23,
        M_SET_IRISL_M25_HB = 0x24,
        M_SET_IRISL_M75_HB = 0x25,
        M_SET_IRISR_P25_HB = 0x26,
        M_SET_IRISR_P75_HB = 0x27,
        M_SET_IRISR_M25_HB = 0x28,
        M_SET_IRISR_M75_HB = 0x29,
        M_REQ_LIDL_HB = 0x2A,
        M_LIDL_HB = 0x2B,
        M_REQ_LIDR_HB = 0x2C,
        M_LIDR_HB = 0x2D,
        M_REQ_IRISL_HB = 0x2E,
        M_IRISL_HB = 0x2F,
        M_REQ_IRISR_HB = 0x30,
        M_IRISR_HB = 0x31,
        M_REQ_LIGHTL_HB = 0x32,
        M_LIGHTL_HB = 0x33,
        M_REQ_LIGHTR_HB = 0x34,
        M_LIGHTR_HB = 0x35,
        M_SET_LIPS_P25_HB = 0x36,
        M_SET_LIPS_P75_HB = 0x37,
        M_REQ_TEMP_BOARD1_HB = 0x38,
        M_TEMP_BOARD1_HB = 0x39,
        M_REQ_TEMP_BOARD2_HB = 0x3A,
        M_TEMP_BOARD2_HB = 0x3B,
        M_REQ_TEMP_EXT1_HB = 0x3C,
        M_TEMP_EXT1_HB = 0x3D,
        M_REQ_TEMP_EXT2_HB = 0x3E,
        M_TEMP_EXT2_HB = 0x3F,
        M_REQ_NECK_HB = 0x40,
        M_NECK_HB = 0x41,
        M_REQ_JAW_STATUS_HB = 0x42,
        M_JAW_STATUS_HB = 0x43,
        M_REQ_PRESS1_HB = 0x44,
        M_PRESS1_HB = 0x45,
        M_REQ_PRESS2_HB = 0x46,
        M_PRESS2_HB = 0x47,
        M_REQ_PRESS3_HB = 0x48,
        M_PRESS3_HB = 0x49,
        M_REQ_PRESS4_HB = 0x4A,
        M_PRESS4_HB = 0x4B,
        M_REQ_PRESS5_HB = 0x4C,
        M_PRESS5_HB = 0x4D,
        M_REQ_CAL_RESULT_HB = 0x4E,
        M_CAL_RESULT_HB = 0x4F,
        M_SET_OSC_HB = 0x50,
        M_STOP_OSC_HB = 0x51,
        M_REQ_PF_STATUS_HB = 0x52,
        M_PF_STATUS_HB = 0x53,
        M_SET_REGPARAMS_HB = 0x54,

    };

    /// <summary>
    /// Event codes
    /// </summary>
    public enum T_EVENT_ENUM
    {

        /// <summary>
        /// Zero means no event. Error codes run 1–31 without gaps and status codes 100–109, so
        /// 32–99 have no member and the ERROR and STATUS names split at 100.
        /// </summary>
        eEVENT_NO_EVENT = 0x00,
        eEVENT_ERROR_RIGHT_EYELID_NOT_MOVING = 1,
        eEVENT_ERROR_RIGHT_IRIS_NOT_MOVING = 2,
        eEVENT_ERROR_LEFT_EYELID_NOT_MOVING = 3,
        eEVENT_ERROR_LEFT_IRIS_NOT_MOVING = 4,
        eEVENT_ERROR_FLOW_METER_CALIBRATION = 5,
        eEVENT_ERROR_HIGH_TEMPERATURE1 = 6,
        eEVENT_ERROR_HIGH_TEMPERATURE2 = 7,
        eEVENT_ERROR_PNEUMATHORAX_R_LEAKAGE = 8,
        eEVENT_ERROR_PNEUMATHORAX_L_LEAKAGE = 9,
        eEVENT_ERROR_RIGHT_CONVULSION_MOTOR_STUCK = 10,
        eEVENT_ERROR_LEFT_CONVULSION_MOTOR_STUCK = 11,
        eEVENT_ERROR_EEPROM_READ = 12,
        eEVENT_ERROR_EEPROM_WRITE = 13,
        eEVENT_ERROR_FLOW_METER = 14,
        eEVENT_ERROR_EYELID_MOTOR_STUCK = 15,
        eEVENT_ERROR_EYELID_MOTOR_SHUTDOWN = 16,
        eEVENT_ERROR_IRIS_MOTOR_STUCK = 17,
        eEVENT_ERROR_IRIS_MOTOR_SHUTDOWN = 18,
        eEVENT_ERROR_LEFT_AIRWAY_MOTOR_STUCK = 19,
        eEVENT_ERROR_RIGHT_AIRWAY_MOTOR_STUCK = 20,
        eEVENT_ERROR_CHESTRISE_CTRL_ERROR = 21,
        eEVENT_ERROR_EYELID_CALIBRATION_LEFT_EYE = 22,
        eEVENT_ERROR_EYELID_CALIBRATION_RIGHT_EYE = 23,
        eEVENT_ERROR_EYELID_CALIBRATION_BOTH_EYES = 24,
        eEVENT_ERROR_IRIS_CALIBRATION_LEFT_EYE = 25,
        eEVENT_ERROR_IRIS_CALIBRATION_RIGHT_EYE = 26,
        eEVENT_ERROR_IRIS_CALIBRATION_BOTH_EYES = 27,

        eEVENT_ERROR_COMPRESSOR_LEAKAGE_ALARM = 28,
        eEVENT_ERROR_COMPRESSOR_SHUTDOWN = 29,
        eEVENT_ERROR_COMPRESSOR_LOW_PRESSURE = 30,
        eEVENT_ERROR_BLOOD_VALVES = 31,
        /* Status code */
        eEVENT_STATUS_JAW_POSITION = 100,
        /// <summary>
        /// The status block begins at 100 with eEVENT_STATUS_JAW_POSITION just above and continues
        /// one by one to 109.
        /// </summary>
        eEVENT_STATUS_NECK_TILT_POSITION = 101,
        eEVENT_STATUS_FLOW_METER_CALIBRATION_OK = 102,
        eEVENT_STATUS_CATHERIZATION = 103,
        eEVENT_STATUS_STOMACH_INFLATION = 104,
        eEVENT_STATUS_PNEUMATHORAX_R_NEEDLE_DECOMP = 105,
        eEVENT_STATUS_PNEUMATHORAX_L_NEEDLE_DECOMP = 106,
        eEVENT_STATUS_BLOODVALVE_CAL_STATUS = 107,
        eEVENT_STATUS_BREATH_SOUND_SYNC_TIME = 108,
        eEVENT_STATUS_IV_B_POWER_ON_STATUS = 109,

    };

    /// <summary>
    /// Used to determine our current slave.
    /// Don't want to send debugcommands to the wrong slave...
    /// </summary>
    public enum T_SLAVE_ADDRESS
    {
        /// <summary>
        /// The node addresses are even numbers two apart, from 32 to 38. UNDEF_SLAVE_ADDRESS is 0
        /// and is also the default of an uninitialized field of this type.
        /// </summary>
        UNDEF_SLAVE_ADDRESS = 0,
        SLV_IV_BOARD_NODE_ADDR = 32,
        SLV_HEAD_BOARD_NODE_ADDR = 34,
        SLV_LEG_BOARD_NODE_ADDR = 36,
        SLV_VALVE_BOARD_NODE_ADDR = 38,
        
    }

    /// <summary>
    /// Cpr pulse/stimuli identifiers used by TSW stuff...
    /// </summary>
    public enum T_PULSE_ID
    {
        /// <summary>
        /// Thirteen identifiers are numbered 0–12, with right and left sites interleaved. This
        /// order differs from the fields of T_PULSE_STATE and from the check codes in T_PULSE, so
        /// converting between them needs an explicit mapping rather than the numeric value.
        /// </summary>
        PULSE_ID_CAR_R = 0,
        PULSE_ID_CAR_L = 1,
        PULSE_ID_FEM_R = 2,
        PULSE_ID_FEM_L = 3,
        PULSE_ID_BRA_L = 4,
        PULSE_ID_RAD_L = 5,
        PULSE_ID_DOR_L = 6,
        PULSE_ID_POS_L = 7,
        PULSE_ID_POP_L = 8,
        PULSE_ID_RAD_R = 9,
        PULSE_ID_POP_R = 10,
        PULSE_ID_POS_R = 11,
        PULSE_ID_DOR_R = 12,
    };


    /// <summary>
    /// Pulshelper for use when opening pulshelper dialog...
    /// </summary>
    public struct T_PULSE_STATE
    {
        /// <summary>
        /// Holds one flag per pulse site, thirteen in all, in the same order as the M_CHK_ codes of
        /// T_PULSE. As a value type it starts with every flag false and is copied on assignment.
        /// </summary>
        public bool lCarPalpated;
        public bool rCarPalpated;
        public bool lRadPalpated;
        public bool lBraPalpated;
        public bool lFemPalpated;
        public bool rFemPalpated;
        public bool lDorPalpated;
        public bool lPosPalpated;
        public bool lPopPalpated;
        public bool rPopPalpated;
        public bool rDorPalpated;
        public bool rPosPalpated;
        public bool rRadPalpated;
    }

    /// <summary>
    /// Pulse command codes
    /// </summary>
    public enum T_PULSE
    {
        /// <summary>
        /// M_CHK_RIGHT_FEMORAL is 6 and M_PULSE_BEAT is set to 9, leaving 7 and 8 unused. The
        /// members after it continue implicitly, so M_PULSE_RATE is 11 and M_CHK_RIGHT_RADIAL is
        /// 18.
        /// </summary>
        M_CHK_LEFT_CAROTID = 1,
        M_CHK_RIGHT_CAROTID,
        M_CHK_LEFT_RADIAL,
        M_CHK_LEFT_BRACHIAL,
        M_CHK_LEFT_FEMORAL,
        M_CHK_RIGHT_FEMORAL,
        M_PULSE_BEAT = 9,
        M_MANUAL_PULSESTR_SETTING,
        M_PULSE_RATE,
        M_CHK_LEFT_DORSAL,
        M_CHK_LEFT_POSTIB,
        M_CHK_LEFT_POP,

        /// <summary>
        /// The blank line does not break the numbering: M_CHK_RIGHT_POP follows M_CHK_LEFT_POP as
        /// 15.
        /// </summary>
        M_CHK_RIGHT_POP,
        M_CHK_RIGHT_DORSAL,
        M_CHK_RIGHT_POSTIB,
        M_CHK_RIGHT_RADIAL,
    };

    #endregion //Enumerations
}
