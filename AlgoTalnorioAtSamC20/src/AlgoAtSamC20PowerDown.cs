/*
 * Switches the target off. It drives the SWD pin and the level-translator control pin low, pauses
 * 10 ms, then powers down Vcc and after that Vio. It reads no parameters and checks no result from
 * the hardware calls.
 */
#define USE_LOGGER

using System.Collections.ObjectModel;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoTalnorioAtSamC20
{
    [Serializable]
    public class AlgoAtSamC20PowerDown : IRun, IOperation
    {
        // properties

        private readonly VhdlMB3_V03Api _api;
        /// <summary>
        /// Set to true in the constructor and changed only through Enabled.
        /// </summary>
        private bool _enabled;

        public bool DeviceProgrammingSuccessful { get; set; }

        public AlgoAtSamC20PowerDown(VhdlMB3_V03Api api)
        {
            _api = api;
            _enabled = true;
        }

        public void Run()
        {
            _api.SetPin("EX5", false);    // SWD PIN should be inactive to avoid entering in test mode on power down
            _api.SetPin("EX17", false);   // VIO LVL translator control - When Off, it breaks the GPIO
            // Leaves 10 ms between the pin changes and switching off the supplies.
            Thread.Sleep(10);
            // Vcc goes down before Vio, the reverse of the power-up order.
            _api.VccPowerDown();
            _api.VioPowerDown();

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

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "Power Down";

        public bool ModifiesDevice => false;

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
