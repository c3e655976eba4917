/*
 * Login dialog. The button disables itself, shows a progress bar cycled by a 500 ms timer, and
 * starts an asynchronous Client login. The result and error callbacks post back to the form's
 * thread, restore the controls, and either close the dialog with OK or show a message. The chosen
 * outcome is kept in a field and copied to DialogResult on closing, so any other way of closing
 * yields Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TaxiTerminal
{
	public class LoginForm : Form
	{
		private IContainer components;

		private Label loginLabel;

		private TextBox loginBox;

		private Label passLabel;

		private TextBox passBox;

		private ProgressBar progressBar;

		private Label errorLabel;

		private Button loginBtn;

		private MainMenu mainMenu1;

		/// <summary>
		/// Starts as Cancel; only a true login result changes it to OK.
		/// </summary>
		private DialogResult dialogResult = DialogResult.Cancel;

		private Timer timer;

		public LoginForm()
			: base()
		{
			InitializeComponent();
			timer = new Timer();
			timer.Interval = 500;
			timer.Enabled = false;
			timer.Tick += new EventHandler(timer_Tick);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			BeginInvoke(new MethodInvoke(delegate()
			{
				// The bar wraps from Maximum back to Minimum. With a 0–100 range it cycles every
				// 101 ticks, about 50 seconds.
				progressBar.Value = (progressBar.Value >= progressBar.Maximum) ? (progressBar.Minimum) : (progressBar.Value + 1);
			}));
		}

		private void loginBtn_Click(object sender, EventArgs e)
		{
			errorLabel.Visible = false;
			loginBtn.Enabled = false;
			progressBar.Visible = true;
			progressBar.Value = progressBar.Minimum;
			timer.Enabled = true;

			// Needs a Client to have been constructed already. The callbacks may run on another
			// thread, which is why both handlers marshal through BeginInvoke.
			Client.GetInstance().Login(loginBox.Text, passBox.Text).AddCallback(HandleResult, HandleError);
		}

		private void HandleResult(bool result)
		{
			BeginInvoke(new MethodInvoke(delegate()
			{
				timer.Enabled = false;
				progressBar.Visible = false;
				loginBtn.Enabled = true;

				if (result)
				{
					dialogResult = DialogResult.OK;
					// Closing runs OnClosing, which copies OK into DialogResult.
					Close();
				}
				else
				{
					dialogResult = DialogResult.Cancel;
					errorLabel.Text = "Попробуйте еще раз";
					errorLabel.Visible = true;
				}
			}));
		}

		private void HandleError(Exception ex)
		{

			BeginInvoke(new MethodInvoke(delegate()
			{
				timer.Enabled = false;
				progressBar.Visible = false;
				loginBtn.Enabled = true;
				errorLabel.Text = ex.Message;
				errorLabel.Visible = true;
				dialogResult = DialogResult.Cancel;
			}));
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			timer.Enabled = false;
			DialogResult = dialogResult;
			base.OnClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			loginLabel = new global::System.Windows.Forms.Label();
			loginBox = new global::System.Windows.Forms.TextBox();
			passLabel = new global::System.Windows.Forms.Label();
			passBox = new global::System.Windows.Forms.TextBox();
			progressBar = new global::System.Windows.Forms.ProgressBar();
			errorLabel = new global::System.Windows.Forms.Label();
			loginBtn = new global::System.Windows.Forms.Button();
			mainMenu1 = new global::System.Windows.Forms.MainMenu();
			base.SuspendLayout();
			loginLabel.Location = new global::System.Drawing.Point(3, 10);
			loginLabel.Name = "loginLabel";
			loginLabel.Size = new global::System.Drawing.Size(123, 20);
			loginLabel.Text = "Имя пользователя";
			loginBox.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			loginBox.Location = new global::System.Drawing.Point(18, 33);
			loginBox.Name = "loginBox";
			loginBox.Size = new System.Drawing.Size(199, 21);
			loginBox.TabIndex = 1;
			passLabel.Location = new global::System.Drawing.Point(3, 67);
			passLabel.Name = "passLabel";
			passLabel.Size = new global::System.Drawing.Size(134, 20);
			passLabel.Text = "Пароль";
			passBox.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			passBox.Location = new global::System.Drawing.Point(18, 90);
			passBox.Name = "passBox";
			passBox.PasswordChar = '*';
			passBox.Size = new System.Drawing.Size(199, 21);
			passBox.TabIndex = 3;
			progressBar.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			progressBar.Location = new global::System.Drawing.Point(18, 117);
			progressBar.Name = "progressBar";
			progressBar.Size = new System.Drawing.Size(199, 10);
			progressBar.Visible = false;
			errorLabel.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			errorLabel.ForeColor = global::System.Drawing.Color.DarkRed;
			errorLabel.Location = new global::System.Drawing.Point(18, 140);
			errorLabel.Name = "errorLabel";
			errorLabel.Size = new global::System.Drawing.Size(199, 69);
			errorLabel.Visible = false;
			loginBtn.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right);
			loginBtn.Location = new global::System.Drawing.Point(132, 225);
			loginBtn.Name = "loginBtn";
			loginBtn.Size = new global::System.Drawing.Size(105, 40);
			loginBtn.TabIndex = 6;
			loginBtn.Text = "Вход";
			loginBtn.Click += new global::System.EventHandler(loginBtn_Click);
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Dpi;
			base.AutoScroll = true;
			base.ClientSize = new global::System.Drawing.Size(240, 268);
			base.ControlBox = false;
			base.Controls.Add(loginBtn);
			base.Controls.Add(errorLabel);
			base.Controls.Add(progressBar);
			base.Controls.Add(passBox);
			base.Controls.Add(passLabel);
			base.Controls.Add(loginBox);
			base.Controls.Add(loginLabel);
			base.Menu = mainMenu1;
			base.Name = "LoginForm";
			base.Text = "Регистрация";
			base.ResumeLayout(false);
		}
	}
}
