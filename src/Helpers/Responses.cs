/*
 * Generic reply envelopes whose field types the caller picks. DataResponse carries status, a
 * token-expired flag, message and data, DataResponses drops the flag, and ErrorResponse keeps only
 * status and message. Each constructor copies its arguments into the same-named properties, which
 * stay settable afterwards.
 */
namespace DORNEVIO.Responses
{
    public class DataResponse<T1, T2, T3, T4>
    {
        public DataResponse(T1 status, T2 tokenExpired, T3 message, T4 data)
        {
            this.status = status;
            this.tokenExpired = tokenExpired;
            this.message = message;
            this.data = data;
        }

        public T1 status { get; set; }
        public T2 tokenExpired { get; set; }
        public T3 message { get; set; }
        public T4 data { get; set; }
    }

    public class DataResponses<T1, T2, T3>
    {
        public DataResponses(T1 status, T2 message, T3 data)
        {
            this.status = status;
            this.message = message;
            this.data = data;
        }

        public T1 status { get; set; }
        public T2 message { get; set; }
        public T3 data { get; set; }
    }

    public class ErrorResponse<T1, T2>
    {
        public ErrorResponse(T1 status, T2 message)
        {
            this.status = status;
            this.message = message;
        }

        public T1 status { get; set; }
        public T2 message { get; set; }
    }
}
