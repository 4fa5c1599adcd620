/*
 * Shows one stored order, looked up by the id given to the constructor, on a tabbed page with
 * toolbar commands to edit, delete and duplicate it. The constructor stores the id and loads the
 * order through PedidoRegras, and PreencheDadosTela fills the labels and the item list. Edit,
 * delete and duplicate each read the order again by the stored id instead of reusing the displayed
 * object. After a delete or a duplicate, the navigation stack is rebuilt so that a new
 * ListagemPedidos sits under this page, and then this page is popped. Each step catches its
 * exceptions and shows them in an alert instead of passing them on.
 */
using ValviLin.Regras;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class VisualizarPedido : TabbedPage
    {
        /// <summary>
        /// Id of the order on screen; Alterar, Excluir and Duplicar all use it to fetch the order
        /// again.
        /// </summary>
        private long IDNota_Atual;

        public VisualizarPedido(long ID)
        {
            // Each toolbar item binds its Command to one of the public methods below, so a tap
            // runs that method on this page.
            ToolbarItems.Add(new ToolbarItem { Icon = "Alterar.png", Command = new Command(Alterar), });
            ToolbarItems.Add(new ToolbarItem { Icon = "Excluir.png", Command = new Command(Excluir), });
            ToolbarItems.Add(new ToolbarItem { Icon = "Duplicar.png", Command = new Command(Duplicar), });

            InitializeComponent();

            // Stored before loading, so the toolbar commands and the initial load refer to the
            // same order.
            IDNota_Atual = ID;

            CarregarDadosPedido(ID);
        }

        /// <summary>
        /// If GetObjeto returns null, nothing is filled and no message appears, so the labels keep
        /// their XAML defaults; the alert for exceptions is not awaited.
        /// </summary>
        private void CarregarDadosPedido(long IDNota)
        {
            try
            {
                var bo = new PedidoRegras();
                var obj = new Pedido();

                obj = bo.GetObjeto(IDNota);

                if (obj != null)
                {
                    PreencheDadosTela(obj);
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarDadosPedido", ex.Message, "OK");
            }
        }

        private void PreencheDadosTela(Pedido pedido)
        {
            try
            {
                var erp = new PedidosApp_ERP();
                var erpBo = new PedidosApp_ERP_Regras();
                var itensBind = new List<PedidoItens>();

                lblNumeroPedido.Text = pedido.IDNota.ToString();

                // The status label joins the two values directly, with no separator between them.
                lblSincronizado.Text = pedido.Sincronizado + pedido.Bonificado;
                lblSincronizado.ForegroundColor = pedido.Sincronizado_Color;

                // The ERP number is chosen by priority. If the order has a Chave_APP, the ERP
                // record is looked up by that key, and when no record is found the label reads not
                // synchronized even if the order carries its own Numero_Pedido_ERP. Only without a
                // key is the order's own number used, and the placeholder is shown when that is
                // empty as well.
                if (!string.IsNullOrEmpty(pedido.Chave_APP))
                {
                    erp = erpBo.GetObjeto_Chave(pedido.Chave_APP);

                    if (erp == null)
                    {
                        lblNumero_Pedido_ERP.Text = "Pedido Não Sincronizado";
                    }
                    else
                    {
                        lblNumero_Pedido_ERP.Text = erp.Numero_Pedido_ERP.ToString();
                    }
                }
                else if(!string.IsNullOrEmpty(pedido.Numero_Pedido_ERP))
                {
                    lblNumero_Pedido_ERP.Text = pedido.Numero_Pedido_ERP;
                }
                else
                {
                    lblNumero_Pedido_ERP.Text = "Pedido Não Sincronizado";
                }

                lblNomeCliente.Text = pedido.NomeCliente;
                lblFormaPagamento.Text = pedido.FormaPagamento;
                lblParcelamento.Text = pedido.TextoParcelamento;
                // Uses the current culture's separators; for example 1234.5 becomes 1,234.50 under
                // en-US and 1.234,50 under pt-BR.
                lblValor.Text = pedido.ValorTotalNota.ToString("#,##0.00");
                lblDataEntrega.Text = pedido.DataEntrega;
                lblEntregador.Text = pedido.NomeEntregador;
                lblContato.Text = pedido.NomeContato;
                lblComplementares.Text = pedido.InformacoesComplementares;
                lblClassificacao_Compra.Text = pedido.Classificacao_Compra.ToString();
                lblChave_APP.Text = pedido.Chave_APP;

                // Only items whose TotalItem is above zero are listed, so zero and negative lines
                // are hidden. A null Itens throws here and the alert is shown.
                itensBind = pedido.Itens.Where(c => c.TotalItem > 0).ToList();

                lstItens.ItemsSource = itensBind;
                // The template is assigned after the source; FormataListView only builds the
                // template and does not touch the data.
                FormataListView();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em PreencheDadosTela", ex.Message, "OK");
            }

        }

        private void FormataListView()
        {
            try
            {

                // The factory runs once for each cell, so every row gets its own labels and
                // bindings against that row's PedidoItens.
                lstItens.ItemTemplate = new DataTemplate(() =>
                {
                    var produtoCod = new Label();
                    // Wraps the product code in parentheses followed by a space, e.g. 42 is shown
                    // as (42) before the description.
                    produtoCod.SetBinding(Label.TextProperty, new Binding("CodigoProduto", BindingMode.OneWay,
                    null, null, "({0:d}) ", null));
                    produtoCod.FontAttributes = FontAttributes.Bold;
                    produtoCod.FontSize = 20;

                    var produtoDesc = new Label();
                    produtoDesc.SetBinding(Label.TextProperty, "DescricaoProduto");
                    produtoDesc.FontAttributes = FontAttributes.Bold;
                    produtoDesc.FontSize = 20;

                    var produtoVlr = new Label();
                    // The c format renders the price as currency in the current culture.
                    produtoVlr.SetBinding(Label.TextProperty, new Binding("Unitario", BindingMode.TwoWay,
                        null, null, "Valor: {0:c}", null));
                    produtoVlr.FontSize = 16;
                    produtoVlr.HorizontalOptions = LayoutOptions.Center;
                    produtoVlr.VerticalOptions = LayoutOptions.Center;

                    var produtoQde = new Label();
                    // The f format uses the culture's default decimal digits, so a quantity of 3
                    // is shown as 3.00 where that default is two.
                    produtoQde.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay,
                        null, null, "Qtde.: {0:f}", null));
                    produtoQde.FontSize = 16;
                    produtoQde.HorizontalOptions = LayoutOptions.Start;
                    produtoQde.VerticalOptions = LayoutOptions.Center;

                    var produtoTot = new Label();
                    produtoTot.SetBinding(Label.TextProperty, new Binding("TotalItem", BindingMode.TwoWay,
                        null, null, "Total: {0:c}", null));
                    produtoTot.FontSize = 16;
                    produtoTot.HorizontalOptions = LayoutOptions.End;
                    produtoTot.VerticalOptions = LayoutOptions.Center;

                    var produtoQdeSaida = new Label();
                    produtoQdeSaida.SetBinding(Label.TextProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay,
                        null, null, "Saída: {0:f}", null));
                    produtoQdeSaida.FontSize = 16;
                    produtoQdeSaida.HorizontalOptions = LayoutOptions.Start;
                    produtoQdeSaida.VerticalOptions = LayoutOptions.Center;

                    var produtoQdeTroca = new Label();
                    produtoQdeTroca.SetBinding(Label.TextProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay,
                        null, null, "Troca: {0:f}", null));
                    produtoQdeTroca.FontSize = 16;
                    produtoQdeTroca.HorizontalOptions = LayoutOptions.Start;
                    produtoQdeTroca.VerticalOptions = LayoutOptions.Center;

                    var cellTemplate = new ViewCell();

                    // A horizontal stack with 15 units of top padding holds a vertical stack of
                    // three rows: code and description, then quantity with price and total, then
                    // the Saída and Troca quantities.
                    cellTemplate.View = new StackLayout
                    {
                        Padding = new Thickness(0, 15, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        
                        Children =
                    {
                        new StackLayout {VerticalOptions=LayoutOptions.Center,Spacing=0,
                            Children = 
                            {
                                new StackLayout {Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,
                                    Children =  {produtoCod, produtoDesc}
                                },
                                new StackLayout {Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,
                                    Children =  {produtoQde, produtoVlr, produtoTot}
                                },
                                new StackLayout {Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,
                                    Children =  {produtoQdeSaida, produtoQdeTroca}
                                },
                            }
                        },
                    }
                    };
                    return cellTemplate;
                    
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em FormataListView", ex.Message, "OK");
            }


        }



        /// <summary>
        /// The order is flagged as deleted and saved with Atualizar, not removed from storage.
        /// Synchronized orders are refused before any confirmation is asked.
        /// </summary>
        public async void Excluir()
        {
            try
            {
                Pedido obj = new Pedido();
                PedidoRegras bo = new PedidoRegras();

                obj = bo.GetObjeto(IDNota_Atual);

                // If the order is no longer found, obj is null, and reading the flag throws; the
                // catch below shows that error.
                if(obj.Pedido_Sincronizado)
                {
                    await DisplayAlert("BrivobexPedidos", "Pedidos Sincronizados não podem ser Alterados.", "OK");

                }
                else
                {
                    bool answer = await DisplayAlert("Excluir Pedido", "Deseja realmente excluir o pedido?", "Sim", "Não");

                    if (answer)
                    {
                        obj.PedidoExcluido = true;
                        bo.Atualizar(obj);

                        await DisplayAlert("Sucesso!", "Registro Excluído com Sucesso.", "OK");
                        // Example: the stack [Menu, Listagem, Visualizar] becomes [Menu,
                        // Visualizar], then [Menu, new Listagem, Visualizar], and after the pop
                        // [Menu, new Listagem]. The list below is rebuilt this way instead of
                        // reusing the old one. With fewer than two pages on the stack the index
                        // fails and the error alert appears.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        Navigation.InsertPageBefore(new ListagemPedidos(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                        await Navigation.PopAsync();
                    }
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em cmdExcluir_Click", ex.Message, "OK");
            }

        }

        /// <summary>
        /// It applies the same synchronized check as Excluir. PushAsync is not awaited, so the
        /// method returns before navigation finishes.
        /// </summary>
        public void Alterar()
        {
            try
            {
                PedidoRegras bo = new PedidoRegras();
                Pedido obj = new Pedido();

                obj = bo.GetObjeto(IDNota_Atual);

                if (obj.Pedido_Sincronizado)
                {
                    DisplayAlert("BrivobexPedidos", "Pedidos Sincronizados não podem ser Alterados.", "OK");

                }
                else
                {
                    Navigation.PushAsync(new PedidoTab(true, obj, -1));
                }
                
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Alterar", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Confirmation comes first, and the order is read only if the user accepts. The copy is
        /// then inserted as a new order, and its items are inserted under the copy's id.
        /// </summary>
        public async void Duplicar()
        {
            try
            {
                bool answer = await DisplayAlert("Duplicar Pedido", "Deseja realmente duplicar o pedido?", "Sim", "Não");

                if (answer)
                {
                    var objNovo = new Pedido();
                    var itensNovos = new List<PedidoItens>();

                    PedidoRegras bo = new PedidoRegras();
                    PedidoItensRegras boItens = new PedidoItensRegras();

                    objNovo = bo.GetObjeto(IDNota_Atual);
                    // The round trip through the short date string drops the time of day, so an
                    // order duplicated at 14:35 gets midnight of the current day.
                    objNovo.DataEmissao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                    // The loop below reads objNovo.IDNota after Inserir, so the items follow
                    // whatever id the insert leaves on the object.
                    objNovo.IDNota = -1;
                    objNovo.Pedido_Sincronizado = false;
                    // A new key keeps the copy from matching the original's ERP record in
                    // PreencheDadosTela. The cleared sync flag lets the copy be edited and
                    // deleted.
                    objNovo.Chave_APP = bo.GeraID_Randomico();

                    // Items are read from the original id and all of them are copied, including
                    // those with a zero total that the screen list hides.
                    itensNovos = boItens.GetListagem(IDNota_Atual);

                    bo.Inserir(objNovo);

                    foreach (PedidoItens item in itensNovos)
                    {
                        item.IDNota = objNovo.IDNota;

                        boItens.Inserir(item);
                    }

                    await DisplayAlert("Sucesso!", "Registro duplicado com Sucesso.", "OK");
                    // The same stack rebuild as in Excluir, so the user lands on a new listing
                    // that includes the copy.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.InsertPageBefore(new ListagemPedidos(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                    await Navigation.PopAsync();

                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em cmdDuplicar_Click", ex.Message, "OK");
            }

        }
    }
}
