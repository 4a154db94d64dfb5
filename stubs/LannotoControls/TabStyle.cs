// Stand-in for Lannoto.Controls.TabStyle, the tab drawing styles of CustomTabControl; only the
// style the dashboard sets, and the default.
namespace Lannoto.Controls
{
    public enum TabStyle
    {
        Default,
        VS2005
    }
}
