/*
 * Generic wrapper that carries one value of type T in a settable data property.
 */
namespace DORNEVIO.Helpers
{
    public class ApiRespData<T>
    {
        public ApiRespData(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
