/*
 * Builds the side menu from five fixed entries and shows the current company name, the user name
 * and the app version. A tap is dispatched by comparing the entry's text. Both order entries
 * choose between two page variants using Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS,
 * and Logoff ends the app's process after confirmation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class MasterPageDetail : ContentPage
    {
        public MasterPageDetail()
        {
            InitializeComponent();

            // The NomeMenus texts must match the strings compared in lstMenus_ItemTapped exactly;
            // renaming an entry means changing both places.
            List<MenusItens> lstMenusItens = new List<MenusItens> { new MenusItens { NomeMenus = "Novo Cliente", Image = "ClienteMenuLateral" },
                                                                                                        new MenusItens { NomeMenus = "Listar Clientes", Image = "ListagemClientesMenuLateral" },
                                                                                                        new MenusItens { NomeMenus = "Novo Pedido", Image = "PedidoMenuLateral" },
                                                                                                        new MenusItens{ NomeMenus = "Listar Pedidos", Image = "ListagemPedidosMenuLateral" },
                                                                                                        new MenusItens { NomeMenus = "Logoff", Image = "LogoffMenuLateral" }};

            this.lstMenus.ItemsSource = lstMenusItens;

            // The names are read once, when the page is built, so later changes to Globais do not
            // show here.
            lblNomeEmpresa.Text = Regras.Globais.Nome_Empresa_Atual;
            lblNomeUsuario.Text = Regras.Globais.Nome_Usuario_Atual;

            // These Android APIs tie the page to the Android build.
            Android.Content.Context Ctx = Android.App.Application.Context;
            Android.Content.PM.PackageInfo pkgInfo = Ctx.PackageManager.GetPackageInfo(Ctx.PackageName, 0);

            // The integer VersionCode gets ".0" appended, so a code of 7 shows "Versão 7.0".
            lblVersao.Text = "Versão " + pkgInfo.VersionCode.ToString() + ".0";

        }

        private async void lstMenus_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The entry is taken from SelectedItem rather than from e.Item. A null selection
                // makes the NomeMenus access throw, which the catch below shows as an alert.
                MenusItens Item = (MenusItens)lstMenus.SelectedItem;

                if (Item.NomeMenus == "Novo Cliente")
                {
                    await Navigation.PushAsync(new NovoCliente(false));
                    return;
                }

                if (Item.NomeMenus == "Listar Clientes")
                {
                    await Navigation.PushAsync(new ListagemClientes());
                    return;
                }

                if (Item.NomeMenus == "Novo Pedido")
                {
                    if (Regras.Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                    {
                        // Both order page variants receive the same arguments: false, null and
                        // -1L.
                        await Navigation.PushAsync(new PedidoTab(false, null, -1L));
                    }
                    else
                    {
                        await Navigation.PushAsync(new Pedido_New(false, null, -1L));
                    }

                    

                    return;
                }


                if (Item.NomeMenus == "Listar Pedidos")
                {
                    if (Regras.Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                    {
                        await Navigation.PushAsync(new ListagemPedidos());
                    }
                    else
                    {
                        await Navigation.PushAsync(new ListagemPedidos_New());
                    }

                    

                    return;
                }

                if (Item.NomeMenus == "Logoff")
                {
                    bool bRetorno = await this.DisplayAlert("Logoff", "Deseja realmente fazer o Logoff?", "Sim", "Não");

                    if (bRetorno)
                    {
                        // Killing the current process closes the whole app rather than going back
                        // to the login page.
                        int intPID = Android.OS.Process.MyPid();
                        Android.OS.Process.KillProcess(intPID);
                    }
                }
            }
            catch (Exception exErro)
            {
                await this.DisplayAlert("Erro em [lstMenus_ItemTapped]", exErro.Message, "OK");
            }
        }
    }

    /// <summary>
    /// One menu row: NomeMenus is both the shown text and the key that the tap handler compares,
    /// and Image names the icon.
    /// </summary>
    public class MenusItens
    {
        public string NomeMenus { get; set; }
        public string Image { get; set; }
    }

}
