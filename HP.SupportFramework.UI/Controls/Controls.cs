using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls
{
    // The framework's styled controls as the contact module's XAML names them; the module uses
    // only the members of the WPF control each one extends.
    public class ButtonImportant : Button { }

    public class ButtonCommon : Button { }

    public class LinkButton : Button { }

    public class TextBlockCommon : TextBlock { }

    public class TextBoxLight : TextBox { }
}
