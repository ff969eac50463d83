/*
 * Package kinds numbered from 1, so a value of 0 matches neither Service nor Class.
 */
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    public enum PackageTypes
    {
        Service = 1,
        Class = 2
    }
}
