/*
 * Window for editing one Alert in place. Assigning the Alert property copies its fields into the
 * controls. OK copies the controls back into that same object and then closes, so the caller reads
 * the result from the instance it passed in. Close leaves the object untouched. Operator combo
 * positions 0 to 4 follow the enum's declaration order, and the list index of any channel that is
 * switched off is stored as -1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EyeBro
{
    public partial class dlgAlert : Window
    {
        private Alert _alert;

        public Alert Alert
        {
            get
            {
                return _alert;
            }
            // The value must not be null, because its Operator is read without a check, and the
            // controls must already exist.
            set
            {
                _alert = value;

                // An operator outside these five cases leaves the combo's previous selection in
                // place.
                switch (value.Operator)
                {
                    case AlertOperator.LessThan:
                        cmbOperator.SelectedIndex = 0;
                        break;
                    case AlertOperator.GreaterThan:
                        cmbOperator.SelectedIndex = 1;
                        break;
                    case AlertOperator.EqualTo:
                        cmbOperator.SelectedIndex = 2;
                        break;
                    case AlertOperator.LessThanOrEqualTo:
                        cmbOperator.SelectedIndex = 3;
                        break;
                    case AlertOperator.GreaterThanOrEqualTo:
                        cmbOperator.SelectedIndex = 4;
                        break;
                }

                txtThresholdValue.Text = value.ThresholdValue.ToString();

                // The channel that is not used is unchecked and its combo set to -1 (no
                // selection), so a choice left over from an earlier alert does not appear.
                switch (value.Type)
                {
                    case AlertType.Audio:
                        chkAudio.IsChecked = true;
                        cmbAudioSelect.SelectedIndex = value.AlertAudioIndex;
                        chkVisual.IsChecked = false;
                        cmbColorSelect.SelectedIndex = -1;
                        break;
                    case AlertType.Visual:
                        chkAudio.IsChecked = false;
                        cmbAudioSelect.SelectedIndex = -1;
                        chkVisual.IsChecked = true;
                        cmbColorSelect.SelectedIndex = value.AlertVisualIndex;
                        break;
                    case AlertType.AudioVisual:
                        chkAudio.IsChecked = true;
                        cmbAudioSelect.SelectedIndex = value.AlertAudioIndex;
                        chkVisual.IsChecked = true;
                        cmbColorSelect.SelectedIndex = value.AlertVisualIndex;
                        break;
                }

            }
        }

        public dlgAlert()
        {
            InitializeComponent();
            // This must run after InitializeComponent because the setter writes to the controls. A
            // default Alert has LessThan and Audio, both zero, so the dialog opens with operator
            // 0, threshold 0, Audio checked and sound index 0.
            Alert = new Alert();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With neither channel checked OK does nothing, so no alert without a channel is kept.
            if (chkAudio.IsChecked != true && chkVisual.IsChecked != true)
                return;

            // A selection of -1 falls to default, and the alert keeps the operator it already had.
            switch (cmbOperator.SelectedIndex)
            {
                case 0:
                    Alert.Operator = AlertOperator.LessThan;
                    break;
                case 1:
                    Alert.Operator = AlertOperator.GreaterThan;
                    break;
                case 2:
                    Alert.Operator = AlertOperator.EqualTo;
                    break;
                case 3:
                    Alert.Operator = AlertOperator.LessThanOrEqualTo;
                    break;
                case 4:
                    Alert.Operator = AlertOperator.GreaterThanOrEqualTo;
                    break;
                default:
                    break;
            }

            // Text that is not a whole number, for example "12.5" or "abc", is stored as a
            // threshold of -1.
            if (!int.TryParse(txtThresholdValue.Text, out int iThreshold))
            {
                iThreshold = -1;
            }
            Alert.ThresholdValue = iThreshold;

            if (chkAudio.IsChecked == true && chkVisual.IsChecked == true)
            {
                Alert.Type = AlertType.AudioVisual;
                Alert.AlertVisualIndex = cmbColorSelect.SelectedIndex;
                Alert.AlertAudioIndex = cmbAudioSelect.SelectedIndex;
            }
            else
            {
                if (chkAudio.IsChecked == true)
                {
                    Alert.Type = AlertType.Audio;
                    Alert.AlertAudioIndex = cmbAudioSelect.SelectedIndex;
                    Alert.AlertVisualIndex = -1;
                }
                else
                {
                    // This branch is reached only when Visual is checked, because the early return
                    // has already ruled out neither box being checked.
                    Alert.Type = AlertType.Visual;
                    Alert.AlertVisualIndex = cmbColorSelect.SelectedIndex;
                    Alert.AlertAudioIndex = -1;
                }
            }

            // The window closes only after every field has been written, so a caller waiting on it
            // sees the finished alert.
            this.Close();
        }
    }
}
