/*
 * Accepts bug reports and discards them, doing nothing with the title, description or files.
 */
namespace Eldenex.Diagnostics
{
    public class NullBugDB : IBugDatabase
    {
        public void SubmitBug(string title, string description, string[] attachedFiles)
        {
        }
    }
}
