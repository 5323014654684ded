using System.Windows.Controls;

namespace Chip_MBI5051B_ND_Pro
{
    /// <summary>
    /// Interaction logic for UC_MBI5051B_ND_Extend.xaml
    /// </summary>
    public partial class UC_MBI5051B_ND_Extend : UserControl
    {
        /// <summary>
        /// Each instance builds its own page model, so panels never share state through the view
        /// model.
        /// </summary>
        public UC_MBI5051B_ND_Extend()
        {
            // Must run before setting DataContext so the GroupBox exists when bindings resolve.
            InitializeComponent();
            //绑定页面模型
            this.DataContext = new ViewModel.UC_MBI5051B_ND_ExtendViewModel(); //页面模型实例
        }
    }
}
