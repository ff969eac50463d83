using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Wraps one request for sending: serializes as { "TypeName": request }, the shape the service
    /// methods take their parameter in.
    /// </summary>
    public class CommonData<T> : Dictionary<string, T>
    {
        public CommonData(T pData)
        {
            Add(typeof(T).Name, pData);
        }
    }
}
