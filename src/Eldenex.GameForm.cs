/*
 * A window that hosts a game control anchored to fill its client area. It starts the game outside
 * the designer, forwards frame calls to the control, and shuts the game down on closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Eldenex {
	public class GameForm : Form {
		private Size? _orginalSize = null;

		public Game Game => gameControl1.Game;

		public GameForm(string title, int productID) {
			InitializeComponent();
			Text = title;
			if (!DesignMode) {
				gameControl1.Initialize(title, productID);
			}
			// The aspect ratio is recorded only now. Size changes during InitializeComponent are
			// therefore ignored, because this is still null then.
			_orginalSize = ClientRectangle.Size;
		}

		public void DoFrame() {
			gameControl1.DoFrame();
		}

		private GameControl gameControl1;

		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			if (!e.Cancel) {
				gameControl1.Game.ShutDown();
			}
		}

		private bool correctingSize = false;

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (_orginalSize != null && !correctingSize) {
				correctingSize = true;
				// Example: a 1024x768 original gives a ratio of 1.333, so a width of 800 gets a
				// height of 600. The flag keeps SetClientSizeCore from re-entering this handler.
				float aspectRatio = (float)_orginalSize.Value.Width / _orginalSize.Value.Height;
				var height = (int)(ClientRectangle.Width / aspectRatio);
				SetClientSizeCore(ClientRectangle.Width, height);
				correctingSize = false;
			}
		}

		private IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			gameControl1 = new GameControl();
			SuspendLayout();
			gameControl1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			gameControl1.Cursor = Cursors.Default;
			gameControl1.Location = new Point(0, 0);
			gameControl1.Name = "gameControl1";
			gameControl1.ShowCursor = false;
			gameControl1.Size = new Size(1024, 768);
			gameControl1.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1024, 768);
			Controls.Add(gameControl1);
			Name = "GameForm";
			Text = "Game1";
			ResumeLayout(false);
		}
	}
}
