/*
 * Empty abstract subclass of BaseRequestModel that inherits all fields, validation and signing
 * unchanged.
 */
namespace TelleLio.Models.RequestModels
{
    public abstract class SpecRequestModel: BaseRequestModel
    {
    }
}
