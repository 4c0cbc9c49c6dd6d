/*
 * Stores chat messages and reads back the exchange between two users, using a DornevioDbContext
 * owned by each model instance.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;

namespace DORNEVIO.Models
{
    public class ChatModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        public Ret Save(ChatEntity entity)
        {
            try
            {
                db.Chat.Add(entity);
                db.SaveChanges();
                // Passing 0 always gives "Chat saved successfully.", and the saved entity is
                // returned carrying any key that SaveChanges generated.
                return new Ret { status = true, message = SaveSuccessMessage(0, "Chat"), data = entity };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Save chat at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        // the conversation between the two users, both ways, oldest first
        public Ret GetChat(int senderId, int receiverId)
        {
            try
            {
                // Either direction matches. When senderId equals receiverId, both conditions
                // collapse to that user's messages to themself.
                var data = db.Chat.Where(x => (x.SenderId == senderId && x.ReceiverId == receiverId) || (x.SenderId == receiverId && x.ReceiverId == senderId))
                    .OrderBy(x => x.ChatId).ToList();
                return new Ret { status = true, message = FetchMessage(data, "Chat"), data = data };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Get chat at " + DateTime.Now.ToString() + " message " + ex.Message);
                // A query failure is logged and reported as status false with "No data found.".
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
    }
}
