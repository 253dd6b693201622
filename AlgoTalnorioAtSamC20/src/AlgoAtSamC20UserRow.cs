/*
 * Writes, verifies or reports the two 32-bit NVM user row words. Four configurable properties hold
 * the wanted values and masks; they start from the constructor arguments and are shown only while
 * the step is enabled. Run dispatches on the job kind: set writes and then verifies, read only
 * verifies, and status reporting reads the chip's words back into UserRow1 and UserRow2 and logs
 * them. The write and verify work is done by AlgoAtSamC20Data.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20UserRow : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private AlgoPhy.VhdlMB3_V03Api _api;
        private AlgoAtSamParameter _params;
        private AlgoAtSamC20Data _swdAtSamC20Data;

        #region IAlgorithmBase Members

        public bool Optional => true;
        public string Name => "User Row";
        public bool ModifiesDevice => true;
        public bool RunSerial => false;

        /// <summary>
        /// The constructor starts this switch at false. The four entries below each depend on this
        /// label through DependentConfigurable.
        /// </summary>
        [Configurable("User Row - Enable:", ConfigurationAccess.ReadWrite, "To enable or disable the User Row")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The value and mask properties are shown in hex. In the status report, set mask bits keep
        /// the value bit and clear mask bits are shown as 1.
        /// </summary>
        [Configurable("User Row [31-0]", ConfigurationAccess.ReadWriteAll, "User Row Value", ConfigurationPresentation.Hex)]
        [DependentConfigurable("User Row - Enable:", Condition.IsEqualToValue, true)]
        public uint UserRow1 { get; set; }

        [Configurable("User Row Mask [31-0]", ConfigurationAccess.ReadWriteAll, "User Row Mask", ConfigurationPresentation.Hex)]
        [DependentConfigurable("User Row - Enable:", Condition.IsEqualToValue, true)]
        public uint UserRowMask1 { get; set; }

        [Configurable("User Row [63-32]", ConfigurationAccess.ReadWriteAll, "User Row Value", ConfigurationPresentation.Hex)]
        [DependentConfigurable("User Row - Enable:", Condition.IsEqualToValue, true)]
        public uint UserRow2 { get; set; }

        [Configurable("User Row Mask [63-32]", ConfigurationAccess.ReadWriteAll, "User Row Mask", ConfigurationPresentation.Hex)]
        [DependentConfigurable("User Row - Enable:", Condition.IsEqualToValue, true)]
        public uint UserRowMask2 { get; set; }

        #endregion IAlgorithmBase Members

        public AlgoAtSamC20UserRow(AlgoPhy.VhdlMB3_V03Api api, AlgoAtSamParameter parameter, AlgoAtSamC20Data swdAtSamC20Data,
            uint initValue1, uint mask1, uint initValue2, uint mask2)
        {
            _api = api;
            _params = parameter;
            _swdAtSamC20Data = swdAtSamC20Data;

            Enabled = false;

            // The caller supplies the starting values and masks for both words.
            UserRow1 = initValue1;
            UserRowMask1 = mask1;
            UserRow2 = initValue2;
            UserRowMask2 = mask2;
        }

        public void Run()
        {

            switch (_params.JobProcess)
            {
                case (byte)AlgoJobProcesses.JobSetTarget:
                    // The same values and masks are verified right after the write.
                    _swdAtSamC20Data.WriteUserRow(UserRow1, UserRow2, UserRowMask1, UserRowMask2);
                    _swdAtSamC20Data.VerifyNvmUserRow(UserRow1, UserRow2, UserRowMask1, UserRowMask2);
                    break;

                case (byte)AlgoJobProcesses.JobReadTarget:
                    _swdAtSamC20Data.VerifyNvmUserRow(UserRow1, UserRow2, UserRowMask1, UserRowMask2);
                    break;

                case (byte)AlgoJobProcesses.JobReportAlgoStatus:
                    // Overwrites UserRow1 and UserRow2 with what the chip holds, so after a status
                    // job the properties show the chip's contents. A later set job on this same
                    // instance would write those values.
                    uint read;
                    _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, AtSamRegisters.NVM_USER_ROW_LOW, "User Row 1");
                    UserRow1 = read;
                    Logger.Info("   DUT{0} - User Row [31-00]: 0x{1:X8} ", _params.DutId, read);

                    _params.AlgoSwdDesignAtSam.SWD_ReadMemSet(out read, AtSamRegisters.NVM_USER_ROW_HIGH, "User Row 2");
                    UserRow2 = read;
                    Logger.Info("   DUT{0} - User Row [63-32]: 0x{1:X8} ", _params.DutId, read);

                    // For example, UserRow1 0x12345678 with mask 0x0000FFFF gives 0x00005678 |
                    // 0xFFFF0000 = 0xFFFF5678. Only the logged values change; the properties keep
                    // the raw words.
                    uint userRow1Value = (UserRow1 & UserRowMask1) | ~UserRowMask1;
                    uint userRow2Value = (UserRow2 & UserRowMask2) | ~UserRowMask2;
                    Logger.Info("   DUT{0} - User Row [31-00]: 0x{1:X8} - [63-32]: 0x{2:X8} - Reserved Bits = '1' ",
                        _params.DutId, userRow1Value, userRow2Value);
                    break;

                default:
                    break;
            }
        }

        #region IOperation

        /// <summary>
        /// Returns false and adds no errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        #endregion IOperation

        #region IConfiguration

        /// <summary>
        /// Test and the accessors below return fixed values and do nothing to the hardware.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion IConfiguration
    }
}
