using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.M9xxxSupport;

namespace M9xxxSupport.Tests
{
    /// <summary>
    /// A driver's module: a CommonModuleEx over a simulated device, as a driver builds it.
    /// </summary>
    internal sealed class SimulatedModule : CommonModuleEx
    {
        private SimulatedModule(ISession session, IRegDriver driver, Dictionary<string, string> options)
            : base(new ApiSession(), options["Model"], 1, session, driver, options)
        {
            Session = session;
        }

        public ISession Session { get; private set; }

        public Dictionary<string, string> Options { get { return options; } }

        /// <summary>A module on a new simulated device, its platform driver on PxiBar0 (or the one given).</summary>
        public static SimulatedModule Create(string model, bool simulated = false, PCIeRegDriver driver = null)
        {
            var options = new Dictionary<string, string>
            {
                { "Model", model }, { "SerialNumber", "SN" + model }, { "Slot", "3" }, { "Simulate", simulated.ToString() },
            };
            if (driver == null)
                driver = new PCIeRegDriver(new ISession[] { new SimulatedSession() }, AddressSpace.PxiBar0);
            return new SimulatedModule(driver.Sessions[0], driver, options);
        }
    }
}
