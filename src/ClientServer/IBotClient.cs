/*
 * Contract for a bot that receives messages locally and can be destroyed.
 */
namespace ClientServer
{
    public interface IBotClient
    {
        void LocalMessageReceived(Message message);
        void Destroy();
    }
}
