using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// CommonModule resides at the third tier. PcieModule is the second. IviBase is the first tier.
    /// </summary>
    public abstract class CommonModuleEx :
        Core.Breckenridge.Module.CommonModule
    {
        #region Constructor

        /// <summary>
        /// Constructor for code reuse for derived CommonModule
        /// </summary>
        /// <param name="moduleName">Module name of the instrument to be initialized. </param>
        /// <param name="moduleType">Module type of the instrument to be initialized.</param>
        /// <param name="visaSession">Individual connection handle to an instrument or interface session</param>
        /// <param name="regDriver">Instance of the register driver</param>
        /// <param name="options">Options to be used during initialization</param>
        protected CommonModuleEx(string moduleName, int moduleType,
                             ISession visaSession, 
                             IRegDriver regDriver, 
                             Dictionary<string, string> options):
                             base(moduleName, moduleType,
                             visaSession, 
                             regDriver, 
                             options)
        {
        }

        /// <summary>
        /// Constructor for code reuse for derived CommonModule
        /// </summary>
        /// <param name="apiSession">API session used to open the instrument</param>
        /// <param name="moduleName">Module name of the instrument to be initialized. </param>
        /// <param name="moduleType">Module type of the instrument to be initialized.</param>
        /// <param name="visaSession">Individual connection handle to an instrument or interface session</param>
        /// <param name="regDriver">Instance of the register driver</param>
        /// <param name="options">Options to be used during initialization</param>
        protected CommonModuleEx(IApiSession apiSession, string moduleName, int moduleType,
                             ISession visaSession, 
                             IRegDriver regDriver, 
                             Dictionary<string, string> options):
                             base(apiSession, moduleName, moduleType,
                             visaSession, 
                             regDriver, 
                             options)
        {
        }

        /// <summary>
        /// Constructor for code reuse for derived CommonModule
        /// </summary>
        /// <param name="apiSession">API session used to open the instrument</param>
        /// <param name="moduleName">Module name of the instrument to be initialized. </param>
        /// <param name="moduleType">Module type of the instrument to be initialized.</param>
        /// <param name="instanceId">Instance ID of the instrument to be initialized.</param>
        /// <param name="visaSession">Individual connection handle to an instrument or interface session</param>
        /// <param name="regDriver">Instance of the register driver</param>
        /// <param name="options">Options to be used during initialization</param>
        protected CommonModuleEx(IApiSession apiSession, string moduleName, 
                                 int moduleType, int instanceId,
                                 ISession visaSession, 
                                 IRegDriver regDriver, 
                                 Dictionary<string, string> options) :
                             base(apiSession, moduleName, moduleType, instanceId,
                             visaSession,
                             regDriver, 
                             options)
        {
        }
        #endregion

        /// <summary>
        /// Returns the temperature in degrees Celcius.
        /// </summary>
        public override double Temperature
        {
            // Every read of this property triggers a bus measurement first, so reads are not cheap
            // and should not be polled in tight loops.
            get
            {
                // calling MeasureABus upon result
                base.MeasureABus(TemperatureABusNodeName, 2000, 10, 0, 10);
                // This is read after MeasureABus so that the base value reflects the measurement
                // just taken.
                return base.Temperature;
            }
        }
    }

}
