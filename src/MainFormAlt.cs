/*
 * Runs the terminal's main screen. It sends login and distance-measuring commands through
 * Common.Remoting and shows the GPS position, status and distance that Remoting reports back. Once
 * a second it shows how long ago the position changed and whether the TaxiService.exe process is
 * running. Every control change made from a Remoting callback is queued onto the UI thread with
 * BeginInvoke. Position callbacks write lastRefresh, which the timer reads, and only the timer
 * finds and releases serviceProcess. Exit stops the timer, asks the service to close, then closes
 * Remoting and the application whichever way that request ends.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using NLog;

namespace TaxiTerminal
{
	public class MainFormAlt : System.Windows.Forms.Form
	{
		/// <summary>
		/// Parameterless delegate that wraps each anonymous method passed to BeginInvoke. Inside
		/// this class it hides the System.Windows.Forms type of the same name.
		/// </summary>
		private delegate void MethodInvoker();

		private Common.Remoting remoting;

		/// <summary>
		/// DateTime.MinValue means no position has arrived yet, and the timer then shows "не
		/// обновлялось" instead of an elapsed time.
		/// </summary>
		private DateTime lastRefresh = DateTime.MinValue;
		private System.Windows.Forms.Timer timer;

		/// <summary>
		/// Kept between timer ticks. Null means the process was not found yet or was discarded
		/// after it exited or failed a query.
		/// </summary>
		private Process serviceProcess;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label passLabel;
		private System.Windows.Forms.Label loginLabel;
		private System.Windows.Forms.TextBox loginTextBox;
		private System.Windows.Forms.TextBox passTextBox;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.Label longitudeValueLabel;
		private System.Windows.Forms.Label latitudeValueLabel;
		private System.Windows.Forms.Label longitudeLabel;
		private System.Windows.Forms.Label latitudeLabel;
		private System.Windows.Forms.Label refreshedTimeAgoValueLabel;
		private System.Windows.Forms.Label refreshedTimeAgoLabel;
		private System.Windows.Forms.Label gpsStatusValueLabel;
		private System.Windows.Forms.Label gpsStatusLabel;
		private System.Windows.Forms.Label distanceLabel;
		private System.Windows.Forms.Label distanceValueLabel;
		private System.Windows.Forms.Button distanceButton;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.Label processValueLabel;
		private System.Windows.Forms.Label processLabel;

		private NLog.Logger logger = NLog.LogManager.GetLogger("TaxiClient.MainFormAlt");

		public MainFormAlt()
		{
			InitializeComponent();

            // A Windows Forms timer raises Tick on the UI thread, here every 1000 ms, and it runs
            // from construction until the exit menu item disables it.
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Enabled = true;

			remoting = new Common.Remoting("client", "service");
			// The three handlers are attached right after construction. Each one only queues a
			// label update, so they can be called from any thread.
			remoting.onPositionChanged = new Common.Remoting.PositionChangedDelegate(remoting_PositionChangedEvent);
			remoting.onGPSStatusChanged = new Common.Remoting.GPSStatusChangedDelegate(remoting_GPSStatusChanged);
			remoting.onDistanceChanged = new Common.Remoting.DistanceChangedDelegate(remoting_DistanceChanged);

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
		}

		private void timer_Tick(object sender, EventArgs e) 
		{
			// The process is looked up by name only while none is held. Once found, the same
			// Process object is reused on every tick until it has exited or an exception below
			// clears it.
			if (serviceProcess == null)
			{
				// A null result shows "Не запущен", and the lookup is retried on the next tick.
				serviceProcess = Common.ProcessHelper.GetProcessByName("TaxiService.exe");
			}

			this.BeginInvoke(new MethodInvoker(delegate()
			{
				if (lastRefresh != DateTime.MinValue) 
				{
					// TimeSpan's default text, so a position received 7.5 seconds ago shows as
					// "00:00:07.5000000".
					refreshedTimeAgoValueLabel.Text = (DateTime.Now - lastRefresh).ToString();
				} 
				else 
				{
					refreshedTimeAgoValueLabel.Text = "не обновлялось";
				}

				if (serviceProcess != null)
				{
					try
					{
						// Refresh drops cached process information so that Responding and
						// MainWindowHandle below are read anew on each tick.
						serviceProcess.Refresh();

						if (serviceProcess.HasExited == true)
						{
							processValueLabel.Text = "Завершен";
							serviceProcess.Dispose();
							serviceProcess = null;
						}	
						else
						{	
							// A process without a main window (handle zero) is reported as running
							// whatever Responding returns.
							if (serviceProcess.Responding == true || serviceProcess.MainWindowHandle == IntPtr.Zero)
							{
								processValueLabel.Text = "Работает";
							}
							else
							{
								processValueLabel.Text = "Не отвечает";
							}
						}

					}
					catch (InvalidOperationException)
					{
						// Process members throw InvalidOperationException when no process is
						// associated any more. Clearing the field makes the next tick search by
						// name again.
						serviceProcess.Dispose();
						serviceProcess = null;
						processValueLabel.Text = "Процеcc не найден";
					}
					catch (Exception ex)
					{
						// Any other failure is logged and handled the same way, so a later tick
						// starts over with a fresh lookup.
						serviceProcess.Dispose();
						serviceProcess = null;
						processValueLabel.Text = "Ошибка";
						logger.Error("Exception thrown when trying get service process info {0}", ex);
					}
				} 
				else
				{
					processValueLabel.Text = "Не запущен";
				}
			}));
		}

		private void loginButton_Click(object sender, EventArgs e)
		{
			// Both callbacks touch controls only through BeginInvoke. Success disables the login
			// button for good, and failure leaves it enabled and shows the exception message.
			remoting.Login(loginTextBox.Text, passTextBox.Text).AddCallback(
				delegate(bool result)
				{
					this.BeginInvoke(new MethodInvoker(delegate() { loginButton.Enabled = false; }));
				},
				delegate(Exception exception)
				{
                    this.BeginInvoke(new MethodInvoker(delegate()
					{
						MessageBox.Show(exception.Message, "Ошибка авторизации",
							MessageBoxButtons.OK, 
							MessageBoxIcon.Exclamation,  
							MessageBoxDefaultButton.Button1);
					}));
				}
			);
		}

		private void remoting_PositionChangedEvent(double latitude, double longitude)
		{
            this.BeginInvoke(new MethodInvoker(delegate()
            {
				// "F04" gives four decimals, e.g. 55.751244 becomes "55.7512". The new lastRefresh
				// restarts the elapsed time the timer shows.
				latitudeValueLabel.Text = latitude.ToString("F04");
				longitudeValueLabel.Text = longitude.ToString("F04");
                lastRefresh = DateTime.Now;
            }));
		}

		private void remoting_GPSStatusChanged(int status)
		{
			this.BeginInvoke(new MethodInvoker(
				delegate() 
				{
					// Status values that match none of the four cases leave the label unchanged.
					switch((Common.GPSStatus)status) 
					{
						case Common.GPSStatus.Off: gpsStatusValueLabel.Text = "Выключено"; break;
						case Common.GPSStatus.Initializing: gpsStatusValueLabel.Text = "Инициализация"; break;
						case Common.GPSStatus.Searching: gpsStatusValueLabel.Text = "Поиск спутников"; break;
						case Common.GPSStatus.Found: gpsStatusValueLabel.Text = "Спутники найдены"; break;
					}
				}
			));
		}

		private void remoting_DistanceChanged(double distance)
		{
            this.BeginInvoke(new MethodInvoker(delegate()
            {
				// "F03" gives three decimals, e.g. 12.34567 becomes "12.346".
				distanceValueLabel.Text = distance.ToString("F03");
            }));
		}

		private void distanceButton_Click(object sender, System.EventArgs e)
		{
			// The button stays disabled until the command's callback runs, so one command is sent
			// at a time. Its text doubles as the state: "Старт" sends StartMeasuringDistance, and
			// any other text sends StopMeasuringDistance.
			distanceButton.Enabled = false;
			if ("Старт".Equals(distanceButton.Text)) 
			{
				remoting.SendCommand("StartMeasuringDistance")
					.AddCallback(
						delegate()
						{
							BeginInvoke(new MethodInvoker(
								delegate()
								{ 
									distanceButton.Enabled = true; 
									distanceButton.Text = "Стоп"; 
								}
							));
						},
                        delegate(Exception exception)
                        {
                            // On failure the text is left as it was, so the next click sends the
                            // same command again.
                            BeginInvoke(new MethodInvoker(
                                delegate()
                                { 
                                    distanceButton.Enabled = true; 
                                }
                            ));
                        }
					);
			}
			else 
			{
				remoting.SendCommand("StopMeasuringDistance")
					.AddCallback(
						delegate()
						{
							BeginInvoke(new MethodInvoker(
								delegate()
								{ 
									distanceButton.Enabled = true;  
									distanceButton.Text = "Старт"; 
								}
							));
						},
                        delegate(Exception exception)
                        {
                            BeginInvoke(new MethodInvoker(
                                delegate()
                                { 
                                    distanceButton.Enabled = true; 
                                }
                            ));
                        }
					);
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// The timer is stopped first so no further ticks queue label updates while the form
			// shuts down.
			timer.Enabled = false;
			remoting.SendCommand("Close").AddCallback(
				delegate() {
                    this.BeginInvoke(new MethodInvoker(
                        delegate()
					    {
						    remoting.Close();
						    this.Close();
						    Application.Exit();
					    }
                    ));
				}, 
				delegate(Exception exception) {
                    // Shutdown on failure matches success, so a failed Close request still ends
                    // the application once the callback runs.
                    this.BeginInvoke(new MethodInvoker(
                        delegate()
					    {
						    remoting.Close();
						    this.Close();
						    Application.Exit();
					    }
                    ));
				}
			);
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Objects that are not Exception instances are logged as they are, without a stack
			// trace.
			if (e.ExceptionObject is Exception) 
			{
				Exception exception = (e.ExceptionObject) as Exception;
				logger.Fatal("Unhandled exception {0} stack trace:\n{1}", exception.Message, exception.StackTrace);
			}
			else
			{
				logger.Fatal("Unhandled exception {0}", e.ExceptionObject);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// All controls sit on panel1, which is anchored on every side. distanceButton starts as
		/// "Старт", which makes its first click send the start command.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.distanceButton = new System.Windows.Forms.Button();
			this.distanceValueLabel = new System.Windows.Forms.Label();
			this.distanceLabel = new System.Windows.Forms.Label();
			this.gpsStatusValueLabel = new System.Windows.Forms.Label();
			this.gpsStatusLabel = new System.Windows.Forms.Label();
			this.refreshedTimeAgoValueLabel = new System.Windows.Forms.Label();
			this.refreshedTimeAgoLabel = new System.Windows.Forms.Label();
			this.loginButton = new System.Windows.Forms.Button();
			this.longitudeValueLabel = new System.Windows.Forms.Label();
			this.latitudeValueLabel = new System.Windows.Forms.Label();
			this.longitudeLabel = new System.Windows.Forms.Label();
			this.latitudeLabel = new System.Windows.Forms.Label();
			this.passTextBox = new System.Windows.Forms.TextBox();
			this.passLabel = new System.Windows.Forms.Label();
			this.loginLabel = new System.Windows.Forms.Label();
			this.loginTextBox = new System.Windows.Forms.TextBox();
			this.processLabel = new System.Windows.Forms.Label();
			this.processValueLabel = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Выход";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.processValueLabel);
			this.panel1.Controls.Add(this.processLabel);
			this.panel1.Controls.Add(this.distanceButton);
			this.panel1.Controls.Add(this.distanceValueLabel);
			this.panel1.Controls.Add(this.distanceLabel);
			this.panel1.Controls.Add(this.gpsStatusValueLabel);
			this.panel1.Controls.Add(this.gpsStatusLabel);
			this.panel1.Controls.Add(this.refreshedTimeAgoValueLabel);
			this.panel1.Controls.Add(this.refreshedTimeAgoLabel);
			this.panel1.Controls.Add(this.loginButton);
			this.panel1.Controls.Add(this.longitudeValueLabel);
			this.panel1.Controls.Add(this.latitudeValueLabel);
			this.panel1.Controls.Add(this.longitudeLabel);
			this.panel1.Controls.Add(this.latitudeLabel);
			this.panel1.Controls.Add(this.passTextBox);
			this.panel1.Controls.Add(this.passLabel);
			this.panel1.Controls.Add(this.loginLabel);
			this.panel1.Controls.Add(this.loginTextBox);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// distanceButton
			// 
			this.distanceButton.Location = new System.Drawing.Point(11, 222);
			this.distanceButton.Name = "distanceButton";
			this.distanceButton.Size = new System.Drawing.Size(97, 34);
			this.distanceButton.TabIndex = 17;
			this.distanceButton.Text = "Старт";
			this.distanceButton.Click += new System.EventHandler(this.distanceButton_Click);
			// 
			// distanceValueLabel
			// 
			this.distanceValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.distanceValueLabel.Location = new System.Drawing.Point(81, 172);
			this.distanceValueLabel.Name = "distanceValueLabel";
			this.distanceValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// distanceLabel
			// 
			this.distanceLabel.Location = new System.Drawing.Point(11, 172);
			this.distanceLabel.Name = "distanceLabel";
			this.distanceLabel.Size = new System.Drawing.Size(64, 20);
			this.distanceLabel.Text = "Расстояние";
			// 
			// gpsStatusValueLabel
			// 
			this.gpsStatusValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gpsStatusValueLabel.Location = new System.Drawing.Point(81, 145);
			this.gpsStatusValueLabel.Name = "gpsStatusValueLabel";
			this.gpsStatusValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// gpsStatusLabel
			// 
			this.gpsStatusLabel.Location = new System.Drawing.Point(11, 145);
			this.gpsStatusLabel.Name = "gpsStatusLabel";
			this.gpsStatusLabel.Size = new System.Drawing.Size(64, 20);
			this.gpsStatusLabel.Text = "Статус";
			// 
			// refreshedTimeAgoValueLabel
			// 
			this.refreshedTimeAgoValueLabel.Location = new System.Drawing.Point(81, 118);
			this.refreshedTimeAgoValueLabel.Name = "refreshedTimeAgoValueLabel";
			this.refreshedTimeAgoValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// refreshedTimeAgoLabel
			// 
			this.refreshedTimeAgoLabel.Location = new System.Drawing.Point(11, 118);
			this.refreshedTimeAgoLabel.Name = "refreshedTimeAgoLabel";
			this.refreshedTimeAgoLabel.Size = new System.Drawing.Size(64, 20);
			this.refreshedTimeAgoLabel.Text = "Обновлено";
			// 
			// loginButton
			// 
			this.loginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.loginButton.Location = new System.Drawing.Point(131, 222);
			this.loginButton.Name = "loginButton";
			this.loginButton.Size = new System.Drawing.Size(97, 34);
			this.loginButton.TabIndex = 8;
			this.loginButton.Text = "Войти";
			this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
			// 
			// longitudeValueLabel
			// 
			this.longitudeValueLabel.Location = new System.Drawing.Point(81, 91);
			this.longitudeValueLabel.Name = "longitudeValueLabel";
			this.longitudeValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// latitudeValueLabel
			// 
			this.latitudeValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.latitudeValueLabel.Location = new System.Drawing.Point(81, 64);
			this.latitudeValueLabel.Name = "latitudeValueLabel";
			this.latitudeValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// longitudeLabel
			// 
			this.longitudeLabel.Location = new System.Drawing.Point(11, 91);
			this.longitudeLabel.Name = "longitudeLabel";
			this.longitudeLabel.Size = new System.Drawing.Size(64, 20);
			this.longitudeLabel.Text = "Долгота";
			// 
			// latitudeLabel
			// 
			this.latitudeLabel.Location = new System.Drawing.Point(11, 64);
			this.latitudeLabel.Name = "latitudeLabel";
			this.latitudeLabel.Size = new System.Drawing.Size(64, 20);
			this.latitudeLabel.Text = "Широта";
			// 
			// passTextBox
			// 
			this.passTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.passTextBox.Location = new System.Drawing.Point(81, 37);
			this.passTextBox.Name = "passTextBox";
			this.passTextBox.Size = new System.Drawing.Size(147, 21);
			this.passTextBox.TabIndex = 3;
			// 
			// passLabel
			// 
			this.passLabel.Location = new System.Drawing.Point(11, 37);
			this.passLabel.Name = "passLabel";
			this.passLabel.Size = new System.Drawing.Size(64, 20);
			this.passLabel.Text = "Пароль";
			// 
			// loginLabel
			// 
			this.loginLabel.Location = new System.Drawing.Point(11, 10);
			this.loginLabel.Name = "loginLabel";
			this.loginLabel.Size = new System.Drawing.Size(64, 20);
			this.loginLabel.Text = "Логин";
			// 
			// loginTextBox
			// 
			this.loginTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.loginTextBox.Location = new System.Drawing.Point(81, 10);
			this.loginTextBox.Name = "loginTextBox";
			this.loginTextBox.Size = new System.Drawing.Size(147, 21);
			this.loginTextBox.TabIndex = 0;
			// 
			// processLabel
			// 
			this.processLabel.Location = new System.Drawing.Point(11, 199);
			this.processLabel.Name = "processLabel";
			this.processLabel.Size = new System.Drawing.Size(64, 20);
			this.processLabel.Text = "Сервис";
			// 
			// processValueLabel
			// 
			this.processValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.processValueLabel.Location = new System.Drawing.Point(81, 199);
			this.processValueLabel.Name = "processValueLabel";
			this.processValueLabel.Size = new System.Drawing.Size(147, 20);
			// 
			// MainFormAlt
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "MainFormAlt";
			this.Text = "MainFormAlt";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
