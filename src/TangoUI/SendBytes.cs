/*
 * Declares a contract for sending a counted slice of bytes from an offset.
 */
namespace TangoUI
{
    public interface SendBytes
    {
        void Send(uint aOffset, uint aCount, byte[] aBytes);
    }
}
