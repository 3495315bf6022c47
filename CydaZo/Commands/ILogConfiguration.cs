/*
 * Lets settings types expose their logging options as one group.
 */
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public interface ILogConfiguration
    {
        LogSettings LogSettings { get; }
    }
}
