/*
 * Validates a fuse-map text file line by line and decodes its fuse, user-code and security-flag
 * fields into the shared static TranslatedBuffer, then turns that buffer into S-record text. The
 * constructor must run first, because it sets the region sizes and expected counts and allocates
 * the buffer that DetectJedFile writes. Init clears the per-file tag flags, which DetectJedFile
 * never resets, so it is needed before each new file. TranslateJedFile reads only
 * TranslatedBuffer, so it exports whatever the last DetectJedFile call decoded, building the
 * records through ConvertByteArrayToSRecord and SetStartAddress.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DataIO.Logger;



namespace AlgoFoundation
{

    /// <summary>
    /// All state is static, so every instance shares one buffer, one set of sizes and one set of
    /// tag flags, and constructing a second instance replaces them for every caller.
    /// </summary>
    public class FileLoaderJed
    {
        private static DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set after a U line is decoded; while it is true, a second U line in the same file is
        /// rejected.
        /// </summary>
        public static bool UFound { get; set; }

        /// <summary>
        /// Becomes 0x00 after a G line holding 0 and 0xFF after one holding 1; any other G value
        /// leaves it unchanged.
        /// </summary>
        public static byte FuseBlankState { get; set; }
        /// <summary>
        /// True when the F line holds 1 and false when it holds 0, mirrored as 0x01 or 0x00 in the
        /// last byte of TranslatedBuffer.
        /// </summary>
        public static bool ProtectionStatusFromFile { get; set; }
        /// <summary>
        /// Layout: fuse bits are packed from byte 0, user code starts at LFuseBufferSize +
        /// EFuseBufferSize, and the security byte sits at the final index LFuseBufferSize +
        /// EFuseBufferSize + UserFuseMapSize.
        /// </summary>
        public static byte[] TranslatedBuffer { get; set; }

        /// <summary>
        /// Byte sizes of the buffer regions; LFuseBufferSize also bounds the bytes summed for the C
        /// checksum.
        /// </summary>
        public static uint LFuseBufferSize;
        public static uint EFuseBufferSize;
        public static uint UserFuseMapSize;

        /// <summary>
        /// Expected counts checked against the file: LFuseCount against the QF value, EFuseCount
        /// against decoded E fuses, their sum against all decoded fuses, and UFuseCount against the
        /// user-code length.
        /// </summary>
        public static uint LFuseCount;
        public static uint EFuseCount;
        public static uint UFuseCount;

        /// <summary>
        /// The C value exactly as written in the file, stored only after it matched the computed
        /// sum.
        /// </summary>
        public static string FuseCheckSum;

        /// <summary>
        /// Per-file tag flags that reject repeated tags and, for L, C and QF, are required to be
        /// set when the file ends.
        /// </summary>
        public static bool LFound;
        public static bool QpFound;
        public static bool QfFound;
        public static bool GFound;
        public static bool FFound;
        public static bool CFound;
        public static bool EFound;


        public FileLoaderJed(uint lFuseBufferSize, uint eFuseBufferSize, uint userFuseMapSize, uint lFuseCount, uint eFuseCount, uint userFuseCount)
        {
            LFuseBufferSize = lFuseBufferSize;
            EFuseBufferSize = eFuseBufferSize;
            UserFuseMapSize = userFuseMapSize;

            LFuseCount = lFuseCount;
            EFuseCount = eFuseCount;
            UFuseCount = userFuseCount;

            // One byte past the three regions holds the F flag; for example, sizes 128, 8 and 4
            // give 141 bytes with the flag at index 140.
            TranslatedBuffer = new byte[LFuseBufferSize + EFuseBufferSize + UserFuseMapSize + 1];
        }


        /// <summary>
        /// Clears the tag flags and the stored checksum so the next file is not rejected for
        /// repeated tags. Buffer contents are kept, but decoding sets or clears every fuse bit it
        /// reaches.
        /// </summary>
        public void Init()
        {
            LFound = false;
            QpFound = false;
            QfFound = false;
            GFound = false;
            FFound = false;
            CFound = false;
            UFound = false;
            FuseCheckSum = "";

        }
        

        /// <summary>
        /// Makes two passes over the file: the first sums characters for the file checksum, and the
        /// second dispatches each line by its leading tag and decodes fuse data into
        /// TranslatedBuffer. The first failed check returns StatusFlag false with a message;
        /// success returns StatusFlag true.
        /// </summary>
        public static JedResponse DetectJedFile(string filePath)
        {
            var returnVal = new JedResponse() { StatusFlag = true };
            uint checkSum = 0;
            uint lineCount = 0;
            uint lineBreak = 0;
            bool lFuseFound = false;
            bool eFuseFound = false;
            uint fuseCount = 0;
            uint eFuseCount = 0;

            // StreamReader.Read yields decoded characters, so the sum adds character codes rather
            // than raw bytes.
            using (var reader = new StreamReader(filePath))
            {
                // Calculate and verify checksum
                var readloop = true;
                while (readloop)
                {
                    var c = reader.Read();
                    if (c == -1) break;
                    checkSum += (uint)c;

                    // The 0x03 character is added before the loop stops, so it is part of the sum
                    // and nothing after it is.
                    if (c == 0x03)
                    {
                        readloop = false;
                    }
                }

                Logger.Info("File Checksum: {0:X}", checkSum);
            }

            using (var reader = new StreamReader(filePath))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {

                    // When nothing follows the line just read, the loop exits without processing
                    // it, and line keeps that final line for the file checksum check below.
                    if (reader.Peek() == -1) break;

                    // While an L or E field is open, every line is fuse data whatever its first
                    // character, until a '*' closes the field; only '0', '1' and '*' are accepted,
                    // so spaces fail.
                    if (lFuseFound)
                    {
                        foreach (var c in line)
                        {
                            switch (c)
                            {
                                case '0':
                                    // Fuse n goes to byte n / 8, bit n % 8, lowest bit first; for
                                    // example, fuse 13 sets or clears mask 0x20 in byte 1.
                                    TranslatedBuffer[fuseCount / 8] &= (byte)(~(0x01 << (int)(fuseCount % 8)));
                                    fuseCount++;
                                    break;
                                case '1':
                                    TranslatedBuffer[fuseCount / 8] |= (byte)(0x01 << (int)(fuseCount % 8));
                                    fuseCount++;
                                    break;
                                case '*':
                                    lFuseFound = false;
                                    break;
                                default:
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"Fuse line contains invalid characters - line {line}" };
                            }
                        }
                    }

                    else if (eFuseFound)
                    {
                        // E fuses advance the same fuseCount as L fuses, so their bits are packed
                        // straight after the L fuses, while eFuseCount tracks them separately for
                        // the final checks.
                        foreach (var c in line)
                        {
                            switch (c)
                            {
                                case '0':
                                    TranslatedBuffer[fuseCount / 8] &= (byte)(~(0x01 << (int)(fuseCount % 8)));
                                    fuseCount++;
                                    eFuseCount++;
                                    break;
                                case '1':
                                    TranslatedBuffer[fuseCount / 8] |= (byte)(0x01 << (int)(fuseCount % 8));
                                    fuseCount++;
                                    eFuseCount++;
                                    break;
                                case '*':
                                    eFuseFound = false;
                                    EFound = true;
                                    break;
                                default:
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"E Fuse line contains invalid characters - line {line}" };
                            }
                        }
                    }

                    else if (line.StartsWith("L")) // Fuselist found  
                    {

                        // The address is the text after L up to '*' or the line end; the fuse
                        // digits are read from the following lines.
                        string countString = GetNumber(line, 1);

                        Logger.Info($"line:{line} - L{countString} - {DecStringToInt(countString)} ");

                        LFound = true;

                        // Each L address must equal the number of fuses already decoded, so fields
                        // must follow one another with no gap or overlap; for example, after 512
                        // fuses the next field must be L512. An address that does not parse reads
                        // as 0.
                        if (fuseCount != DecStringToInt(countString))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Buffer size is too small for the number of fuses in the file" };
                        lFuseFound = true;
                    }

                    else if (line.StartsWith("NOTE")) // Note line found  
                    {
                        // Note lines only have to end with '*'; their content is not parsed.
                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"NOTE Tag not ending with *" };
                    }

                    else if (line.StartsWith("QP"))
                    {
                        Logger.Info($"QP: line:{line}");

                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"QP Tag not ending with *" };
                        // QP is checked only for form and uniqueness; its value is not compared
                        // with anything.
                        if (QpFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple QP Tags found" };
                        QpFound = true;
                    }
                    else if (line.StartsWith("QF"))
                    {
                        // Check if Fuse Count is correct
                        Logger.Info($"QF: line:{line}");

                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"QF Tag not ending with *" };
                        if (QfFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple QF Tags found" };
                        QfFound = true;
                        // The QF value is compared as text with LFuseCount, so a leading zero such
                        // as 01024 does not match 1024.
                        string fuses = GetNumber(line, 2);

                        if (fuses == LFuseCount.ToString())
                        {
                            Logger.Info($"Correct Fuse Count found ");
                        }
                        else
                        {
                            returnVal.StatusFlag = false;
                            returnVal.ResponseText = $"Fuse Count incorrect. From file: {fuses} - Expected: {LFuseCount.ToString()}";

                            return returnVal;
                        }
                    }
                    else if (line.StartsWith("G"))
                    {
                        Logger.Info($"G: line:{line}");

                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"G Tag not ending with *" };
                        Logger.Info($"{line} ");
                        if (GFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple G Tags found" };

                        // Only the three-character form such as G0* is accepted; a digit other
                        // than 0 or 1 passes this check but leaves FuseBlankState unchanged.
                        if (line.Length == 3)
                        {
                            if (line.Contains("0"))
                                FuseBlankState = 0x00;
                            else if (line.Contains("1"))
                                FuseBlankState = 0xFF;
                        }
                        else
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Format Error on Tag G found" };

                        GFound = true;
                    }
                    else if (line.StartsWith("F")) // Security Fuse
                    {
                        Logger.Info($"F: line:{line}");

                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"F Tag not ending with *" };
                        if (FFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple F Tags found" };

                        FFound = true;
                        // Same three-character form as G; the flag byte is written past the
                        // user-code region, so it goes with the buffer into the S-records.
                        if (line.Length == 3)
                        {
                            if (line.Contains("0"))
                            {
                                ProtectionStatusFromFile = false;
                                TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + UserFuseMapSize] = 0x00;
                            }
                            else if (line.Contains("1"))
                            {
                                ProtectionStatusFromFile = true;
                                TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + UserFuseMapSize] = 0x01;
                            }
                        }
                        else
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Format Error on Tag F found" };

                    }
                    else if (line.StartsWith("C")) // Fuse checksum
                    {
                        Logger.Info($"C: line:{line} ");

                        if (!line.EndsWith("*"))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"C Tag not ending with *" };
                        if (CFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple C Tags found" };

                        // The C value is compared with what has been decoded so far, so the C line
                        // must come after the fuse data it covers.
                        string checksumString = GetNumber(line, 1);
                        uint cs = 0;

                        // Sums whole bytes, not fuse bits, over the first LFuseBufferSize bytes
                        // and keeps the low 16 bits; for example, 300 bytes of 0xFF sum to
                        // 0x12AD4, giving 0x2AD4.
                        for (int i = 0; i < LFuseBufferSize; i++)
                        {
                            cs += TranslatedBuffer[i];
                        }

                        cs &= 0xFFFF;

                        uint csFile = HexStringToInt(checksumString);

                        Logger.Info($"Calculated Buffer Checksum: {cs:X} - {csFile:X} ");

                        if (cs != csFile)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Fuse Checksum is not a match: From file {checksumString} - calculated CS: {cs:X4}" };

                        FuseCheckSum = checksumString;

                        CFound = true;
                    }
                    else if (line.StartsWith("U")) // User Fuses
                    {
                        Logger.Info($"U: line:{line} ");

                        // The second character picks the format: H for hex digits, A for
                        // characters, or 0/1 when the rest of the line is the bit string itself.
                        if (UFound)
                            return new JedResponse() { StatusFlag = false, ResponseText = $"Multiple U Tags found" };
                        string userType = line.Substring(1, 1);
                        string userValues;

                        // Length rules with UFuseCount 32: H needs 8 digits, A needs 4 characters,
                        // and a bit string needs 32 digits.
                        switch (userType)
                        {
                            case "H": //hex value
                                userValues = GetNumber(line, 2);
                                if (userValues.Length != UFuseCount / 4)
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"User Code length is not {UFuseCount} - UserCode: {userValues}" };
                                break;
                            case "A": //Hex ascii
                                userValues = GetNumber(line, 2);
                                if (userValues.Length != UFuseCount / 8)
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"User Code length is not {UFuseCount} - UserCode: {userValues}" };
                                break;
                            case "0":
                            case "1":
                                userValues = GetNumber(line, 1);
                                if (userValues.Length != UFuseCount)
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"User Code length is not {UFuseCount} - UserCode: {userValues}" };
                                break;
                            default:
                                return new JedResponse() { StatusFlag = false, ResponseText = $"Unknown User Code format: {userType}" };
                        }

                        uint uValues = 0;


                        if (userType == "H")
                        {
                            foreach (var c in userValues)
                            {
                                // Only upper-case hex digits are accepted.
                                if (!"0123456789ABCDEF".Contains(c)) return new JedResponse() { StatusFlag = false, ResponseText = $"User Code contains invalid characters: {userValues}" };

                                Logger.Info($"User Code: {c} - {HexStringToInt(c.ToString()):X} ");
                                // set the user fuses the other way around: checksum needs following sequence to match when reading from programmer 
                                uint userByteOffset = (3 - uValues / 2);

                                // Digits fill bytes from offset 3 down to 0, with the first digit
                                // of each pair in the high nibble; for example, UH12345678* stores
                                // 0x78, 0x56, 0x34, 0x12 at offsets 0 to 3. Masking before the add
                                // keeps the byte's other nibble.
                                if (uValues % 2 == 0)
                                {
                                    TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] &= 0x0F;
                                    TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] += (byte)((HexStringToInt(c.ToString()) << 4) & 0xF0);

                                }
                                else
                                {
                                    TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] &= 0xF0;
                                    TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] += (byte)(HexStringToInt(c.ToString()) & 0x0F);
                                }
                                uValues++;
                            }
                        }

                        //ASCII
                        else if (userType == "A")
                        {
                            uValues = 0;
                            foreach (var c in userValues)
                            {
                                // Each character's code becomes one byte, counting down from
                                // offset 3; for example, UAABCD* stores 0x41 at offset 3 and 0x44
                                // at offset 0.
                                uint userByteOffset = (3 - uValues );

                                string s = string.Format("{0:x2}", (int)c);
                                TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] = Convert.ToByte(int.Parse(s, System.Globalization.NumberStyles.HexNumber));
                                
                                uValues++;
                            }

                        }
                        else
                        {
                            // The first digit is the highest fuse, counting down to fuse 0; with
                            // UFuseCount 32, the first digit lands in bit 7 of offset 3 and the
                            // last in bit 0 of offset 0.
                            uValues = UFuseCount - 1;

                            foreach (var c in userValues)
                            {
                                // set the user fuses the other way around: checksum needs following sequence to match when reading from programmer 
                                uint userByteOffset = uValues / 8;
                                switch (c)
                                {
                                    case '0':
                                        TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] &= (byte)(~(0x01 << (int)(uValues % 8)));
                                        break;
                                    case '1':
                                        TranslatedBuffer[LFuseBufferSize + EFuseBufferSize + userByteOffset] |= (byte)(0x01 << (int)(uValues % 8));
                                        break;
                                    default:
                                        return new JedResponse() { StatusFlag = false, ResponseText = $"User Code line contains invalid characters - line {line}" };
                                }

                                uValues--;
                            }
                        }
                        UFound = true;

                    }


                    else if (line.StartsWith("E")) // Fuselist found  
                    {
                        Logger.Info($"E: line:{line}");
                        // Digits on the E line itself are decoded here and the E character is
                        // skipped; if no '*' ends the line, eFuseFound carries decoding onto the
                        // next lines.
                        eFuseFound = true;

                        foreach (var c in line)
                        {
                            switch (c)
                            {
                                case 'E':
                                    break;
                                case '0':
                                    TranslatedBuffer[fuseCount / 8] &= (byte)(~(0x01 << (int)(fuseCount % 8)));
                                    fuseCount++;
                                    eFuseCount++;
                                    break;
                                case '1':
                                    TranslatedBuffer[fuseCount / 8] |= (byte)(0x01 << (int)(fuseCount % 8));
                                    fuseCount++;
                                    eFuseCount++;
                                    break;
                                case '*':
                                    eFuseFound = false;
                                    EFound = true;
                                    break;
                                default:
                                    return new JedResponse() { StatusFlag = false, ResponseText = $"E Fuse line contains invalid characters - line {line}" };
                            }
                        }
                    }
                    else
                    {
                        // While lineBreak keeps pace with lineCount, through a run of unrecognised
                        // lines at the start of the file, lineBreak advances until one of them
                        // ends with '*'. That line resets lineBreak and is left out of lineCount;
                        // after that the counters differ and unrecognised lines are only counted.
                        if (lineBreak == lineCount)
                        {
                            if (line.EndsWith("*"))
                            {
                                lineBreak = 0;
                                continue;
                            }
                            else
                            {
                                lineBreak++;
                            }

                        }
                    }

                    lineCount++;
                }

                // The held-back last line must be exactly five characters: one leading character
                // followed by the four hex digits of the file checksum.
                if (line?.Length == 5)
                {
                    string checksumString = GetNumber(line, 1);

                    Logger.Info($"Calculated Buffer Checksum: {(checkSum & 0xFFFF):X} - {HexStringToInt(checksumString):X} ");

                    // A stored 0000 skips the comparison; otherwise the low 16 bits of the
                    // first-pass sum must match, so a sum of 0x1A2B3 must be written as A2B3.
                    if (checksumString != "0000")
                        if ((checkSum & 0xFFFF) != HexStringToInt(checksumString))
                            return new JedResponse() { StatusFlag = false, ResponseText = $"File Checksum is not a match. From file: 0x{checksumString}, calculated: 0x{checkSum:X4}" };

                }
                else
                {
                    Logger.Info($"{line} - length:{line?.Length} ");
                    return new JedResponse() { StatusFlag = false, ResponseText = $"Unknown Tag in line: {lineCount} " };
                }

                Logger.Info($"Lines found in file: {lineCount} ");
            }

            // The final checks run in this order, so an unclosed L or E field is reported before
            // missing tags or wrong counts.
            if (lFuseFound)
            {
                returnVal.StatusFlag = false;
                returnVal.ResponseText = "File Error - getLFuses is true - invalid L Fuses in *.jed file";

                return returnVal;
            }

            else if (eFuseFound)
            {
                returnVal.StatusFlag = false;
                returnVal.ResponseText = "File Error - getEFuses is true - invalid E Fuses in *.jed file";

                return returnVal;
            }

            else if (!CFound || !LFound || !QfFound)
            {
                returnVal.StatusFlag = false;
                returnVal.ResponseText = "Some Tags are missing - might not be *.jed file";

                return returnVal;
            }

            else if (eFuseCount != EFuseCount)
            {
                returnVal.StatusFlag = false;
                returnVal.ResponseText = $"Number of E - Fuses translated from file: {eFuseCount} - Expected: {EFuseCount}";

                return returnVal;
            }
            else if (fuseCount != (LFuseCount + EFuseCount))
            {
                // For example, LFuseCount 1024 and EFuseCount 64 require exactly 1088 decoded
                // fuses.
                returnVal.StatusFlag = false;
                returnVal.ResponseText = $"Number of L & E - Fuses translated from file: {fuseCount} - Expected: {(LFuseCount + EFuseCount)}";

                return returnVal;
            }
            else
                return returnVal;    // jedec file looks fine
        }

        /// <summary>
        /// Builds the export from TranslatedBuffer as DetectJedFile left it: a fixed S0 header
        /// record, data records starting at address 0, and a fixed S7 closing record.
        /// </summary>
        public static byte[] TranslateJedFile(string filePath)
        {
            var sRecord = new StringBuilder();

            sRecord.Append("S00B00004461746120492F4F93");
            sRecord.AppendLine();

            sRecord.Append(ConvertByteArrayToSRecord(TranslatedBuffer, 0x00000000));

            sRecord.Append("S70500000000FA");


            // GetBytes writes no byte-order mark even though the encoding is created with one
            // enabled; that flag only affects GetPreamble.
            return new UTF8Encoding(true).GetBytes(sRecord.ToString());
        }

        /// <summary>
        /// Returns the characters from startIndex up to the first '*' or the line end; for example,
        /// QF1024* read from index 2 gives 1024.
        /// </summary>
        private static string GetNumber(string line, int startIndex)
        {
            string number = string.Empty;

            for (int i = startIndex; i < line.Length; i++)
            {
                string ch = line.Substring(i, 1);
                if (ch == "*")
                {
                    break;
                }
                number += ch;
            }

            return number;
        }

        /// <summary>
        /// A failed parse leaves 0, so a non-numeric value reads as zero.
        /// </summary>
        private static uint DecStringToInt(string number)
        {
            int myInt = 0;
            Int32.TryParse(number, out myInt);
            return (uint)myInt;
        }

        /// <summary>
        /// Parses hex digits with no prefix and returns 0 when the text does not parse, for example
        /// when it holds a non-hex character.
        /// </summary>
        private static uint HexStringToInt(string number)
        {
            Int32.TryParse(number, System.Globalization.NumberStyles.HexNumber, null, out int hexValue);
            return (uint)hexValue;
        }

        /// <summary>
        /// Writes one address line from SetStartAddress, then one S3 record per 16 bytes holding
        /// the type, count, 32-bit address, data and a checksum byte.
        /// </summary>
        public static string ConvertByteArrayToSRecord(byte[] byteArray, uint targetAddress)
        {
            var s_record = new StringBuilder();

            // First, set the new address
            s_record.Append(SetStartAddress(targetAddress));

            for (int i = 0; i < byteArray.Length; i += 16)
            {
                // The last record may be shorter; for example, 37 bytes give records of 16, 16 and
                // 5 bytes at offsets 0x00, 0x10 and 0x20.
                int length = Math.Min(16, byteArray.Length - i);
                s_record.Append("S3");

                // The count covers the 4 address bytes, the data and the checksum byte, so 16 data
                // bytes give 0x15, and the running sum starts from it.
                byte checksum = (byte)(length + 5);
                s_record.Append(checksum.ToString("X2"));

                // (i / 16) * 16 equals i because i steps by 16, so the address is targetAddress
                // plus the byte offset.
                long itemAddress = targetAddress + (i / 16) * 16;
                checksum += (byte)(itemAddress >> 24);
                checksum += (byte)(itemAddress >> 16);
                checksum += (byte)(itemAddress >> 8);
                checksum += (byte)(itemAddress);
                s_record.Append(itemAddress.ToString("X8"));

                for (int j = 0; j < length; j++)
                {
                    byte val = byteArray[i + j];
                    checksum += val;
                    s_record.Append(val.ToString("X2"));
                }

                // The byte sum wraps modulo 256 and its ones' complement closes the record; for
                // example, a sum of 0x2C is written as D3.
                s_record.Append((0xFF - checksum).ToString("X2"));
                s_record.AppendLine();
            }

            return s_record.ToString();
        }

        /// <summary>
        /// Builds a colon-prefixed line that carries the upper 16 bits of targetAddress.
        /// </summary>
        private static string SetStartAddress(uint targetAddress)
        {
            var s_record = new StringBuilder();

            s_record.Append(":02000004");

            // Starts at 0x06, the sum of the count 0x02 and type 0x04 in the prefix, then adds
            // both address bytes; the two's complement of the byte sum closes the line, so for
            // address 0 it is :020000040000FA.
            byte checksum = 0x06;

            // need to change the 'pointer' for the S3-records
            byte ih = (byte)((targetAddress >> 24) & 0xFF);
            checksum += ih;
            s_record.Append(ih.ToString("X2"));
            byte il = (byte)((targetAddress >> 16) & 0xFF);
            checksum += il;
            s_record.Append(il.ToString("X2"));

            s_record.Append(((byte)(0x100 - checksum)).ToString("X2"));
            s_record.AppendLine();

            return s_record.ToString();
        }

    }


    /// <summary>
    /// Result of DetectJedFile: StatusFlag true with ResponseText left null on success, or false
    /// with a message naming the first failed check.
    /// </summary>
    public class JedResponse
    {
        public bool StatusFlag { get; set; }
        public string ResponseText { get; set; }

        public JedResponse()
        {

        }
    }
}
