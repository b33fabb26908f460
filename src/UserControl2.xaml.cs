/*
 * Backs a control whose markup holds the black-keys canvas inside a grid.
 */
using System.Windows.Controls;

namespace Virtual_Piano
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        public UserControl2()
        {
            // Loads the markup, so black_Keys exists only after this call.
            InitializeComponent();
        }
    }
}
