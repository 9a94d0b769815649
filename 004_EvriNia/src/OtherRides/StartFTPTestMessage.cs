/*
 * Empty marker message whose publication asks FtpTestViewModel to start the FTP test.
 */
namespace EvriNia.OtherRides
{
    public class StartFTPTestMessage
    {

    }
}
