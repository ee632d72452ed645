/*
 * Internal enum with two resend causes: Delay (0) and HoleInSequence (1).
 */
namespace Lidgren.Network
{
	#region MessageResendReason
	internal enum MessageResendReason
	{
		Delay,
		HoleInSequence
	}
	#endregion
}
