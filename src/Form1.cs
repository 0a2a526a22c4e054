/*
 * Main window whose constructor only runs the designer setup.
 */
using System.Windows.Forms;

namespace DupliCasa
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
