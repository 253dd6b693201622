/*
 * Sets the chip's security bit, but only when the job is JobSetTarget. It writes the SSB command
 * to the NVM controller's CTRLA register, waits 10 ms, and then compares INTFLAG, under the READY
 * and ERROR mask, with READY. Every other job kind does nothing. The step is off by default and is
 * exposed as a configurable Enabled switch.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoTalnorioAtSamC20
{
   [Serializable]

    public class AlgoAtSamC20SecurityBit : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private AlgoPhy.VhdlMB3_V03Api _api;
        private AlgoAtSamParameter _params;
        private AlgoAtSamC20Data _swdAtSamC20Data;

        #region IAlgorithmBase Members

        public bool Optional => true;
        public string Name => "Security Bit";
        public bool ModifiesDevice => true;
        public bool RunSerial => false;

        /// <summary>
        /// The Configurable attribute makes this a read-write setting. The constructor starts it at
        /// false.
        /// </summary>
        [Configurable("Security Bit - Enable:", ConfigurationAccess.ReadWrite, "To enable or disable the Security Bit")]
        public bool Enabled { get; set; }

        #endregion IAlgorithmBase Members

        public AlgoAtSamC20SecurityBit(AlgoPhy.VhdlMB3_V03Api api, AlgoAtSamParameter parameter, AlgoAtSamC20Data swdAtSamC20Data)
        {
            _api = api;
            _params = parameter;
            _swdAtSamC20Data = swdAtSamC20Data;

            Enabled = false;
        }

        public void Run()
        {
            // JobProcess is compared with AlgoJobProcesses values cast to byte. A value that
            // matches no case falls to the default and does nothing.
            switch (_params.JobProcess)
            {
                case (byte)AlgoJobProcesses.JobSetTarget:
                    Logger.Info("   DUT{0} - Set Security Bit ", _params.DutId);
                    // The command register is written at the NVMCTRL base plus the CTRLA offset,
                    // and the flags are read at the INTFLAG offset from the same base.
                    _params.AlgoSwdDesignAtSam.SWD_WriteMemSet(AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_CTRLA,
                        AtSamRegisterValues.NVMCTRL_CTRLA_CMD_SSB);
                    Thread.Sleep(10);
                    // A true result means the flags did not match, and this is reported as
                    // NvmSelectionError.
                    var failed = _params.AlgoSwdDesignAtSam.SWD_CompareMemSet(AtSamRegisters.NVMCTRL_BASE + AtSamRegisterOffset.NVM_INTFLAG,
                        AtSamRegisterValues.NVMCTRL_INTFLAG_READY, AtSamRegisterValues.NVMCTRL_INTFLAG_READY | AtSamRegisterValues.NVMCTRL_INTFLAG_ERROR, 1000);

                    if (failed)
                        throw new ViperException(ErrorCodes.NvmSelectionError, $" Failed to set the security bit.");
                    break;

                // Reading and status reporting have nothing to do for this step.
                case (byte)AlgoJobProcesses.JobReadTarget:
                    break;

                case (byte)AlgoJobProcesses.JobReportAlgoStatus:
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
