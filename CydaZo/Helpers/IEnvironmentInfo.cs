/*
 * Reports whether the process is running on an ARM processor.
 */
namespace CydaZo.Helpers;

public interface IEnvironmentInfo
{
    bool IsArmProcessor { get; }
}
