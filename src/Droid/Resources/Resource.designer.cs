// The ids the code uses from Resources/, as the Android build generates them.
namespace ValviLin.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 2130903040;
            public const int Toolbar = 2130903041;
        }
    }
}
