/*
 * A user control that holds two link strings, a file link and an embedded link, as plain
 * properties that its host sets and reads; changing them raises no notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ThumbContainer
{
    public partial class UserControl1 : UserControl
    {
        string filelink;
        string embeddedLink;
        public UserControl1()
        {
            InitializeComponent();
        }

        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; }
        }

        public string EmbeddedLink
        {
            get { return embeddedLink; }
            set { embeddedLink = value; }
        }
    }
}
