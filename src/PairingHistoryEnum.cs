/*
 * How many paired devices are remembered: none, the last one, or seven.
 */
namespace Bluetooth_Control_Software
{
    public enum PairingHistoryEnum
    {
		PairingHistory_ForgetDevice,
		PairingHistory_OnlyRememberLastDevice,
		PairingHistory_RememberLast7PairedDevices
	}

	/// <summary>
	/// Holds the pairing history for MainWindow's UserDataContext.
	/// </summary>
	public class PairingHistoryType
	{
		public PairingHistoryEnum pairingHistoryEnum { get; set; }
	}
}
