namespace Keysight.ModularInstruments.M9xxxSupport
{
    using Keysight.ModularInstruments;

    /// <summary>Represents the Base interface for all the M9xxx attenators. </summary>
    public interface IM9xxxAttenuator : IAttenuator, IInstrument
    {
        /// <summary>Is true when the attenuator has settled; otherwise, false.</summary>
        bool IsSettled { get; }
        /// <summary> Waits for the attenuator to settle. </summary>
        /// <param name="Timeout">Indicates The timeout in milliseconds. 0 is the equivalent
        /// of using <see cref="IsSettled"/>, -1 is the equivalent of the infinite timeout. </param>         
        /// <returns>Returns the same value that <see cref="IsSettled"/> would at timeout.</returns>
        bool WaitUntilSettled(int Timeout);
    }
}
