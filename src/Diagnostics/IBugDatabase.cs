/*
 * Where bug reports go: a title, a description and the paths of files to attach.
 */
namespace Eldenex.Diagnostics
{
	public interface IBugDatabase
	{
		void SubmitBug(string title, string description, string[] attachedFiles);
	}
}
