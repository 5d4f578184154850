/*
 * Read-only two-part version used for firmware and hardware.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IVersion
	{
		int Major { get; }
		int Minor { get; }
	}
}
