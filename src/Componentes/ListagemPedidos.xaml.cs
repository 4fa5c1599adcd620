/*
 * Shows the orders stored on the device for an emission date range and customer-name filter, and
 * labels each one with its ERP order number or as not synchronized. The constructor sets the range
 * to the first day of the current month through today, loads the list once, and adds a toolbar
 * button that opens a new-order page. CarregarPedidos reads the local orders and the ERP mapping
 * list, matches them by Chave_APP, assigns the result to the ListView and then rebuilds its item
 * template through FormataListview. Tapping a row opens that order by its IDNota, the search
 * button reloads with the current filters, and the date entry handler reshapes typed text into a
 * slashed pattern.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValviLin.Regras;
using System.Text.RegularExpressions;

namespace ValviLin.Componentes
{
    public partial class ListagemPedidos : ContentPage
    {
        #region ..Construtor
        public ListagemPedidos()
        {
            InitializeComponent();

            // The start date is midnight on day 1 of the current month, and the end date is the
            // current moment, so the default filter covers the month so far.
            dtEmissao1.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dtEmissao2.Date = DateTime.Now;

            // The load comes after both dates are set, because CarregarPedidos reads dtEmissao1,
            // dtEmissao2 and txtRazaoSocial as its filter.
            CarregarPedidos();

            var tbi_Add = new ToolbarItem
            {
                Icon = "IncluirPedido.png",
                Command = new Command(() => IncluirNovoPedido())
            };

            ToolbarItems.Add(tbi_Add);
        }
        #endregion

        #region ..Preenche Listview
        /// <summary>
        /// Builds the list shown on the page. Local orders come from PedidoRegras filtered by the
        /// two dates and the name text, and ERP links come from PedidosApp_ERP_Regras. Any
        /// exception is shown in an alert instead of being passed to the caller.
        /// </summary>
        public void CarregarPedidos()
        {
            try
            {
                List<Regras.Pedido> lstPedidos = new List<Regras.Pedido>();
                Regras.PedidoRegras oPedidoRegras = new Regras.PedidoRegras();
                Regras.PedidosApp_ERP oPedidoApp_Erp = new Regras.PedidosApp_ERP();
                List<Regras.PedidosApp_ERP> lstPedidoApp_Erp = new List<Regras.PedidosApp_ERP>();
                Regras.PedidosApp_ERP_Regras oPedidosApp_Erp_Regras = new Regras.PedidosApp_ERP_Regras();


                //Preenche pedidos que estão no SQLite
                lstPedidos = oPedidoRegras.GetListagem(dtEmissao1.Date, dtEmissao2.Date, txtRazaoSocial.Text);

                //Lista de pedidos em banco do ERP (Tabele PedidosApp_ERP)
                lstPedidoApp_Erp = oPedidosApp_Erp_Regras.GetListagem();

                // Numero_Pedido_ERP is set on the loaded order objects themselves, so the list
                // that is bound holds the text chosen here.
                foreach (var oPedido in lstPedidos)
                {
                    // An order with a Chave_APP takes its number only from the ERP mapping list,
                    // and that value replaces whatever the local record held.
                    if (!string.IsNullOrEmpty(oPedido.Chave_APP))
                    {
                        // Find returns the first mapping whose key matches, or null when none
                        // does. For example, a local order with key "A1" and no mapping "A1" gets
                        // the not-synchronized text.
                        oPedidoApp_Erp = lstPedidoApp_Erp.Find(obj => obj.Chave_APP == oPedido.Chave_APP);

                        if (oPedidoApp_Erp == null)
                        {
                            oPedido.Numero_Pedido_ERP = "Pedido Não Sincronizado";
                        }
                        else
                        {
                            oPedido.Numero_Pedido_ERP = oPedidoApp_Erp.Numero_Pedido_ERP.ToString();
                        }
                    }
                    else
                    {
                        // An order without a key keeps any ERP number it already has, and only an
                        // empty one gets the label.
                        if (string.IsNullOrEmpty(oPedido.Numero_Pedido_ERP))
                        {
                            oPedido.Numero_Pedido_ERP = "Pedido Não Sincronizado";
                        }
                    }

                }

                // The list is assigned before the template is rebuilt, and every call to
                // FormataListview installs a new template.
                this.lstPedidos.ItemsSource = lstPedidos;

                FormataListview();
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the method returns while the message is still on
                // screen.
                DisplayAlert("Erro em CarregarPedidos", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Re-runs the load using the filter values currently on screen.
        /// </summary>
        public void cmdPesquisar_Click(object sender, EventArgs e)
        {
            try
            {
                CarregarPedidos();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em cmdPesquisar_Click", ex.Message, "OK");
            }
        }

        public void FormataListview()
        {
            try
            {
                #region ..Preenche Listview
                // The factory runs once for each cell the ListView creates, so every row gets its
                // own set of labels bound to that row's Pedido.
                lstPedidos.ItemTemplate = new DataTemplate(() =>
                {
                    var Label_ID = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
                    Label_ID.SetBinding(Label.TextProperty, new Binding("IDNota", BindingMode.OneWay, stringFormat: "Nº: {0:d} - "));

                    //Status
                    var Label_Sincronizado = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
                    Label_Sincronizado.SetBinding(Label.TextProperty, new Binding("Sincronizado", BindingMode.OneWay, stringFormat: "{0:c}"));
                    // The status text colour is bound to Sincronizado_Color. The bonificação label
                    // below uses the same colour property.
                    Label_Sincronizado.SetBinding(Label.TextColorProperty, new Binding("Sincronizado_Color"));

                    //Status Bonificação
                    var Label_Bonificado = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
                    Label_Bonificado.SetBinding(Label.TextProperty, new Binding("Bonificado", BindingMode.OneWay, stringFormat: "{0:c}"));
                    Label_Bonificado.SetBinding(Label.TextColorProperty, new Binding("Sincronizado_Color"));

                    var Label_DataEmissao = new Label { FontSize = 16 };
                    Label_DataEmissao.SetBinding(Label.TextProperty, new Binding("DataEmissao", BindingMode.OneWay, stringFormat: "Emissão: {0:d}"));

                    var Label_RazaoSocial = new Label { FontSize = 16 };
                    Label_RazaoSocial.SetBinding(Label.TextProperty, new Binding("NomeCliente ", BindingMode.OneWay, stringFormat: "Cliente: {0:d}"));

                    var Label_FormaPagamento = new Label { FontSize = 16 };
                    Label_FormaPagamento.SetBinding(Label.TextProperty, new Binding("FormaPagamento", BindingMode.OneWay, stringFormat: "Forma Pagto: {0:d}"));

                    var Label_TextoParcelamento = new Label { FontSize = 16 };
                    Label_TextoParcelamento.SetBinding(Label.TextProperty, new Binding("TextoParcelamento", BindingMode.OneWay, stringFormat: "Parcelamento: {0:d}"));

                    var Label_Valor = new Label { FontSize = 16 };
                    // The "c" format writes the total as currency in the device's current culture.
                    Label_Valor.SetBinding(Label.TextProperty, new Binding("ValorTotalNota", BindingMode.OneWay, stringFormat: "Valor: {0:c}"));

                    var Label_NumeroPedidoERP = new Label { FontSize = 16 };
                    Label_NumeroPedidoERP.SetBinding(Label.TextProperty, new Binding("Numero_Pedido_ERP", BindingMode.OneWay, stringFormat: "Nº Pedido ERP: {0:d}"));

                    // Each cell has a horizontal header row with the number and the two status
                    // labels, placed above a vertical stack of detail lines.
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
                                     Children =
                                    {
                                        Label_ID,
                                        Label_Sincronizado,
                                        Label_Bonificado
                                    }
                                  },
                                  new StackLayout
                                  {
                                        Children =
                                        {
                                            Label_DataEmissao,
                                            Label_RazaoSocial,
                                            Label_FormaPagamento,
                                            Label_TextoParcelamento,
                                            Label_Valor,
                                            Label_NumeroPedidoERP
                                        }
                                    }
                                }
                        }
                    };
                });
                #endregion
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em FormataListview", ex.Message, "OK");
            }
        }
        #endregion

        #region ..Evento Click da ListView
        /// <summary>
        /// The order is read from the ListView's SelectedItem, not from the event arguments. If the
        /// cast or the property read throws, the alert shows the message and nothing is opened.
        /// </summary>
        async void lstPedidos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            long IdNota = -1;

            try
            {                
                IdNota = ((Regras.Pedido)lstPedidos.SelectedItem).IDNota;

                // The detail page receives only the order id.
                await this.Navigation.PushAsync(new VisualizarPedido(IdNota));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstPedidos_ItemTapped]", ex.Message, "OK");
            }
        }
        #endregion

        #region ..Métodos dos Calendários

        #region ..Com Digitação Livre
        /// <summary>
        /// Masks free typing in a date entry. Runs on every text change of the Entry that raises
        /// it.
        /// </summary>
        public void txtDataEmissao_Changed(object sender, EventArgs e)
        {
            try
            {
                TextChangedEventArgs eventArgs = e as TextChangedEventArgs;

                // Returns early when the text did not change, so the mask is applied only to real
                // edits.
                if (eventArgs.NewTextValue != eventArgs.OldTextValue)
                {
                    Entry entry = (Entry)sender;
                    // Keeps the digits only and fits them to exactly 8 characters, then adds the
                    // slashes. For example, "12032024" becomes "12/03/2024". A partial entry is
                    // padded with spaces, so "1203" becomes "12/03" once the trailing spaces and
                    // slashes are trimmed.
                    string Original = Regex.Replace(eventArgs.NewTextValue, "[^0-9]", "");
                    // Padding to 8 characters makes sure Insert at positions 2 and 5 is always in
                    // range, even for one digit. For example, "1" becomes "1" plus seven spaces,
                    // then "1 /  /    ", then "1" after trimming.
                    Original = Original.PadRight(8);

                    // Digits beyond the eighth are dropped, so "123456789" keeps "12345678".
                    if (Original.Length > 8)
                    {
                        Original = Original.Remove(8);
                    }

                    Original = Original.Insert(2, "/").Insert(5, "/").TrimEnd(' ', '/');


                    // Assigning Text raises this handler again. On that second pass the masked
                    // string is the same, so the check stops the loop.
                    if (entry.Text != Original)
                    {
                        entry.Text = Original;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em txtDataEmissao_Changed", ex.Message, "OK");
            }
        }
        #endregion

        #endregion        

        #region ..Métodos Privados
        /// <summary>
        /// Opens the order tab page as a new navigation page. This runs from the toolbar button
        /// added in the constructor.
        /// </summary>
        public void IncluirNovoPedido()
        {
            try
            {
                this.Navigation.PushAsync(new PedidoTab(true, null, -1));
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em IncluirNovoPedido", ex.Message, "OK");
            }
        }
        #endregion
    }
}
