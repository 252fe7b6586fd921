/*
 * Packs a manikin's per-board capability bytes into fixed-length byte arrays and reads them back.
 * Each of the five board classes holds one public byte per function. Its Serialize writes those
 * bytes in declaration order, and its DeSerialize copies them back only when the input length
 * equals the class's constant len, returning this or null. cManFuncs owns one instance of each
 * board and joins their arrays into one 42-byte block (17+9+3+9+4), in the order base, head, IV,
 * valve, leg. Its DeSerialize reads every field by absolute offset into that block, so the board
 * layouts, their len constants and those offsets must change together.
 */
using System;
using System.Collections.Generic;

namespace ManikinFunctions
{
    /// <summary>
    /// Holds the nine head-board bytes; Serialize and DeSerialize use the same order as the fields
    /// are declared here, and so does the combined block at offsets 17 to 25.
    /// </summary>
    public class cManFuncsHeadBoard
    {
        /// <summary>
        /// Must equal the number of elements Serialize emits and the number DeSerialize reads;
        /// cManFuncs.Len adds this value to the other boards' constants.
        /// </summary>
        private const UInt16 len = 9;// Number of bytes in this structure
        public byte hasAutoIris;
        public byte hasLaryngospasm;
        public byte hasPharyngeal;
        public byte hasToungue;
        public byte hasTrismus;
        public byte hasDCRM;
        public byte hasCyanosis;
        public byte hasJawSensor;
        public byte hasNeckSensor;
        public UInt16 Len()
        {
            return (len);
        }
        /// <summary>
        /// Builds a new nine-byte array on each call, one element per field in fixed order, so
        /// changes the caller makes to it do not touch this object.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] b =  { 
                            hasAutoIris,
                            hasLaryngospasm,
                            hasPharyngeal,
                            hasToungue,
                            hasTrismus,
                            hasDCRM,
                            hasCyanosis,
                            hasJawSensor,
                            hasNeckSensor,
                        };
            return(b);
        }
        /// <summary>
        /// Fills this instance in place from a buffer laid out as Serialize produces it, and
        /// returns this on success. A buffer of any other length leaves every field unchanged and
        /// returns null; a null buffer throws when Length is read.
        /// </summary>
        public cManFuncsHeadBoard DeSerialize(byte[] data)
        {
            // An 8- or 10-byte buffer fails this check, so a partial update never happens.
            if (data.Length == len)
            {
                hasAutoIris = data[0];
                hasLaryngospasm = data[1];
                hasPharyngeal = data[2];
                hasToungue = data[3];
                hasTrismus = data[4];
                hasDCRM = data[5];
                hasCyanosis = data[6];
                hasJawSensor = data[7];
                hasNeckSensor = data[8];
                return (this);
            }
            return (null);
        }
    }
    /// <summary>
    /// Three IV-board bytes: offsets 0 to 2 in its own array and 26 to 28 in the combined cManFuncs
    /// block.
    /// </summary>
    public class cManFuncsIVBoard
    {
        private const UInt16 len = 3;// Number of bytes in this structure
        public byte hasDrugEvent;
        public byte hasConvulsion;
        public byte hasRightRadialPulses;
        public UInt16 Len()
        {
            return (len);
        }
        public byte[] Serialize()
        {
            byte[] b =  {   hasDrugEvent,
                            hasConvulsion,
                            hasRightRadialPulses,
                        };
            return (b);
        }
        public cManFuncsIVBoard DeSerialize(byte[] data)
        {
            // Exact-length check as in the other boards; on a mismatch the method returns null
            // with the fields untouched.
            if(data.Length == len)
            {
                hasDrugEvent = data[0];
                hasConvulsion = data[1];
                hasRightRadialPulses = data[2];
                return(this);
            }
            return (null);
        }
    }
    /// <summary>
    /// Four leg-board bytes; this board comes last in the combined block, at offsets 38 to 41.
    /// </summary>
    public class cManFuncsLegBoard
    {
        private const UInt16 len = 4;// Number of bytes in this structure
        public byte hasRightPoplitealPulses;
        public byte hasRightDorsalisPulses;
        public byte hasRightPostibPulses;
        public byte hasCompressor;
        public UInt16 Len()
        {
            return (len);
        }
        public byte[] Serialize()
        {
            byte[] b =  {   hasRightPoplitealPulses,
                            hasRightDorsalisPulses,
                            hasRightPostibPulses,
                            hasCompressor
                        };
                return (b);
        }
        /// <summary>
        /// Same contract as the other boards: the buffer must hold exactly 4 bytes, or null comes
        /// back and nothing is assigned.
        /// </summary>
        public cManFuncsLegBoard DeSerialize(byte[] data)
        {
            if (data.Length == len)
            {
                hasRightPoplitealPulses = data[0];
                hasRightDorsalisPulses = data[1];
                hasRightPostibPulses = data[2];
                hasCompressor = data[3];
                return (this);
            }
            return (null);
        }
    }
    /// <summary>
    /// Nine valve-board bytes, placed at offsets 29 to 37 of the combined block, after the IV
    /// board.
    /// </summary>
    public class cManFuncsValveBoard
    {
        private const UInt16 len = 9;// Number of bytes in this structure
        public byte hasBleeding;
        public byte hasFluids;
        public byte hasStomach;
        public byte hasChestResistance;
        public byte hasChestCompliance;
        public byte hasPneumothorax;
        public byte hasChestRise;
        public byte hasVentVolume;
        public byte hasFourPosResistance;
        public UInt16 Len()
        {
            return (len);
        }
        public byte[] Serialize()
        {
            byte[] b =  {   
                            hasBleeding,
                            hasFluids,
                            hasStomach,
                            hasChestResistance,
                            hasChestCompliance,
                            hasPneumothorax,
                            hasChestRise,
                            hasVentVolume,
                            hasFourPosResistance
                        };
                return (b);
        }
        /// <summary>
        /// Accepts only a 9-byte buffer and keeps the same index order as Serialize above.
        /// </summary>
        public cManFuncsValveBoard DeSerialize(byte[] data)
        {
            if (data.Length == len)
            {
                hasBleeding = data[0];
                hasFluids = data[1];
                hasStomach = data[2];
                hasChestResistance = data[3];
                hasChestCompliance = data[4];
                hasPneumothorax = data[5];
                hasChestRise = data[6];
                hasVentVolume = data[7];
                hasFourPosResistance = data[8];
                return (this);
            }
            return (null);
        }
    }
    /// <summary>
    /// Seventeen base-board bytes; this board comes first in the combined block, so its offsets 0
    /// to 16 stay the same there.
    /// </summary>
    public class cManFuncsBaseBoard
    {
        private const UInt16 len = 17;// Number of bytes in this structure
        public byte hasCarotidPulses;
        public byte hasLeftRadialPulses;
        public byte hasLeftBrachialPulses;
        public byte hasFemoralPulses;
        public byte hasLeftPoplitealPulses;
        public byte hasLeftDorsalisPulses;
        public byte hasLeftPostibPulses;
        public byte hasBPCuff;
        public byte hasLungSounds;
        public byte hasHeartSounds;
        public byte hasBowelSounds;
        public byte hasKorotkoffSounds;
        public byte hasCompressionDepht;
        public byte hasCompressionPos;
        public byte hasDefibMeasurement;
        public byte hasPacing;
        /// <summary>
        /// Unlike the fields above, this name has no has prefix, but it still travels as one raw
        /// byte, last in this board at index 16.
        /// </summary>
        public byte leftPopPulseCfg;
        public UInt16 Len()
        {
            return (len);
        }
        public byte[] Serialize()
        {
            byte[] b =  {   
                            hasCarotidPulses,
                            hasLeftRadialPulses,
                            hasLeftBrachialPulses,
                            hasFemoralPulses,
                            hasLeftPoplitealPulses,
                            hasLeftDorsalisPulses,
                            hasLeftPostibPulses,
                            hasBPCuff,
                            hasLungSounds,
                            hasHeartSounds,
                            hasBowelSounds,
                            hasKorotkoffSounds,
                            hasCompressionDepht,
                            hasCompressionPos,
                            hasDefibMeasurement,
                            hasPacing,
                            leftPopPulseCfg
                        };
            return (b);
        }
        /// <summary>
        /// Returns this after copying all 17 bytes, or null without any change when the length
        /// differs.
        /// </summary>
        public cManFuncsBaseBoard DeSerialize(byte[] data)
        {
            if (data.Length == len)
            {
                hasCarotidPulses = data[0];
                hasLeftRadialPulses = data[1];
                hasLeftBrachialPulses = data[2];
                hasFemoralPulses = data[3];
                hasLeftPoplitealPulses = data[4];
                hasLeftDorsalisPulses = data[5];
                hasLeftPostibPulses = data[6];
                hasBPCuff = data[7];
                hasLungSounds = data[8];
                hasHeartSounds = data[9];
                hasBowelSounds = data[10];
                hasKorotkoffSounds = data[11];
                hasCompressionDepht = data[12];
                hasCompressionPos = data[13];
                hasDefibMeasurement = data[14];
                hasPacing = data[15];
                leftPopPulseCfg = data[16];
                return (this);
            }
            return (null);
        }
    }

    /// <summary>
    /// Groups one instance of each board and converts the whole set to and from a single contiguous
    /// byte block.
    /// </summary>
    public class cManFuncs
    {
        /// <summary>
        /// Each board is created when the object is constructed, so Len, Serialize and DeSerialize
        /// work at once; assigning null to one of these public fields would make them throw.
        /// </summary>
        public cManFuncsBaseBoard manFuncsBaseBoard = new cManFuncsBaseBoard();
        public cManFuncsHeadBoard manFuncsHeadBoard = new cManFuncsHeadBoard();
        public cManFuncsIVBoard manFuncsIVBoard = new cManFuncsIVBoard();
        public cManFuncsValveBoard manFuncsValveBoard = new cManFuncsValveBoard();
        public cManFuncsLegBoard manFuncsLegBoard = new cManFuncsLegBoard();
        public UInt16 Len()
        {
            // Adds the five constants: 17 + 9 + 3 + 9 + 4 = 42. Convert.ToUInt16 narrows the int
            // sum and would throw an OverflowException instead of wrapping if the sum ever passed
            // 65535.
            return(Convert.ToUInt16(manFuncsBaseBoard.Len() 
                + manFuncsHeadBoard.Len() 
                + manFuncsIVBoard.Len() 
                + manFuncsValveBoard.Len()
                + manFuncsLegBoard.Len()));
        }
        /// <summary>
        /// The order of the copies below sets the layout of the block, and DeSerialize reads it
        /// back by the same fixed offsets.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] baseBoard = manFuncsBaseBoard.Serialize();
            byte[] headBoard = manFuncsHeadBoard.Serialize();
            byte[] ivBoard = manFuncsIVBoard.Serialize();
            byte[] valveBoard = manFuncsValveBoard.Serialize();
            byte[] legBoard = manFuncsLegBoard.Serialize();

            // The size comes from the arrays actually returned, not from Len, so it matches the 42
            // that DeSerialize expects only while each board's array length matches its constant.
            byte[] b = new byte[baseBoard.GetLength(0) 
                + headBoard.GetLength(0) 
                + ivBoard.GetLength(0)
                + valveBoard.GetLength(0)
                + legBoard.GetLength(0)];
            baseBoard.CopyTo(b, 0);
            // Head bytes start at 17, right after the base board's 17 bytes.
            headBoard.CopyTo(b, baseBoard.GetLength(0));
            ivBoard.CopyTo(b, baseBoard.GetLength(0) + headBoard.GetLength(0));
            // Valve bytes start at 17 + 9 + 3 = 29.
            valveBoard.CopyTo(b, baseBoard.GetLength(0) + headBoard.GetLength(0) + ivBoard.GetLength(0));
            // Leg bytes start at 29 + 9 = 38 and fill up to index 41.
            legBoard.CopyTo(b, baseBoard.GetLength(0) + headBoard.GetLength(0) + ivBoard.GetLength(0) + valveBoard .GetLength(0));
            return (b);
        }
        /// <summary>
        /// Unlike Serialize, it does not call the boards' own DeSerialize methods; it assigns each
        /// field by absolute index, so any change to a board's layout must be repeated here.
        /// </summary>
        public cManFuncs DeSerialize(byte[] data)
        {
            UInt16 len = Len();
            // Only a buffer of exactly 42 bytes is accepted; otherwise no board is touched and
            // null is returned.
            if (data.Length == len)
            {
                manFuncsBaseBoard.hasCarotidPulses = data[0] ;
                manFuncsBaseBoard.hasLeftRadialPulses = data[1] ;
                manFuncsBaseBoard.hasLeftBrachialPulses = data[2] ;
                manFuncsBaseBoard.hasFemoralPulses = data[3] ;
                manFuncsBaseBoard.hasLeftPoplitealPulses = data[4] ;
                manFuncsBaseBoard.hasLeftDorsalisPulses = data[5] ;
                manFuncsBaseBoard.hasLeftPostibPulses = data[6] ;
                manFuncsBaseBoard.hasBPCuff = data[7] ;
                manFuncsBaseBoard.hasLungSounds = data[8] ;
                manFuncsBaseBoard.hasHeartSounds = data[9];
                manFuncsBaseBoard.hasBowelSounds = data[10] ;
                manFuncsBaseBoard.hasKorotkoffSounds = data[11];
                manFuncsBaseBoard.hasCompressionDepht = data[12];
                manFuncsBaseBoard.hasCompressionPos = data[13];
                manFuncsBaseBoard.hasDefibMeasurement = data[14];
                manFuncsBaseBoard.hasPacing = data[15];
                manFuncsBaseBoard.leftPopPulseCfg = data[16];
                // The head board begins at 17, following the base board's indices 0 to 16.
                manFuncsHeadBoard.hasAutoIris = data[17];
                manFuncsHeadBoard.hasLaryngospasm = data[18];
                manFuncsHeadBoard.hasPharyngeal = data[19];
                manFuncsHeadBoard.hasToungue = data[20];
                manFuncsHeadBoard.hasTrismus = data[21];
                manFuncsHeadBoard.hasDCRM = data[22];
                manFuncsHeadBoard.hasCyanosis = data[23];
                manFuncsHeadBoard.hasJawSensor = data[24];
                manFuncsHeadBoard.hasNeckSensor = data[25];
                // The IV board begins at 26 = 17 + 9.
                manFuncsIVBoard.hasDrugEvent= data[26];
                manFuncsIVBoard.hasConvulsion = data[27];
                manFuncsIVBoard.hasRightRadialPulses = data[28];
                // The valve board begins at 29 = 26 + 3.
                manFuncsValveBoard.hasBleeding = data[29];
                manFuncsValveBoard.hasFluids = data[30];
                manFuncsValveBoard.hasStomach = data[31];
                manFuncsValveBoard.hasChestResistance = data[32];
                manFuncsValveBoard.hasChestCompliance = data[33];
                manFuncsValveBoard.hasPneumothorax = data[34];
                manFuncsValveBoard.hasChestRise = data[35];
                manFuncsValveBoard.hasVentVolume = data[36];
                manFuncsValveBoard.hasFourPosResistance = data[37];
                // The leg board begins at 38 = 29 + 9 and ends at 41, the last index of the
                // 42-byte block.
                manFuncsLegBoard.hasRightPoplitealPulses = data[38];
                manFuncsLegBoard.hasRightDorsalisPulses = data[39];
                manFuncsLegBoard.hasRightPostibPulses = data[40];
                manFuncsLegBoard.hasCompressor = data[41];
                return (this);
            }
            // Returning null instead of throwing means a caller has to check the result to tell a
            // rejected buffer from a successful read.
            return (null);
        }

    }
}
