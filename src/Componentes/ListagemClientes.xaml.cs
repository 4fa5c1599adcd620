/*
 * Shows a customer list page built from the app's in-memory customer lists. Search text and a
 * toggle choose which customers appear. CarregarClientes first narrows the global list by the
 * search text and drops deleted customers. Then, with the toggle on, it keeps those whose days
 * since their last order exceed their average purchase cycle; with it off, it keeps those linked
 * to the current company. The constructor, the toggle and the search button all reload through
 * CarregarClientes. The toolbar button and a tapped row push the new-customer or customer-view
 * page.
 */
using ValviLin.Regras;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes
{
    public partial class ListagemClientes : ContentPage
    {

        public ListagemClientes()
        {
            InitializeComponent();
            // The toolbar item's Command wraps IncluirNovoCliente, so tapping the icon opens the
            // new-customer page.
            ToolbarItems.Add(new ToolbarItem { Icon = "IncluirCliente.png", Command = new Command(IncluirNovoCliente) });
            // The first load reads the switch state set by InitializeComponent, so the page opens
            // already filtered by the toggle.
            CarregarClientes(optClientes_Acima_do_Ciclo_de_Compras.IsToggled);
        }



        #region Métodos

        /// <summary>
        /// Builds a new list on each call and rebinds it to lstClientes. Any exception, such as an
        /// unparseable last-order date, is shown as an alert and leaves the previous ItemsSource in
        /// place.
        /// </summary>
        public void CarregarClientes(bool bCiclo_de_Compras)
        {
            string sPesquisa;

            Vinculo_Pessoas_Regras clsVinculo_Pessoa = new Vinculo_Pessoas_Regras();
            List<clsDB_Cliente> listagem_Clientes = new List<clsDB_Cliente>();
            List<clsDB_Cliente> listagem_Clientes_Pesquisa = new List<clsDB_Cliente>();

            try
            {
                sPesquisa = txtPesquisa.Text;

                if (String.IsNullOrEmpty(sPesquisa))
                {
                    // With no search text the full app list is used, less deleted customers
                    // (ClienteExcluido), as in the search branch.
                    listagem_Clientes_Pesquisa = Globais.ListagemClientesAPP.Where(c => !c.ClienteExcluido).ToList();
                }
                else
                {
                    // The match ignores case because both sides are uppercased and either name may
                    // match. For example, "ab" becomes "AB", which is found in "CABANA". Null or
                    // empty names are skipped before ToUpper is called.
                    listagem_Clientes_Pesquisa = Globais.ListagemClientesAPP
                                                        .Where(c =>
                                                              ((!String.IsNullOrEmpty(c.RazaoSocial) && c.RazaoSocial.ToUpper().Contains(sPesquisa.ToUpper()))
                                                              || (!String.IsNullOrEmpty(c.NomeFantasia) && c.NomeFantasia.ToUpper().Contains(sPesquisa.ToUpper())))
                                                              && !c.ClienteExcluido).ToList();
                }


                if (bCiclo_de_Compras)
                {
                    // Keeps only cycle records for the current company and seller. FindAll returns
                    // an empty list rather than null when nothing matches.
                    List<clsDB_Clientes_Ciclo_de_Compras> listagemPessoa_Ciclo_de_Compras = Globais.ListagemClientes_Ciclo_de_Compras
                        .FindAll(f => f.ID_Empresa == Globais.ID_Empresa_Atual
                           && f.ID_Vendedor_Cliente == Globais.ID_Vendedor_Atual);

                    if (listagemPessoa_Ciclo_de_Compras != null && listagemPessoa_Ciclo_de_Compras.Count > 0)
                    {
                        clsDB_Cliente oCliente;

                        foreach (clsDB_Clientes_Ciclo_de_Compras oCliente_Ciclo_de_Compras in listagemPessoa_Ciclo_de_Compras)
                        {
                            // Records with an empty last-order date are skipped, since
                            // Convert.ToDateTime would otherwise be handed a string with no date.
                            if (oCliente_Ciclo_de_Compras.Data_Ultimo_Pedido != "")
                            {
                                // Days counts whole days, truncated. For example, a last order 40
                                // days and 5 hours ago against an average cycle of 30 gives 40 >
                                // 30, so the customer is kept. Exactly 30 days is not kept.
                                if ((DateTime.Now - Convert.ToDateTime(oCliente_Ciclo_de_Compras.Data_Ultimo_Pedido)).Days > oCliente_Ciclo_de_Compras.Ciclo_De_Compras_Medio)
                                {

                                    // The cycle record's ID_Cliente is matched against
                                    // ID_Pessoa_ERP of the already-searched list. As a result, the
                                    // search and deleted filters still apply, and rows follow the
                                    // order of the cycle records.
                                    oCliente = listagem_Clientes_Pesquisa.Find(
                                       f => f.ID_Pessoa_ERP == oCliente_Ciclo_de_Compras.ID_Cliente);

                                    if (oCliente != null)
                                    { listagem_Clientes.Add(oCliente); }

                                }
                            }

                        }
                    }
                }
                else
                {
                    foreach (clsDB_Cliente oCliente in listagem_Clientes_Pesquisa)
                    {
                        // This branch matches links on ID_Pessoa, not ID_Pessoa_ERP. A customer
                        // with no link for the current company is left out of the list.
                        Vinculo_Pessoas MeuVinculo = Globais.Listagem_Vinculos_Pessoas.Find(
                         f => f.ID_Empresa == Globais.ID_Empresa_Atual
                           & f.ID_Pessoa == oCliente.ID_Pessoa);

                        if (MeuVinculo != null)
                        {
                            listagem_Clientes.Add(oCliente);
                        }

                    }
                }

                // The template is rebuilt after each new ItemsSource, so every reload goes through
                // FormataListview.
                lstClientes.ItemsSource = listagem_Clientes;
                FormataListview();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarClientes", ex.Message, "OK");
            }
            finally
            {
                // Only the local references are cleared. The list shown stays alive through
                // lstClientes.ItemsSource.
                listagem_Clientes = null;
                listagem_Clientes_Pesquisa = null;
            }
        }

        public void FormataListview()
        {
            try
            {
                // The factory runs for each cell the ListView creates, producing a fresh set of
                // labels bound to that row's customer.
                lstClientes.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblLabelRazao = new Label();
                    lblLabelRazao.SetBinding(Label.TextProperty, "RazaoSocial");
                    lblLabelRazao.FontAttributes = FontAttributes.Bold;
                    lblLabelRazao.FontSize = 20;

                    Label lbllabelNomeFantasia = new Label();
                    // The prefix text comes from the binding's string format. For string
                    // properties the "d" specifier has no effect, because String.Format ignores
                    // format specifiers on values that are not IFormattable.
                    lbllabelNomeFantasia.SetBinding(Label.TextProperty, new Binding("NomeFantasia", BindingMode.OneWay, null, null, "Nome Fantasia: {0:d}"));
                    lbllabelNomeFantasia.FontSize = 16;

                    Label lbllabel_CPF_CNPJ = new Label();
                    lbllabel_CPF_CNPJ.SetBinding(Label.TextProperty, new Binding("CPF_CNPJ", BindingMode.OneWay, null, null, "CPF / CNPJ: {0:d}"));
                    lbllabel_CPF_CNPJ.FontSize = 16;

                    Label lblLabelEndereco = new Label();
                    lblLabelEndereco.SetBinding(Label.TextProperty, new Binding("Logradouro", BindingMode.OneWay, null, null, "Endereço: {0:d}"));
                    lblLabelEndereco.FontSize = 16;

                    Label lblLabelTelefone = new Label();
                    lblLabelTelefone.SetBinding(Label.TextProperty, new Binding("TelefonePrincipal", BindingMode.OneWay, null, null, "Contato: {0:d}"));
                    lblLabelTelefone.FontSize = 16;

                    Label lblLabelEmail = new Label();
                    lblLabelEmail.SetBinding(Label.TextProperty, new Binding("EmailPrincipal", BindingMode.OneWay, null, null, "E-mail: {0:d}"));
                    lblLabelEmail.FontSize = 16;

                    Label lblCiclo_de_Compras = new Label();
                    lblCiclo_de_Compras.SetBinding(Label.TextProperty, new Binding("Ciclo_de_Compras", BindingMode.OneWay, null, null, "{0:d}"));
                    lblCiclo_de_Compras.FontSize = 16;

                    #region Cell

                    // A horizontal outer stack holds one vertical stack, with the labels stacked
                    // with no spacing between them.
                    ViewCell clientesCell = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                              new StackLayout
                              {
                                VerticalOptions = LayoutOptions.Center,
                                Spacing = 0,
                                Children =
                                {
                                  lblLabelRazao,
                                  lbllabelNomeFantasia,
                                  lbllabel_CPF_CNPJ,
                                  lblLabelEndereco,
                                  lblLabelTelefone,
                                  lblLabelEmail,
                                  lblCiclo_de_Compras
                                }
                              }
                            }
                        }
                    };
                    #endregion

                    return clientesCell;
                });

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em FormataListview", ex.Message, "OK");
            }
        }

        #endregion

        #region Eventos

        /// <summary>
        /// The customer is read from SelectedItem rather than e.Item. If nothing is selected, the
        /// cast yields null and the property access throws, which ends in the alert.
        /// </summary>
        async void lstClientes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Keeps -1 when the lookup fails, though the value is only used after a successful
            // read.
            long ID_Cliente = -1;

            try
            {
                ID_Cliente = ((clsDB_Cliente)lstClientes.SelectedItem).ID_Pessoa;

                await Navigation.PushAsync(new VisualizarCliente(ID_Cliente));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstClientes_ItemTapped]", ex.Message, "OK");
            }
        }

        void IncluirNovoCliente()
        {
            try
            {
                // The push is not awaited, so the catch only sees exceptions raised before
                // PushAsync returns its task. Passing true selects one of NovoCliente's modes.
                Navigation.PushAsync(new NovoCliente(true));
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em IncluirNovoCliente", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reloads using the current search text together with the new switch state.
        /// </summary>
        void optClientes_Acima_do_Ciclo_de_Compras_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                CarregarClientes(optClientes_Acima_do_Ciclo_de_Compras.IsToggled);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [optClientes_Acima_do_Ciclo_de_Compras_Toggled]", ex.Message, "OK");
            }

        }

        /// <summary>
        /// Search is applied only when the search button is pressed, not as the text changes.
        /// </summary>
        void txtPesquisa_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                CarregarClientes(optClientes_Acima_do_Ciclo_de_Compras.IsToggled);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [txtPesquisa_SearchButtonPressed]", ex.Message, "OK");
            }
        }

        #endregion
    }
}
