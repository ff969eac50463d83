/*
 * Home screen tabs, with explicit integer values from 0 for Home to 4.
 */
namespace TelleLio.AndroidNS
{
    public enum HomeTabs
    {
        Home = 0,
        Appointments = 1,
        Services = 2,
        Chat = 3,
        Classes = 4
    };
}
