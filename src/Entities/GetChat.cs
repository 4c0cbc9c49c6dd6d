/*
 * Request shape naming a sender id and a receiver id.
 */
namespace DORNEVIO.Entities
{
    public class GetChat
    {
        public int SenderId { get; set; }
        public int ReceiverId { get; set; }
    }
}
