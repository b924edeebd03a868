/*
 * Avalonia user control whose content comes entirely from its markup.
 */
using Avalonia.Controls;

namespace Launcher.App.Views {
    
    
    /// <summary>
    /// MenuBarView
    /// </summary>
    public partial class MenuBarView : UserControl {
        public MenuBarView() {
            // Loads that markup; without this call the control stays empty.
            this.InitializeComponent();
        }
    }
}
