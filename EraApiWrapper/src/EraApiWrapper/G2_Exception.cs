using System;

namespace EraApiWrapper
{
    /// <summary>
    /// Thrown when the ServerApi library or the server refuses a request
    /// </summary>
    public class G2_Exception : Exception
    {
        public G2_Exception(string message) : base(message)
        {
        }
    }
}
