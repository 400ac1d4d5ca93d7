/*
 * Callback contract notified of an incoming message, given its page number.
 */
namespace ThrottleLibrary.Messages
{
    public interface MessagesListener
    {
        void IncommingMessage(int page);
    }
}
