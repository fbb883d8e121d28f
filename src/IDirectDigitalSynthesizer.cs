namespace Keysight.ModularInstruments.M9xxxSupport
{
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Keysight.ModularInstruments.Source;

    /// <summary>Provides properties and methods to control the DDS core.</summary>
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IDirectDigitalSynthesizer : ISourceOutputPort
    {
        /// <summary>Controls the clock frequency for the Direct Digital Synthesizer (DDS) signal generation.</summary>
        double ClockFrequency { get; set; }
        /// <summary>Gets the clock frequency range for the Direct Digital Synthesizer (DDS) signal generation.</summary>
        void ClockFrequencyLimits(out double minimum, out double maximum);
        /// <summary>Configures relative phase offset between frequency sweeps of the RF output and the IQ DDS output.</summary>
        double PhaseOffset { get; set; }
        /// <summary>Gets the phase offset range between RF output sweeps and the IQ DDS output sweepss.</summary>
        void PhaseOffsetLimits(out double minimum, out double maximum);

        /// <summary>For each specified exception, index 0 of the character array, if true,
        /// signifies that the exception tripped and index 1 signifies that the exception
        /// tripped for a second time before the status exception was cleared. Clearing the
        /// status brings the instrument into a non-exception state and, therefore,
        /// the next time status exceptions are queried, an exception status of false
        /// is returned. Once a status exception is tripped, it does not indicate that
        /// the property was reset to its default value.</summary>
        /// <param name="trippedExceptions">Each character signifies the status of an
        /// exception. True indicates the exception tripped. False indicates the exception
        /// did not trip.</param>
        /// <param name="trippedExceptionDescriptions">A description of the exceptions
        /// that tripped.</param>
        /// <returns>True if any exceptions tripped, else false.</returns>
        bool StatusExceptions(out string trippedExceptions, out string trippedExceptionDescriptions);
    }
}
