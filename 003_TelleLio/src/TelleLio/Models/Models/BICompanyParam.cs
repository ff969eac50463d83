/*
 * Holds one company setting as an id, name, type, group and string value, which BICompany matches
 * by ParameterId and reads from ParameterValue.
 */
namespace TelleLio.Models.Models
{
    public class BICompanyParam : BaseModel
    {
        public long ParameterId { get; set; }
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public string ParameterGroup { get; set; }
        public string ParameterValue { get; set; }
    }
}
