/*
 * The deck states; Read makes sound only in Playing.
 */
namespace DJDesk.AudioProvider
{
    public enum PlayerStatus
    {
        Stop,
        Playing,
        Pause
    }
}
