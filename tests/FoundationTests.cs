/*
 * Checks a JEDEC fuse-file loader, PKCS#11 attribute and mechanism builders, and two small host
 * entries. The loader tests write a temporary JEDEC file and run detection on it. They then read
 * the translated buffer or the S-record output that FileLoaderJed holds in static members. Every
 * detection is preceded by constructing and initialising a loader. The PKCS#11 tests index a
 * template's attributes by type and check the values that decide how a key may be used.
 */
using System.Text;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Xunit;

// FileLoaderJed keeps its state in static members, so its tests run one after another in this class.
public class FileLoaderJedTests
{
    // 16 L fuses (2 bytes), 8 E fuses (1 byte), a 32-bit user code (4 bytes) and the security flag.
    private static readonly string[] GoodLines =
    {
        "\u0002test device*", "QP24*", "QF16*", "G0*", "F1*", "L0", "1010101011110000*", "E11001100*", "C0064*", "UH12345678*",
    };

    /// <summary>Writes the lines as a JEDEC file closed by ETX and the file checksum (or the one given).</summary>
    private static string WriteJed(IEnumerable<string> lines, string checksum = null)
    {
        // The checksum sums every character from the leading STX through the ETX, keeps 16 bits
        // and writes them as four hex digits.
        var text = string.Join("\n", lines) + "\n\u0003";
        checksum ??= (text.Sum(c => c) & 0xFFFF).ToString("X4");
        var path = Path.GetTempFileName();
        File.WriteAllText(path, text + checksum + "\n");
        return path;
    }

    private static JedResponse Detect(string path)
    {
        // The constructor arguments repeat the good file's sizes in order: 2 L bytes, 1 E byte, 4
        // user-code bytes, 16 L fuses, 8 E fuses and 32 user-code bits.
        new FileLoaderJed(2, 1, 4, 16, 8, 32).Init();
        return FileLoaderJed.DetectJedFile(path);
    }

    /// <summary>
    /// Replaces every copy of one good line with the replacement split on newlines. An empty
    /// replacement drops the line, as in the missing C tag row.
    /// </summary>
    private static JedResponse Detect(string line, string replacement) =>
        Detect(WriteJed(GoodLines.SelectMany(l => l == line ? replacement.Split('\n', StringSplitOptions.RemoveEmptyEntries) : new[] { l })));

    [Fact]
    public void GoodFileIsAcceptedAndTranslatedToSRecords()
    {
        var response = Detect(WriteJed(GoodLines));

        Assert.True(response.StatusFlag, response.ResponseText);
        // The data record packs each group of eight fuses with the first fuse in the lowest bit:
        // 10101010 gives 0x55, 11110000 gives 0x0F and the E fuses 11001100 give 0x33. The user
        // code 12345678 follows as 78 56 34 12, then one more byte.
        Assert.Equal(
            "S00B00004461746120492F4F93\n:020000040000FA\nS30D00000000550F33785634120146\nS70500000000FA",
            Encoding.UTF8.GetString(FileLoaderJed.TranslateJedFile("unused")).ReplaceLineEndings("\n"));
    }

    /// <summary>
    /// Each row swaps one line of the good file. For example, L1 starts the 16 L fuses at index 1,
    /// beyond the 16-fuse buffer. L24 followed by 1* adds a 25th fuse where 16 + 8 = 24 are
    /// expected.
    /// </summary>
    [Theory]
    [InlineData("C0064*", "", "Some Tags are missing")]
    [InlineData("QP24*", "QP24*\nQP24*", "Multiple QP Tags found")]
    [InlineData("QF16*", "QF16*\nQF16*", "Multiple QF Tags found")]
    [InlineData("G0*", "G0*\nG0*", "Multiple G Tags found")]
    [InlineData("F1*", "F1*\nF1*", "Multiple F Tags found")]
    [InlineData("C0064*", "C0064*\nC0064*", "Multiple C Tags found")]
    [InlineData("UH12345678*", "UH12345678*\nUH12345678*", "Multiple U Tags found")]
    [InlineData("QP24*", "QP24", "QP Tag not ending with *")]
    [InlineData("G0*", "G00*", "Format Error on Tag G found")]
    [InlineData("C0064*", "C0065*", "Fuse Checksum is not a match")]
    [InlineData("1010101011110000*", "10101010 11110000*", "Fuse line contains invalid characters")]
    [InlineData("E11001100*", "E1100x100*", "E Fuse line contains invalid characters")]
    [InlineData("UH12345678*", "UH12345678*\nL24", "File Error - getLFuses is true")]
    [InlineData("QF16*", "QF17*", "Fuse Count incorrect. From file: 17 - Expected: 16")]
    [InlineData("L0", "L1", "Buffer size is too small")]
    [InlineData("E11001100*", "E1100110*", "Number of E - Fuses translated from file: 7 - Expected: 8")]
    [InlineData("UH12345678*", "UH12345678*\nL24\n1*", "Number of L & E - Fuses translated from file: 25 - Expected: 24")]
    [InlineData("UH12345678*", "UH1234567*", "User Code length is not 32")]
    [InlineData("UH12345678*", "UH1234567a*", "User Code contains invalid characters")]
    [InlineData("UH12345678*", "UX12345678*", "Unknown User Code format: X")]
    [InlineData("UH12345678*", "U0000000000000000000000000000000x*", "User Code line contains invalid characters")]
    public void BrokenRuleIsRejectedWithItsMessage(string line, string replacement, string message)
    {
        var response = Detect(line, replacement);

        Assert.False(response.StatusFlag);
        Assert.Contains(message, response.ResponseText);
    }

    [Theory]
    [InlineData("0000", true)] // a zero checksum is not checked
    [InlineData("1234", false)]
    public void FileChecksumIsComparedUnlessZero(string checksum, bool accepted)
    {
        var response = Detect(WriteJed(GoodLines, checksum));

        Assert.Equal(accepted, response.StatusFlag);
        // Only the first 28 characters are compared, the length of the mismatch text. An accepted
        // file has no response text, so the null-conditional slice yields null.
        Assert.Equal(accepted ? null : "File Checksum is not a match", response.ResponseText?[..28]);
    }

    [Fact]
    public void FileWithoutAChecksumLineIsRejected()
    {
        var path = Path.GetTempFileName();
        // Without the ETX and the checksum line, the trailing '*' line is read as a tag and
        // rejected.
        File.WriteAllText(path, string.Join("\n", GoodLines) + "\n*\n");

        Assert.Contains("Unknown Tag in line", Detect(path).ResponseText);
    }

    /// <summary>
    /// H reads hex digits, A reads ASCII characters, and U followed by digits reads 32 binary
    /// digits. Each value is stored little-endian, so ABCD (0x41424344) lands as 44 43 42 41 and
    /// binary 0x00000103 as 03 01 00 00.
    /// </summary>
    [Theory]
    [InlineData("UH12345678*", "78563412")]
    [InlineData("UAABCD*", "44434241")]
    [InlineData("U00000000000000000000000100000011*", "03010000")]
    public void UserCodeOfEachFormatLandsAfterTheFuses(string line, string bytes)
    {
        Assert.True(Detect("UH12345678*", line).StatusFlag);

        // Offset 3 skips the two L-fuse bytes and the one E-fuse byte.
        Assert.Equal(bytes, Convert.ToHexString(FileLoaderJed.TranslatedBuffer, 3, 4));
    }

    [Fact]
    public void SRecordsSplitIntoSixteenByteRecordsWithTheirChecksums()
    {
        // Seventeen bytes at 0x12345678 give an extended address record, a full 16-byte S3 record
        // and a 1-byte S3 record at 0x12345688. The S3 length counts address, data and checksum (4
        // + 16 + 1 = 0x15). The checksum is the one's complement of the byte sum:
        // 06+12+34+56+88+10 = 0x13A, whose low byte 0x3A complements to 0xC5.
        var records = FileLoaderJed.ConvertByteArrayToSRecord(Enumerable.Range(0, 17).Select(i => (byte)i).ToArray(), 0x1234_5678);

        Assert.Equal(
            ":020000041234B4\nS31512345678000102030405060708090A0B0C0D0E0F5E\nS3061234568810C5\n",
            records.ReplaceLineEndings("\n"));
    }
}

public class Pkcs11Tests
{
    /// <summary>
    /// Keys attributes by type so a test can look one up, and ToDictionary throws if a type appears
    /// twice.
    /// </summary>
    private static Dictionary<CKA, IObjectAttribute> ByType(List<IObjectAttribute> attributes) =>
        attributes.ToDictionary(a => (CKA)a.Type);

    [Theory]
    [InlineData(false, 7)]
    [InlineData(true, 8)]
    public void PrivateKeyTemplateIsSensitiveUnlessExtractable(bool extractable, int count)
    {
        // An extractable key adds CKA_EXTRACTABLE, which takes the count from 7 to 8, and is
        // marked not sensitive. A non-extractable key is sensitive. Both are ECDSA signing keys.
        var attributes = new AlgoUseCaseTemplates().GetPrivateKeyAttributes("key", extractable);

        var byType = ByType(attributes);
        Assert.Equal(count, attributes.Count);
        Assert.Equal(!extractable, byType[CKA.CKA_SENSITIVE].GetValueAsBool());
        Assert.Equal(extractable, byType.ContainsKey(CKA.CKA_EXTRACTABLE));
        Assert.True(byType[CKA.CKA_SIGN].GetValueAsBool());
        Assert.Equal((ulong)CKK.CKK_ECDSA, byType[CKA.CKA_KEY_TYPE].GetValueAsUlong());
    }

    [Fact]
    public void RsaPublicKeyTemplateForGenerationCarriesSizeAndExponent()
    {
        var templates = new AlgoUseCaseTemplates();

        // The generation template carries a 2048-bit modulus size and the public exponent 65537 as
        // the big-endian bytes 01 00 01. The plain public-key template has no modulus size.
        var generate = ByType(templates.GetRsaPublicKeyAttributesGenerate(2048));

        Assert.Equal(2048ul, generate[CKA.CKA_MODULUS_BITS].GetValueAsUlong());
        Assert.Equal(new byte[] { 1, 0, 1 }, generate[CKA.CKA_PUBLIC_EXPONENT].GetValueAsByteArray());
        Assert.DoesNotContain(CKA.CKA_MODULUS_BITS, ByType(templates.GetRsaPublicKeyAttributes()).Keys);
    }

    [Fact]
    public void MechanismIsBuiltWithOrWithoutParameters()
    {
        var mechanisms = new AlgoUseCaseMechanisms();

        // The mechanism's type matches the CKM whether it is built with no parameter, a raw
        // 16-byte parameter or a parameters object from the factory.
        Assert.Equal((ulong)CKM.CKM_ECDSA_SHA256, mechanisms.GetMechanismObject(CKM.CKM_ECDSA_SHA256).Type);
        Assert.Equal((ulong)CKM.CKM_AES_CBC_PAD, mechanisms.GetMechanismObject(CKM.CKM_AES_CBC_PAD, new byte[16]).Type);
        var parameters = new MechanismParamsFactory().CreateCkMacGeneralParams(8);
        Assert.Equal((ulong)CKM.CKM_AES_CMAC_GENERAL, mechanisms.GetMechanismObject(CKM.CKM_AES_CMAC_GENERAL, parameters).Type);
    }
}

public class HostEntryTests
{
    [Fact]
    public void PerformanceEstimatesStartAtADefaultThatSettingsReplace()
    {
        // Every estimate starts at 0.1, and a set value replaces it.
        IDriverPerformance performance = new AlgoPerformance();
        Assert.Equal(new[] { 0.1, 0.1, 0.1, 0.1, 0.1 },
            new[] { performance.EraseTime, performance.BlankCheckTime, performance.ProgrammingTime, performance.VerifyTime, performance.OverheadTime });

        performance.ProgrammingTime = 2.5;
        Assert.Equal(2.5, performance.ProgrammingTime);
    }

    [Fact]
    public void ManufacturerEntryCarriesNameCodeAndId()
    {
        // The list entry exposes a name, a code and a numeric id.
        var microchip = ManufacturerList.Microchip;

        Assert.Equal(("Microchip", "TALNORIO", 0x2C), (microchip.Name, microchip.Code, microchip.Id));
    }
}
