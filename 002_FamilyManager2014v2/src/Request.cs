using System.Threading;

namespace FamilyManager2014v2
{
    /// <summary>
    /// the requests Page1 makes of the RequestHandler
    /// </summary>
    public enum RequestId : int
    {
        None = 0,
        Select = 1
    }

    /// <summary>
    /// the request last made by Page1, kept until the handler takes it
    /// (as Revit SDK's ModelessDialog sample)
    /// </summary>
    public class Request
    {
        // storing the value as a plain int makes using the interlocking mechanism simpler
        private int m_request = (int)RequestId.None;

        /// <summary>
        /// the handler calls this to obtain the latest request; it is replaced with None
        /// </summary>
        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        /// <summary>
        /// Page1 calls this when the user clicks a family; it replaces any older request
        /// </summary>
        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
