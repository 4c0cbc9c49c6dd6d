/*
 * Body holding a single int Id; many routes bind it and hand Id to the model.
 */
namespace DORNEVIO.Entities
{
    public class OnlyId
    {
        public int Id { get; set; }
    }
}
