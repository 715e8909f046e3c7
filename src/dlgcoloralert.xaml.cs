/*
 * Small popup that shows a value and colors its border with a brush that the caller supplies
 * through SetColor. SetValue fills in the text. The window closes through its button and can be
 * dragged by a mouse press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EyeBro
{
    public partial class dlgColorAlert : Window
    {
        public dlgColorAlert()
        {
            InitializeComponent();
        }

        public void SetColor(Brush brush)
        {
            // The brush is applied as given; this method does not copy it or pick a default.
            TheBorder.BorderBrush = brush;
            TheBorder.IsEnabled = true;
        }

        public void SetValue(string value)
        {
            txtValue.Text = value;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void WindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
