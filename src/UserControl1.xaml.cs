using System.Windows;
using System.Windows.Controls;


namespace WpfControlLibrary1
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Builds the control's elements from the markup.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();

        }



    }
}
