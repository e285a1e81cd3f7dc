/*
 * Empty base class that PayloadHelper returns and the message payload classes extend.
 */
namespace ClientServer
{
    public class Payload
    {
        public Payload() { }
    }
}
