/*
 * Polls a screen region inside the window every 250 ms, reads the number shown there through
 * TokenExtractTokenStrategy and raises an alert when the number meets the user's condition. The
 * alert dialog fills _theAlert and starts the timer. Each tick captures, recognizes, parses and
 * compares. A triggered alert stops the timer, so polling resumes only after the alert dialog is
 * opened and closed again; the Read button performs one recognition with no comparison.
 */
using System;
using System.Globalization;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EyeBro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Side of the square character cell, matching the 144-input recognition networks.
        /// </summary>
        private const int CHARACTERSIZE = 12;
        /// <summary>
        /// Passed to the recognizer as the allowed colour variance per channel.
        /// </summary>
        private const int COLORTHRESHOLD = 65;
        private const string AUDIOPATH = @"\Sounds";
        private Alert _theAlert;
        public MainWindow()
        {
            InitializeComponent();
            _timer.Interval = TimeSpan.FromMilliseconds(250);
            _timer.Tick += _timer_Tick;
        }
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var str = ParseNumber(COLORTHRESHOLD);
                if (string.IsNullOrEmpty(str))
                {
                    txtOutput.Text = "???";
                    return;
                }
                txtOutput.Text = str;
            }
            catch (Exception)
            {
                txtOutput.Text = "???";
            }
        }
        private void btnAlert_Click(object sender, RoutedEventArgs e)
        {
            // Stopped while the modal dialog is open so that no tick reads the screen or alerts
            // meanwhile; it is started again afterwards.
            _timer.Stop();
            var theDlg = new dlgAlert
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (_theAlert != null)
            {
                theDlg.Alert = _theAlert;
            }
            theDlg.ShowDialog();
            _theAlert = theDlg.Alert;
            _timer.Start();
        }
        private void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                var str = ParseNumber(COLORTHRESHOLD);
                if (SanityCheck(str))
                {
                    // Accepts group separators and a currency symbol under US English rules, the
                    // two non-digit symbols the recognizer emits, so "$1,234" parses to 1234; an
                    // empty or malformed string throws and is shown as "???" by the catch below.
                    var val = int.Parse(str, NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol , CultureInfo.CreateSpecificCulture("EN-US"));
                    txtOutput.Text = str;
                    // Compares value against ThresholdValue; for example, LessThan with threshold
                    // 100 alerts on 99 but not on 100.
                    switch (_theAlert.Operator)
                    {
                        case AlertOperator.LessThan:
                            if (val < _theAlert.ThresholdValue)
                            {
                                DoAlert(_theAlert, val.ToString());
                            }
                            break;
                        case AlertOperator.GreaterThan:
                            if (val > _theAlert.ThresholdValue)
                            {
                                DoAlert(_theAlert, val.ToString());
                            }
                            break;
                        case AlertOperator.EqualTo:
                            if (val == _theAlert.ThresholdValue)
                            {
                                DoAlert(_theAlert, val.ToString());
                            }
                            break;
                        case AlertOperator.LessThanOrEqualTo:
                            if (val <= _theAlert.ThresholdValue)
                            {
                                DoAlert(_theAlert, val.ToString());
                            }
                            break;
                        case AlertOperator.GreaterThanOrEqualTo:
                            if (val >= _theAlert.ThresholdValue)
                            {
                                DoAlert(_theAlert, val.ToString());
                            }
                            break;
                        default:
                            break;
                    }
                    return;
                }
                txtOutput.Text = "???";
            }
            catch (Exception)
            {
                txtOutput.Text = "???";
            }
        }
        private bool SanityCheck(string value)
        {
            // Only strings ending in two commas are rejected here; everything else goes on to
            // int.Parse.
            return !value.EndsWith(",,");
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void WindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF allows DragMove only while the left mouse button is down.
            this.DragMove();
        }
        private string ParseNumber(int threshold)
        {
            // The capture is the window rectangle less 30 pixels on the left and right, 37 at the
            // top and 43 at the bottom.
            var bmpSource = BitmapSourceHelper.CaptureAreaToBitmapSource(new Rect(this.Left + 30, this.Top + 37, this.Width - 60, this.Height - 80));
            var token = new TokenExtractTokenStrategy();
            // 0.2 and 0.4 are the normalization thresholds, the same bands PrintValueMatrix draws.
            return token.ParseNumber(bmpSource, CHARACTERSIZE, threshold, 0.2, 0.4);
        }
        private void DoAlert(Alert alert, string value)
        {
            // Nothing in this method restarts the timer, so no further alert fires until the alert
            // dialog is used again.
            _timer.Stop();
            var dlg = new dlgColorAlert
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dlg.SetValue(value);
            // Indexes 0 to 4 pick the dialog colour; any other value leaves the dialog's default.
            switch (alert.AlertVisualIndex)
            {
                case 0:
                    dlg.SetColor(Brushes.IndianRed);
                    break;
                case 1:
                    dlg.SetColor(Brushes.ForestGreen);
                    break;
                case 2:
                    dlg.SetColor(Brushes.Goldenrod);
                    break;
                case 3:
                    dlg.SetColor(Brushes.RoyalBlue);
                    break;
                case 4:
                    dlg.SetColor(Brushes.Purple);
                    break;
                default:
                    break;
            }
            // SoundPlayer.Play runs asynchronously, so for AudioVisual the sound is already
            // playing while the modal dialog blocks.
            SoundPlayer simpleSound = new SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + AUDIOPATH + @"\Alarm01.wav");
            switch (alert.Type)
            {
                case AlertType.Audio:
                    simpleSound.Play();
                    break;
                case AlertType.Visual:
                    dlg.ShowDialog();
                    break;
                case AlertType.AudioVisual:
                    simpleSound.Play();
                    dlg.ShowDialog();
                    break;
                default:
                    break;
            }
        }
        private void DoAlerts()
        {
            SoundPlayer simpleSound = new SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + AUDIOPATH + @"\Alarm01.wav");
            simpleSound.Play();
            _timer.Stop();
        }
    }
}
