/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using System.Security.Cryptography;

namespace DORNEVIO.Helpers
{
    public class AesDecryption
    {
     

        public AesDecryption()
        {
           
        }

    }
}
