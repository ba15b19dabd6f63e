/*
 * Pairing either ends after a timeout or stays always on.
 */
namespace Bluetooth_Control_Software
{
    public enum PairingModeEnum
    {
        PairingMode_Timeout,
        PairingMode_AlwaysOn
    }

    /// <summary>
    /// Holds the pairing mode for MainWindow's UserDataContext.
    /// </summary>
    public class PairingModeType
    {
        public PairingModeEnum pairingModeEnum { get; set; }
    }
}
