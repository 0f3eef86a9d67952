using System.Threading;

namespace FamilyManager2014v2
{
    /// <summary>
    /// what Page1 asks the RequestHandler to do
    /// </summary>
    public enum RequestId : int
    {
        None = 0,
        Select = 1
    }

    /// <summary>
    /// Page1's last request, held until RequestHandler runs
    /// </summary>
    public class Request
    {
        private int m_request = (int)RequestId.None;

        /// <summary>
        /// RequestHandler takes the request and leaves None behind
        /// </summary>
        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        /// <summary>
        /// Page1 sets the request when a family is clicked
        /// </summary>
        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
