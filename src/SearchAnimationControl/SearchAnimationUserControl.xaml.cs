/*
 * Code-behind for a user control whose content is defined in its XAML and loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SearchAnimationControl
{
    public partial class SearchAnimationUserControl : UserControl
    {
        public SearchAnimationUserControl()
        {
            InitializeComponent();
        }
    }

}
