/*
 * Base for controls: every control is made Touchable on construction and keeps an Enabled flag
 * that subclasses may override.
 */
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Controls 
{ 
	/// <summary>
	/// 
	/// </summary>
	public abstract class Control : Entity
	{
		/// <summary>
		/// 
		/// </summary>
		public virtual bool Enabled
		{
			get{ return _enabled; }
			set{ _enabled = value; }
		}
		protected bool _enabled = true;
		/// <summary>
		/// 
		/// </summary>
		public Control()
		{
			this.Touchable = true;
		}
	}
}
