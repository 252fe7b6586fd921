/*
 * Reads an Intel HEX file and turns its records into flash rows for a bootloader, each row being a
 * 4-byte big-endian address followed by data bytes. The constructor loads every line into fileData
 * and checks its leading colon and checksum, setting err on any failure. makePIC24Hrows then
 * builds fixed 260-byte rows, skipping the boot region, and computes a CRC that getDataCRC returns
 * afterwards. makeSTM32rows builds rows of at most a given size. Both share addH, the upper
 * address half set by extended linear address records, and err, which ends the conversion with an
 * empty list.
 */
using System;
using System.IO;
using System.Collections;
using ManikinUpdateClient;

namespace ManikinUpdateClient
{
    /// <summary>
    /// Computes a 16-bit CRC per byte with shifts and xors and no lookup table; the running value
    /// lives in m_CRC, so one instance cannot serve two calculations at once.
    /// </summary>
    public class CalculateCRC
    {
        private const ushort CRC_INIT = 0xFFFF;
        private ushort m_CRC;

        /// <summary>
        /// Update the CRC
        /// </summary>
        /// <param name="val">the byte to update the CRC with.</param>
        private void UpdateCRC(byte val)
        {
            // Swaps the two bytes of the CRC, then xors in the new byte and folds shifted copies
            // back in; the ushort casts truncate each step to 16 bits.
            m_CRC = (ushort)((byte)(m_CRC >> 8) | (m_CRC << 8));
            m_CRC ^= val;
            m_CRC ^= ((byte)((m_CRC & 0xFF) >> 4));
            m_CRC ^= (ushort)(((ushort)(m_CRC << 8)) << 4);
            m_CRC ^= (ushort)(((m_CRC & 0xFF) << 4) << 1);
        }

        /// <summary>
        /// calculate the dataarray's CRC value.
        /// </summary>
        /// <param name="data">The array of data to calculate CRC on.</param>
        /// <returns></returns>
        public ushort CalcCRC(byte[] data)
        {
            // Reset on every call so one instance can be reused; an empty array returns 0xFFFF.
            m_CRC = CRC_INIT;
            for (int i = 0; i < data.Length; i++)
                UpdateCRC(data[i]);
            return m_CRC;
        }
    }

    public class iHexConv
    {
        //Private fields
        private const uint PageHexLines = (2052 / 16); //128
        private const uint RowHexLines = (260 / 16);   // 16
        private const uint noDataHexline = 16;

        private const uint PageSize = 2052;
        private const uint RowSize = 260;

        /// <summary>
        /// Byte addresses from the HEX file: makePIC24Hrow skips lines in the range from
        /// BootProgStartAddr up to UserProgStartAddr, and writes data past UserProgEndAddrRow as
        /// 0xFF.
        /// </summary>
        private const uint UserProgStartAddr = 0x4000;
        private const uint BootProgStartAddr = 0x800;
        private const uint UserProgEndAddrRow = 0x2AEFA;
        private const uint UserProgEndAddrPage = 0x2A7FA;

        private const uint RECTYPE_DATA = 0x00; //ihex record types
        private const uint RECTYPE_EOF = 0x01;
        private const uint RECTYPE_EXTSEGMADDR = 0x02;
        private const uint RECTYPE_STARTSEGMADDR = 0x03;
        private const uint RECTYPE_EXTLINADDR = 0x04;
        private const uint RECTYPE_EXTSTARTLINADDR = 0x05;


        private uint currLineNo;
        private uint totLines;
        /// <summary>
        /// Upper 16 bits of the address, already shifted, from the last extended linear address
        /// record; kept across rows and calls so later data records add it to their 16-bit address.
        /// </summary>
        private uint addH;
        private bool err;
        /// <summary>
        /// One entry per file line, sized for 20000 lines; entries past totLines stay null.
        /// </summary>
        private string[] fileData;
        private ushort Crc;

        //Public methods
        public iHexConv(string fullPath) //Constructor
        {
            initVars();
            if (!hexFile(fullPath)) err = true;
        }

        private void initVars()
        {
            currLineNo = 0;
            totLines = 0;
            fileData = new string[20000];
            err = false;
            Crc = 0;
        }

        /// <summary>
        /// An empty line makes Substring throw; hexFile catches that and reports failure.
        /// </summary>
        private bool IsHexLine(string hexLine)
        {
            //See Intel 8-bit ihex specification and wikipedia
            //Check first char
            if (hexLine.Substring(0, 1) != ":") return false;
            //check Chksum
            if (checkChkSum(hexLine) == false) return false;

            return true;
        }

        private bool checkChkSum(string hexLine)
        {
            int Chksum = 0;
            int j;
            int strLen;
            int i;

            // Sums the byte count, two address bytes, record type and data; the two's complement
            // of the low byte must equal the final byte. For ':00000001FF' the sum is 1 and 256 -
            // 1 = 0xFF, which matches.
            strLen = getLenFromHexLine(hexLine);
            strLen += 4; //Air+Data+Len+16bitaddr


            j = 1;
            i = 0;
            while (i < strLen)
            {
                Chksum += System.Convert.ToByte(hexLine.Substring(j, 2), 16);
                j += 2;
                i++;
            }
            Chksum = (256 - Chksum) & 0xFF;
            Chksum -= System.Convert.ToByte(hexLine.Substring(j, 2), 16);

            if (Chksum != 0) return false;

            return true;
        }

        private byte[] makePIC24Hrow()
        {
            byte[] DataRow = new byte[RowSize];
            uint addr = 0;
            uint i, j, m;
            byte[] hexData = new byte[16];

            // Starts at the line after the previous row, so rows follow file order.
            i = currLineNo;

            //Skip until UserProg start address
            do
            {
                // An extended linear address record sets addH, and the next line's address
                // completes the full address, so i moves past the record.
                if (RECTYPE_EXTLINADDR == getRecTypeFromHexLine(fileData[i]))
                {
                    addr = System.Convert.ToUInt32(getAddrHFromHexLine(fileData[i]) << 16);
                    addH = addr;

                    i++;
                    addr += getAddrFromHexLine(fileData[i]);
                }
                else
                {
                    addr = getAddrFromHexLine(fileData[i]) + addH;
                }

                // Boot-region lines are skipped one at a time until an address outside it is
                // found.
                if ((addr >= BootProgStartAddr) && (addr < UserProgStartAddr))
                {
                    i++;
                }

            } while ((addr >= BootProgStartAddr) && (addr < UserProgStartAddr));

            addr /= 2;                                                   //Address increments by two
            // After halving, the address is written big-endian into DataRow[1..3] with DataRow[0]
            // zero; byte address 0x4000 becomes 0x2000, giving 00 00 20 00.
            DataRow[0] = 0;
            DataRow[1] = System.Convert.ToByte((addr & 0x00FF0000) >> 16);
            DataRow[2] = System.Convert.ToByte((addr & 0x0000FF00) >> 8);
            DataRow[3] = System.Convert.ToByte(addr & 0x000000FF);

            m = 4;
            // Takes exactly 16 lines at 16 bytes each, so 4 + 256 = 260 = RowSize. Null lines,
            // non-data records and data past UserProgEndAddrRow become 0xFF, and a data record
            // shorter than 16 bytes is padded with zeros.
            for (j = i; j < (i + 16); j++)
            {
                if (fileData[j] != null && RECTYPE_EXTLINADDR == getRecTypeFromHexLine(fileData[j]))
                {
                    // An address record inside the 16-line window stops this row and, through err,
                    // the whole conversion.
                    err = true;
                    break;
                }
                if (fileData[j] != null && getRecTypeFromHexLine(fileData[j]) == RECTYPE_DATA)
                {
                    hexData = getDataFromHexLine(fileData[j]);
                    addr = addH;
                    addr += getAddrFromHexLine(fileData[j]);
                    if (addr > UserProgEndAddrRow)
                    {
                        for (uint k = 0; k < 16; k++)
                        {
                            DataRow[m] = 0xFF;
                            m++;
                        }
                    }
                    else
                    {
                        for (uint k = 0; k < 16; k++)
                        {
                            DataRow[m] = hexData[k];
                            m++;
                        }
                    }
                }
                else
                {
                    for (uint k = 0; k < 16; k++)
                    {
                        DataRow[m] = 0xFF;
                        m++;
                    }
                }
            }

            // The next row starts 16 lines on, whatever those lines held.
            currLineNo = System.Convert.ToUInt16(16 + i);

            return DataRow;
        }

        public ArrayList makePIC24Hrows()
        {
            ArrayList PageData = new ArrayList();
            byte[] RowData = new byte[RowSize];
            int page = 0;

            // Stops on the first error or one line before the end, so the final line (normally the
            // EOF record) is never read here.
            while ((currLineNo < (totLines - 1)) && (!err))
            {
                RowData = makePIC24Hrow();
                // Rows whose header address is at least PageSize go to the front in the order
                // produced; lower ones are appended, so they end up after all the others. A header
                // of 00 00 20 00 (8192) goes to the front.
                if (((System.Convert.ToUInt32(RowData[0]) << 24) +
                     (System.Convert.ToUInt32(RowData[1]) << 16) +
                     (System.Convert.ToUInt32(RowData[2]) << 8) +
                      System.Convert.ToUInt32(RowData[3])) >= PageSize)
                {
                    PageData.Insert(page++, RowData);
                }
                else
                {
                    PageData.Add(RowData);
                }
            }

            // On any error the caller gets an empty list, and the CRC below is then over no data,
            // 0xFFFF.
            if (err) PageData.Clear();

            CalculateCRC CRC16 = new CalculateCRC();
            ArrayList coll = new ArrayList();
            // The CRC covers every row's 260 bytes, header included, in the final list order.
            foreach (byte[] dataRow in PageData)
            {
                for (page = 0; page < RowSize; page++)
                {
                    coll.Add(dataRow[page]);
                }
            }

            byte[] arr = new byte[coll.Count];
            coll.CopyTo(arr);

            Crc = CRC16.CalcCRC(arr);

            return PageData;
        }

        private byte[] getDataFromHexLine(string hexLine)
        {
            int idx, len;
            string byteStr;
            byte[] hexData = new byte[16];

            len = getLenFromHexLine(hexLine);
            // Records with more than 16 data bytes set err; the buffer then takes all of them.
            if (len > hexData.Length) { err = true; hexData = new byte[len]; }

            // Data starts after the colon, length (2), address (4) and type (2) characters, which
            // is index 9.
            idx = 9;
            for (uint i = 0; i < len; i++)
            {
                byteStr = hexLine.Substring(idx, 2);
                hexData[i] = System.Convert.ToByte(byteStr, 16);
                idx += 2;
            }
            return hexData;
        }

        public bool hexFile(string fullPath)
        {
            uint i = 0;

            try
            {
                using (StreamReader sr = File.OpenText(fullPath))
                {
                    // ReadLine returns null at end of file, which ends the loop and leaves a null
                    // after the last line. Any exception, including more than 20000 lines, is
                    // caught and reported as false.
                    while ((fileData[i] = sr.ReadLine()) != null)
                    {
                        if (!IsHexLine(fileData[i])) return false;
                        i++;
                    }
                    // Set only when every line passed, so after a failed check totLines stays 0.
                    totLines = i;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
            return true;
        }

        private byte getRecTypeFromHexLine(string hexLine)
        {
            // Record fields by character position: length at 1, address at 3 (4 characters), type
            // at 7, data from 9.
            return System.Convert.ToByte(hexLine.Substring(7, 2), 16);
        }

        private byte getLenFromHexLine(string hexLine)
        {
            return System.Convert.ToByte(hexLine.Substring(1, 2), 16);
        }

        private ushort getAddrFromHexLine(string hexLine)
        {
            return System.Convert.ToUInt16(hexLine.Substring(3, 4), 16);
        }

        private ushort getAddrHFromHexLine(string hexLine)
        {
            // A wrong record type sets err and yields 0 rather than throwing.
            if (getRecTypeFromHexLine(hexLine) != RECTYPE_EXTLINADDR)
            {
                err = true;
                return 0;
            }
            return System.Convert.ToUInt16(hexLine.Substring(9, 4), 16);
        }

        public ushort getDataCRC()
        {
            return Crc;
        }

        public ArrayList makeSTM32rows(ushort dataLen)
        {
            // Each row holds the 4-byte address plus up to dataLen data bytes.
            byte[] RowData = new byte[dataLen + 4];
            uint addr = 0;
            ushort i = 0;
            bool newRow = true;
            uint j = 0;
            ArrayList PageData = new ArrayList();
            uint recType = 0xFF;
            byte[] hexData = new byte[256];
            byte len = 0;
            bool EOF_found = false;

            RowData.Initialize();

            while (true)
            {
                if (newRow == true)
                {
                    // A data record opens the row at its own address plus addH. An extended linear
                    // address record updates addH and takes the next line's address, leaving j on
                    // that data line.
                    recType = getRecTypeFromHexLine(fileData[j]);
                    switch (recType)
                    {
                        case RECTYPE_DATA:
                            addr = getAddrFromHexLine(fileData[j]) + addH;
                            break;
                        case RECTYPE_EOF:
                            // An EOF record at a row start returns at once; nothing is pending
                            // because the previous row was stored before newRow was set.
                            return PageData;
                        case RECTYPE_EXTLINADDR:
                            addr = System.Convert.ToUInt32(getAddrHFromHexLine(fileData[j]) << 16);
                            addH = addr;
                            j++;
                            addr += getAddrFromHexLine(fileData[j]);
                            break;
                        case RECTYPE_STARTSEGMADDR:
                        case RECTYPE_EXTSTARTLINADDR: // a start address: nothing to flash
                            if (++j >= totLines) return PageData;
                            continue;
                        // Any other record type, such as an extended segment address, empties the
                        // result and sets err.
                        default:
                            PageData.Clear();
                            err = true;
                            return PageData;
                    }
                    i = 0;
                    RowData[i++] = System.Convert.ToByte((addr & 0xFF000000) >> 24);
                    RowData[i++] = System.Convert.ToByte((addr & 0x00FF0000) >> 16);
                    RowData[i++] = System.Convert.ToByte((addr & 0x0000FF00) >> 8);
                    RowData[i++] = System.Convert.ToByte(addr & 0x000000FF);
                    newRow = false;
                }

                recType = getRecTypeFromHexLine(fileData[j]);
                switch (recType)
                {
                    case RECTYPE_DATA:
                        len = getLenFromHexLine(fileData[j]);
                        // With dataLen 64 the buffer is 68 bytes. Three 20-byte records reach i =
                        // 64 and a fourth would reach 84, so the row is cut to 64 bytes and that
                        // record starts the next row at its own address.
                        if ((i + len) > RowData.Length) //will the data fit on this row?
                        {
                            System.Array.Resize(ref RowData, i);
                            PageData.Add(RowData);
                            RowData = new byte[dataLen + 4];
                            RowData.Initialize();
                            newRow = true;
                            if (j > 0) j--; //recompute the addr for this row
                            break;
                        }
                        hexData = getDataFromHexLine(fileData[j]);
                        // Bytes are appended without comparing this record's address to the row's,
                        // so the row's data is taken as contiguous from its header address.
                        for (ushort k = 0; k < len; k++)
                        {
                            RowData[i++] = hexData[k];
                        }
                        // A row filled exactly is stored at full length; with 16-byte records and
                        // dataLen 64, four records fill it.
                        if (i >= RowData.Length)
                        {
                            PageData.Add(RowData);
                            RowData = new byte[dataLen + 4];//row buffer
                            RowData.Initialize();
                            newRow = true;
                        }
                        break;
                    case RECTYPE_EOF:
                        EOF_found = true;
                        break;
                    case RECTYPE_EXTLINADDR:
                        if (i > 4) //check that there is some data in the row
                        {
                            System.Array.Resize(ref RowData, i);
                            PageData.Add(RowData);
                        }
                        RowData = new byte[dataLen + 4];//row buffer
                        RowData.Initialize();
                        newRow = true;
                        j--; // the new row starts by reading this address record
                        break;
                    case RECTYPE_STARTSEGMADDR:
                    case RECTYPE_EXTSTARTLINADDR: // a start address: nothing to flash
                        break;
                    default:
                        PageData.Clear();
                        err = true;
                        return PageData;
                }

                j++;
                
				// Running past the last line ends the loop just as an EOF record does.
				if (j >= totLines) EOF_found = true;
				
                if (EOF_found == true)
                {
                    break; //no more data
                }
            }

            // Stores the last, partly filled row trimmed to its length; a row holding only its
            // 4-byte header is dropped.
            if (i > 4) //check that there is some data in the row
            {
                System.Array.Resize(ref RowData, i);
                PageData.Add(RowData);
            }
            return PageData;
        }
    }
}
