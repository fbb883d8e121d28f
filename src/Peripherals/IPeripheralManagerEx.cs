namespace Keysight.ModularInstruments.M9xxxSupport.Peripherals
{
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>Represents M9693A's peripherals that are not available for M8195A.</summary>
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeripheralManagerEx : IPeripheralManager
    {
        /// <summary>Returns the AMS Maxim 1031s ADC channel voltage. It is used to measure internal voltages in the service mode.
        /// </summary>
        double Maxim1031_ReadChannel(short Pin);
        /// <summary> Reads the module temperature on the temperature sensor based on the sampling rate. </summary>
        double Maxim1031_ReadTemperature();
        /// <summary>ADC conversion sampling frequency in samples/second.</summary>
        int Maxim1031_Averaging
        {
            // Reads the sampling rate used for the ADC conversions.
            get;
            // Changes the sampling rate, which affects the readings returned by
            // Maxim1031_ReadTemperature.
            set;
        }
    }
}
