/*
 * Four-part version used by IDaqSystem.SoftwareVersion, unlike two-part IVersion.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IExtVersion 
	{
		int Major { get; }
		int Minor { get; }
		int Build { get; }
		int Revision { get; }
	}
}
