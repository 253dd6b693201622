/*
 * Powers the target on. It drives the SWD, TX and VIO control pins low, sets the MB reset control,
 * and then powers Vcc and Vio at the voltages held in the two properties. Both voltages default to
 * 3.3 V and have to be set before Run to use other levels.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20PowerUp : IRun, IOperation
    {

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // properties

        private readonly VhdlMB3_V03Api _api;

        /// <summary>
        /// Passed unchanged to VccPowerUp, and no range is checked here. VioVoltage is handled the
        /// same way for VioPowerUp.
        /// </summary>
        public float VccVoltage { get; set; }

        public float VioVoltage { get; set; }

        private bool _enabled = true;

        public AlgoAtSamC20PowerUp(VhdlMB3_V03Api api)
        {
            VccVoltage = 3.3f;
            VioVoltage = 3.3f;
            _api = api;
        }

        public void Run()
        {
            // All three pins are low before either supply comes on.
            _api.SetPin("EX5", false);        // SWD PIN
            _api.SetPin("EX9", false);        // TX PIN
            _api.SetPin("EX17", false);       // VIO PIN

            // Turn to MB is select.
            _api.MBControl(MBControlE.MBCtrl_ResetMB, true);

            // Vcc comes up before Vio.
            _api.VccPowerUp(VccVoltage);
            _api.VioPowerUp(VioVoltage);
        }

        #region IOperation

        /// <summary>
        /// Always reports success and adds no errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        #endregion IOperation

        #region IConfiguration

        public bool Optional => false;
        public bool Enabled { get => _enabled; set => _enabled = value; }
        public string Name => "Power Up";

        public bool ModifiesDevice => true;

        public bool RunSerial => false;

        #endregion IConfiguration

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
    }
}
