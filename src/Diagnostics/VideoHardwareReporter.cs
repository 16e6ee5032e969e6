/*
 * Base of the classes that describe the machine's video hardware as text.
 */
namespace Common.Diagnostics
{
	public abstract class VideoHardwareReporter
	{
		public abstract string GetReport();
	}
}
