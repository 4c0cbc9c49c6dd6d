/*
 * Declares an empty class with no members or behavior.
 */
namespace DORNEVIO.Entities
{
    public class AuthenticationEntity
    {
    }
}
