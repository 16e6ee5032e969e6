/*
 * The one short program: without arguments it opens a GameForm and runs its frame loop until the
 * window closes; with the argument "sketch" it opens a window holding a SketchControl, where
 * Ctrl+S saves the drawing and Ctrl+O loads one.
 */
using System;
using System.Windows.Forms;
using Eldenex.Drawing;

namespace Eldenex.Example
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			if (args.Length > 0 && args[0] == "sketch")
			{
				Application.Run(CreateSketchForm());
				return;
			}
			using (GameForm form = new GameForm("Eldenex", 0))
			{
				form.Show();
				while (form.Visible)
				{
					form.DoFrame();
					Application.DoEvents();
				}
			}
		}

		static Form CreateSketchForm()
		{
			Form form = new Form();
			form.Text = "Sketch";
			form.ClientSize = new System.Drawing.Size(800, 600);
			form.KeyPreview = true;
			SketchControl sketch = new SketchControl();
			sketch.Dock = DockStyle.Fill;
			form.Controls.Add(sketch);
			form.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.Control && e.KeyCode == Keys.S)
					sketch.Save();
				else if (e.Control && e.KeyCode == Keys.O)
					sketch.LoadDrawing();
			};
			return form;
		}
	}
}
