/*
 * Supplies the driver's default time estimates for erase, blank check, programming, verify and
 * overhead through the IDriverPerformance interface, each starting at 0.1.
 */
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    public class AlgoPerformance : DataIO.Viper.DriverInterface.Driver.IDriverPerformance
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AlgoPerformance()
        {
            // All five estimates start at 0.1 rather than the double default of 0.0. No unit is
            // fixed here, so a new value must match what readers of IDriverPerformance expect.
            EraseTime = 0.1;
            BlankCheckTime = 0.1;
            ProgrammingTime = 0.1;
            VerifyTime = 0.1;
            OverheadTime = 0.1;
        }

        [ConfigurableAttribute(ConfigurationAccess.SessionReadWrite)]
        public double EraseTime { get; set; }

        [ConfigurableAttribute(ConfigurationAccess.SessionReadWrite)]
        public double BlankCheckTime { get; set; }

        [ConfigurableAttribute(ConfigurationAccess.SessionReadWrite)]
        public double ProgrammingTime { get; set; }

        [ConfigurableAttribute(ConfigurationAccess.SessionReadWrite)]
        public double VerifyTime { get; set; }

        [ConfigurableAttribute(ConfigurationAccess.SessionReadWrite)]
        public double OverheadTime { get; set; }
    }
}
