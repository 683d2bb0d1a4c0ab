// Stand-in for the ToastinetWPF library's Toastinet control, which no registry here serves.
// The program's views place <toast:Toastinet x:Name="NotificationMessage"/> with layout
// properties only, and no code drives it, so this is a plain WPF control.
using System.Windows.Controls;

namespace ToastinetWPF
{
    public class Toastinet : Control
    {
    }
}
