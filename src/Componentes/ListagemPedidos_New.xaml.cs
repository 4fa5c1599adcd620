/*
 * Lists orders issued within a date range, filtered by the text typed in txtRazaoSocial, and shows
 * each order's ERP order number next to it. The constructor sets the range from the first day of
 * the current month to now, loads the list, and adds a toolbar button. CarregarPedidos reads the
 * filter controls, loads local orders through clsDB_Pedido, matches each one against the ERP
 * listing by Chave_APP, binds the result and rebuilds the row template. Tapping a row opens
 * VisualizarPedido_New for that order, and the toolbar button opens Pedido_New.
 */
using System;
using System.Collections.Generic;
using ValviLin.Regras;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes
{
	public partial class ListagemPedidos_New : ContentPage
	{
		public ListagemPedidos_New ()
		{
			InitializeComponent ();

			// The start date is built from today's year and month with day 1, so on 17 March the
			// range starts on 1 March.
			dtEmissao1.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			dtEmissao2.Date = DateTime.Now;
			// Runs only after both dates are set, because the load reads them as its filter.
			CarregarPedidos();
			// The command runs IncluirNovoPedido when the toolbar icon is tapped.
			ToolbarItems.Add(new ToolbarItem { Icon = "IncluirPedido.png", Command = new Command(IncluirNovoPedido) });

        }

        /// <summary>
        /// The search key on the text field and the search button both rerun the same load with the
        /// current filters.
        /// </summary>
        private void txtRazaoSocial_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                CarregarPedidos();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [txtRazaoSocial_SearchButtonPressed]", ex.Message, "OK");
            }
        }

        private void cmdPesquisar_Clicked(object sender, EventArgs e)
        {
            try
            {
                CarregarPedidos();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [cmdPesquisar_Clicked]", ex.Message, "OK");
            }
        }

        private void CarregarPedidos()
        {
            try
            {
                List<clsDB_Pedido> oListaPedido = new List<clsDB_Pedido>();
                PedidosApp_ERP oItem = new PedidosApp_ERP();
                List<PedidosApp_ERP> oListaSaidasERP = new List<PedidosApp_ERP>();
                PedidosApp_ERP_Regras oPedERPRegra = new PedidosApp_ERP_Regras();

                // The two picker dates and the raw text are passed straight through as the filter.
                oListaPedido = clsDB_Pedido.CarregarDados(dtEmissao1.Date, dtEmissao2.Date, txtRazaoSocial.Text);
                // The ERP listing is fetched once per load and then searched in memory for each
                // order.
                oListaSaidasERP = oPedERPRegra.GetListagem();
                foreach (clsDB_Pedido oPedido in oListaPedido)
                {
                    // Orders with a Chave_APP get the matching ERP number, or the not-synchronized
                    // text if no entry matches. Orders without a key get that text only when they
                    // have no ERP number yet, so an existing number is kept.
                    if (!string.IsNullOrEmpty(oPedido.Chave_APP))
                    {
                        // List.Find returns the first entry with an equal Chave_APP, or null when
                        // none matches.
                        oItem = oListaSaidasERP.Find(obj => obj.Chave_APP == oPedido.Chave_APP);
                        if (oItem == null)
                        {
                            oPedido.Numero_Pedido_ERP = "Pedido Não Sincronizado";
                        }
                        else
                        {
                            oPedido.Numero_Pedido_ERP = oItem.Numero_Pedido_ERP.ToString();
                        }
                    }
                    else if (string.IsNullOrEmpty(oPedido.Numero_Pedido_ERP))
                    {
                        oPedido.Numero_Pedido_ERP = "Pedido Não Sincronizado";
                    }

                }
                // Each load assigns a new list, replacing every row shown before.
                this.lstPedidos.ItemsSource = oListaPedido;
                // The row template is rebuilt on every load, after ItemsSource is set.
                FormataListview();
            }

            catch (Exception ex)
            {
                DisplayAlert("Erro em [CarregarPedidos]", ex.Message, "OK");

            }
        }

        public void FormataListview()
        {
            try
            {

                // The factory runs once for each cell the list creates, so each row gets its own
                // labels bound to that row's clsDB_Pedido.
                this.lstPedidos.ItemTemplate = new DataTemplate(() =>
                {
                    //--1° Linha--
                    Label lblNota = new Label();
                    // The last Binding argument is the string format; for an integer IDNota of
                    // 123, "{0:d}" gives "Nº: 123 - ".
                    lblNota.SetBinding(Label.TextProperty, new Binding("IDNota", BindingMode.OneWay, null, null, "Nº: {0:d} - "));
                    lblNota.FontAttributes = FontAttributes.Bold;
                    lblNota.FontSize = 20;

                    //--2° Linha
                    Label lblDataEmissao = new Label();
                    // With a DateTime, "{0:d}" gives the short date pattern of the current
                    // culture.
                    lblDataEmissao.SetBinding(Label.TextProperty, new Binding("DataEmissao", BindingMode.OneWay, null, null, "Emissão: {0:d}"));
                    lblDataEmissao.FontSize = 16;
                    Label lblCliente = new Label();
                    lblCliente.SetBinding(Label.TextProperty, new Binding("NomeCliente ", BindingMode.OneWay, null, null, "Cliente: {0:d}"));
                    lblCliente.FontSize = 16;


                    Label lblFormaPagamento = new Label();
                    lblFormaPagamento.SetBinding(Label.TextProperty, new Binding("FormaPagamento", BindingMode.OneWay, null, null, "Forma Pagto: {0:d}"));
                    lblFormaPagamento.FontSize = 16;


                    Label lblParcelamento = new Label();
                    lblParcelamento.SetBinding(Label.TextProperty, new Binding("TextoParcelamento", BindingMode.OneWay, null, null, "Parcelamento: {0:d}"));
                    lblParcelamento.FontSize = 16;

                    Label lblTotal = new Label();
                    // "{0:c}" formats the total as currency in the current culture.
                    lblTotal.SetBinding(Label.TextProperty, new Binding("ValorTotalNota", BindingMode.OneWay, null, null, "Valor: {0:c}"));
                    lblTotal.FontSize = 16;
                    Label lblSincronizado = new Label();
                    lblSincronizado.SetBinding(Label.TextProperty, new Binding("Sincronizado", BindingMode.OneWay, null, null, "{0:c}"));
                    // The text color comes from the row's Sincronizado_Color, and the Bonificado
                    // label below uses the same property.
                    lblSincronizado.SetBinding(Label.TextColorProperty, new Binding("Sincronizado_Color"));
                    lblSincronizado.FontAttributes = FontAttributes.Bold;
                    lblSincronizado.FontSize = 20;
                    Label lblBonificado = new Label();
                    lblBonificado.SetBinding(Label.TextProperty, new Binding("Bonificado", BindingMode.OneWay, null, null, "{0:c}"));
                    lblBonificado.SetBinding(Label.TextColorProperty, new Binding("Sincronizado_Color"));
                    lblBonificado.FontAttributes = FontAttributes.Bold;
                    lblBonificado.FontSize = 20;
                    Label lblNumeroNotaFiscal = new Label();
                    lblNumeroNotaFiscal.SetBinding(Label.TextProperty, new Binding("Numero_Pedido_ERP", BindingMode.OneWay, null, null, "Nº Pedido ERP: {0:d}"));
                    lblNumeroNotaFiscal.FontSize = 16;

                    // Each cell has a horizontal header with number, sync status and bonus flag,
                    // and a vertical block of details under it.
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children = { lblNota, lblSincronizado, lblBonificado }
                            },
                            new StackLayout
                            {
                                Children ={lblDataEmissao,lblCliente,lblFormaPagamento,lblParcelamento,lblTotal,lblNumeroNotaFiscal}
                            }
                            }
                        }
                    };
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em FormataListview", ex.Message, "OK");
            }

        }
        async void lstPedidos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The order id is read from SelectedItem, not from e.Item. A null or
                // non-clsDB_Pedido value makes the cast throw, and the catch shows that error.
                long idNota = ((clsDB_Pedido)lstPedidos.SelectedItem).IDNota;

                // The navigation is awaited, so errors from pushing the page reach the catch
                // below.
                await Navigation.PushAsync(new VisualizarPedido_New(idNota));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstPedidos_ItemTapped]", ex.Message, "OK");

            }
        }

        public void IncluirNovoPedido()
        {
            try
            {
                // Pushes Pedido_New onto the navigation stack with the fixed arguments true, null
                // and -1.
                this.Navigation.PushAsync(new Pedido_New(true, null, -1));

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em IncluirNovoPedido", ex.Message, "OK");
            }
        }
    }
}
