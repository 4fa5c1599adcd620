using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes;

public partial class MasterPage : MasterDetailPage
{
    /// <summary>
    /// Content is wrapped in a NavigationPage so pages opened from it can be pushed and popped.
    /// </summary>
    public MasterPage()
    {
        // Runs before the assignments below so the XAML cannot override them.
        InitializeComponent();
        // Esse Página Mestra não terá uma barra de navegação à medida que suas páginas de detalhes são navegadas
        NavigationPage.SetHasNavigationBar(this, false);

        //Obter de detalhes master
        Master = new MasterPageDetail();

        //Define a página de detalhes
        Detail = new NavigationPage(new Menu());
    }
}
