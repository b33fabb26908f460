/*
 * Backs a control whose markup holds the white-key canvas inside a grid.
 */
using System.Windows.Controls;

namespace Virtual_Piano
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            // Loads the markup, so White_Key_copy exists only after this call.
            InitializeComponent();
        }
    }
}
