/*
 * Shows one stored order read-only as tabbed pages and offers toolbar commands to edit it,
 * soft-delete it or duplicate it. The constructor stores the order ID and loads it through
 * clsDB_Pedido.CarregarRegistro. PreencheDadosTela then fills the labels and binds the item list,
 * and FormataListView builds the row template. Each command reloads the record by the stored ID,
 * so it acts on the current database state rather than on what is shown. Delete and duplicate end
 * by rebuilding the page beneath this one as a fresh ListagemPedidos_New, so returning shows an
 * updated list.
 */
using ValviLin.Regras;
using System;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class VisualizarPedido_New : TabbedPage
    {
        //===============================================================================
        // Descrição: Tela de Visualização do Pedido (não permite alterar , apenas visualizar os dados - Somente se for pedido novo 
        //                                                                   não sincronizado), abre a tela de Pedido_New.
        //===============================================================================
        private Int64 iIDNota_Atual;

        public VisualizarPedido_New(Int64 _iIDNota)
        {
            // The toolbar commands are wired before InitializeComponent; each handler reloads the
            // order itself, so the order of these lines does not matter.
            ToolbarItems.Add(new ToolbarItem { Icon = "Alterar.png", Command = new Command(Alterar) });
            ToolbarItems.Add(new ToolbarItem { Icon = "Excluir.png", Command = new Command(Excluir) });
            ToolbarItems.Add(new ToolbarItem { Icon = "Duplicar.png", Command = new Command(Duplicar) });

            InitializeComponent();

            // The ID must be stored before CarregarDadosPedido runs, because that method reads it.
            iIDNota_Atual = _iIDNota;
            CarregarDadosPedido();
        }

        private void CarregarDadosPedido()
        {
            try
            {
                //Carrego os dados da nota atual
                var dadosPedido = clsDB_Pedido.CarregarRegistro(iIDNota_Atual);

                //Preencho o Objeto com os dados do pedido            
                if (dadosPedido != null) { PreencheDadosTela(dadosPedido); }
            }
            catch (Exception ex) { DisplayAlert("Erro em CarregarDadosPedido", ex.Message, "OK"); }
        }


        private void PreencheDadosTela(clsDB_Pedido _oPedido)
        {
            try
            {
                PedidosApp_ERP logPed = new PedidosApp_ERP();
                PedidosApp_ERP_Regras rPed = new PedidosApp_ERP_Regras();
           
                lblNumeroPedido.Text = _oPedido.IDNota.ToString();
                // The status label joins the sync text and the bonus text into one string, and its
                // colour comes from the record.
                lblSincronizado.Text = _oPedido.Sincronizado + _oPedido.Bonificado;
                lblSincronizado.ForegroundColor = _oPedido.Sincronizado_Color;

                // The ERP number has three sources, tried in order. With an app key, the ERP log
                // is looked up by that key. Without a key, the number stored on the order is used.
                // Otherwise the order is shown as not synced.
                if (!string.IsNullOrEmpty(_oPedido.Chave_APP))
                {
                    logPed = rPed.GetObjeto_Chave(_oPedido.Chave_APP);                    
                    // A key with no matching log entry means the ERP has not returned the order
                    // yet.
                    if (logPed == null) {                                          
                            lblNumero_Pedido_ERP.Text = "Pedido Não Sincronizado";                                                 
                    } else
                    {
                        lblNumero_Pedido_ERP.Text = logPed.Numero_Pedido_ERP.ToString();
                    }
                }
                else if(!string.IsNullOrEmpty(_oPedido.Numero_Pedido_ERP))
                {
                    lblNumero_Pedido_ERP.Text = _oPedido.Numero_Pedido_ERP;
                }
                else
                {
                    lblNumero_Pedido_ERP.Text = "Pedido Não Sincronizado";
                }
                
                lblNomeCliente.Text = _oPedido.NomeCliente;
                lblFormaPagamento.Text = _oPedido.FormaPagamento;
                lblParcelamento.Text = _oPedido.TextoParcelamento;
                // This uses the current culture's separators, so 1234.5 becomes "1,234.50" under
                // en-US.
                lblValor.Text = _oPedido.ValorTotalNota.ToString("#,##0.00");
                lblDataEntrega.Text = _oPedido.DataEntrega;
                lblEntregador.Text = _oPedido.NomeEntregador;
                lblContato.Text = _oPedido.NomeContato;
                lblComplementares.Text = _oPedido.InformacoesComplementares;
                lblClassificacao_Compra.Text = _oPedido.Classificacao_Compra.ToString();
                lblChave_APP.Text = _oPedido.Chave_APP;
                // The source is set before the template; FormataListView then supplies how each
                // item is drawn.
                lstItens.ItemsSource = _oPedido.Itens;

                FormataListView();
            }
            catch (Exception ex) { DisplayAlert("Erro em PreencheDadosTela", ex.Message, "OK"); }
        }

        /// <summary>
        /// Builds the row layout for lstItens. The DataTemplate factory runs once per rendered
        /// cell, so every row gets its own labels bound to that row's item.
        /// </summary>
        private void FormataListView()
        {
            try
            {
                lstItens.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblCodigo = new Label();
                    // The string format wraps the code in parentheses with a trailing space, so 42
                    // shows as "(42) " just before the description.
                    lblCodigo.SetBinding(Label.TextProperty, new Binding("CodigoProduto", BindingMode.OneWay, null, null, "({0:d}) "));
                    lblCodigo.FontAttributes = FontAttributes.Bold;
                    lblCodigo.FontSize = 20;

                    Label lblProduto = new Label();
                    lblProduto.SetBinding(Label.TextProperty, new Binding("DescricaoProduto"));
                    lblProduto.FontAttributes = FontAttributes.Bold;
                    lblProduto.FontSize = 20;

                    Label lblValorUnitario = new Label();
                    lblValorUnitario.SetBinding(Label.TextProperty, new Binding("Unitario", BindingMode.TwoWay, null, null, "Valor: {0:c}"));
                    lblValorUnitario.FontSize = 16;
                    lblValorUnitario.HorizontalOptions = LayoutOptions.Center;
                    lblValorUnitario.VerticalOptions = LayoutOptions.Center;

                    Label lblQuantidade = new Label();
                    // The "f" format uses two decimals by default, so a quantity of 3 shows as
                    // "Qtde.: 3.00".
                    lblQuantidade.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, null, null, "Qtde.: {0:f}"));
                    lblQuantidade.FontSize = 16;
                    lblQuantidade.HorizontalOptions = LayoutOptions.Start;
                    lblQuantidade.VerticalOptions = LayoutOptions.Center;

                    Label lblTotalItem = new Label();
                    lblTotalItem.SetBinding(Label.TextProperty, new Binding("TotalItem", BindingMode.TwoWay, null, null, "Total: {0:c}"));
                    lblTotalItem.FontSize = 16;
                    lblTotalItem.HorizontalOptions = LayoutOptions.End;
                    lblTotalItem.VerticalOptions = LayoutOptions.Center;

                    Label lblSaida = new Label();
                    lblSaida.SetBinding(Label.TextProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay, null, null, "Saída: {0:f}"));
                    lblSaida.FontSize = 16;
                    lblSaida.HorizontalOptions = LayoutOptions.Start;
                    lblSaida.VerticalOptions = LayoutOptions.Center;

                    Label lblTroca = new Label();
                    lblTroca.SetBinding(Label.TextProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay, null, null, "Troca: {0:f}"));
                    lblTroca.FontSize = 16;
                    lblTroca.HorizontalOptions = LayoutOptions.Start;
                    lblTroca.VerticalOptions = LayoutOptions.Center;

                    //Layout StackLayout pai do Cell - Propriedades do layout
                    ViewCell cell = new ViewCell();
                    // The horizontal outer stack holds one vertical stack with three lines: code
                    // and name, then quantity, price and total, then out and exchange quantities.
                    StackLayout layoutCell0 = new StackLayout { Padding = new Thickness(0, 15, 0, 0), Orientation = StackOrientation.Horizontal};
                    
                    //Layout StackLayout 1 - Listagem vertical -  Propriedades e Views
                    StackLayout layoutCell4 = new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 0};

                    //Layout StackLayout 1A - Primeiro Stack (Vertical)
                    StackLayout layoutCell1 = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    layoutCell1.HorizontalOptions = LayoutOptions.FillAndExpand;
                    layoutCell1.Children.Add(lblCodigo);
                    layoutCell1.Children.Add(lblProduto);
                    layoutCell4.Children.Add(layoutCell1);

                    //Layout StackLayout 1B - Segundo Stack (Vertical)
                    StackLayout layoutCell2 = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    layoutCell2.HorizontalOptions = LayoutOptions.FillAndExpand;
                    layoutCell2.Children.Add(lblQuantidade);
                    layoutCell2.Children.Add(lblValorUnitario);
                    layoutCell2.Children.Add(lblTotalItem);
                    layoutCell4.Children.Add(layoutCell2);

                    //Layout StackLayout 1C - Terceiro Stack (Vertical)
                    StackLayout layoutCell3 = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    layoutCell3.HorizontalOptions = LayoutOptions.FillAndExpand;
                    layoutCell3.Children.Add(lblSaida);
                    layoutCell3.Children.Add(lblTroca);
                    layoutCell4.Children.Add(layoutCell3);

                    //Adiciono o Layout vertical no layout principal (horizontal)
                    layoutCell0.Children.Add(layoutCell4);

                    //Carrega o Layout com as repectivas views
                    cell.View = layoutCell0;
                    return cell;
                });
            }
            catch (Exception ex) { DisplayAlert("Erro em FormataListView", ex.Message, "OK"); }
        }

        
        /// <summary>
        /// Marks the order as deleted instead of removing the row. Synced orders are refused, and
        /// the user must confirm first.
        /// </summary>
        public async void Excluir()
        {
            try
            {
                clsDB_Pedido oPedido = clsDB_Pedido.CarregarRegistro(iIDNota_Atual);


                if (oPedido.Pedido_Sincronizado)
                {
                    await DisplayAlert("BrivobexPedidos", "Pedidos Sincronizados não podem ser Alterados.", "OK");
                    return;
                }

                bool answer = await DisplayAlert("Excluir Pedido", "Deseja realmente excluir o pedido?", "Sim", "Não");
                if (answer)
                {
                    // This is a soft delete: the flag is saved through Atualizar and the record
                    // stays in the database.
                    oPedido.PedidoExcluido = true; 
                    clsDB_Pedido.Atualizar(oPedido);

                    await DisplayAlert("Sucesso!","Registro Excluído com Sucesso.","OK");
                    
                    // This needs at least two pages on the stack. It replaces the page beneath
                    // this one with a new listing, then pops. For example, [Menu, List, View]
                    // becomes [Menu, View], then [Menu, NewList, View], and after PopAsync it is
                    // [Menu, NewList].
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count -2]);
                    Navigation.InsertPageBefore(new ListagemPedidos_New(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);

                    await Navigation.PopAsync();  
                }
            }
            catch (Exception ex) { await DisplayAlert("Erro em cmdExcluir_Click", ex.Message, "OK"); }
        }

        /// <summary>
        /// Opens the order editor only for orders not yet synced. The record is passed with true
        /// and -1, whose meaning is decided inside Pedido_New.
        /// </summary>
        public void Alterar()
        {
            try
            {
                clsDB_Pedido oPedido = clsDB_Pedido.CarregarRegistro(iIDNota_Atual);


                if (oPedido.Pedido_Sincronizado)
                {                    
                    DisplayAlert("BrivobexPedidos", "Pedidos Sincronizados não podem ser Alterados.", "OK");
                }
                else
                {
                    Navigation.PushAsync(new Pedido_New(true,oPedido,-1));                    
                }
            }
            catch (Exception ex) { DisplayAlert("Erro em Alterar", ex.Message, "OK"); }
        }


        /// <summary>
        /// Copies the order and its items as a new unsynced order. After confirmation it reloads
        /// the record, resets the identity fields and inserts the header, then each item.
        /// </summary>
        public async void Duplicar()
        {
            try
            {
                bool answer = await DisplayAlert("Duplicar Pedido", "Deseja realmente duplicar o pedido?", "Sim", "Não");
                if (answer)
                {
                    //Carrego os dados da nota atual
                    clsDB_Pedido oPedido = clsDB_Pedido.CarregarRegistro(iIDNota_Atual);

                    //Crio novo pedido para virar duplicata
                    oPedido.DataEmissao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                    // With the ID set to -1 and a new random app key, the copy is not matched to
                    // the original's record or to its ERP log entry by key.
                    oPedido.IDNota = -1;
                    oPedido.Pedido_Sincronizado = false;                                                                                                        
                    oPedido.Chave_APP = clsDB_Pedido.GeraID_Randomico();
                                    
                    //Carrego itens do pedido original
                    var itensPedido = clsDB_Pedidos_Item.CarregarDados(iIDNota_Atual);

                    //Grava as alterações (muda o ID da nota)                    
                    clsDB_Pedido.Inserir(oPedido);

                    //Grava os itens da nota 
                    foreach (var oItem in itensPedido)
                    {
                        // Each item takes whatever IDNota the insert left on oPedido, which
                        // attaches the copied items to the new header.
                        oItem.IDNota = oPedido.IDNota;
                        clsDB_Pedidos_Item.Inserir(oItem);
                    }
                                                            
                    await DisplayAlert("Sucesso!", "Registro duplicado com Sucesso.", "OK");

                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.InsertPageBefore(new ListagemPedidos_New(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);

                    await Navigation.PopAsync();                                                     
                }
            }
            catch (Exception ex) { await DisplayAlert("Erro em cmdDuplicar_Click", ex.Message, "OK"); }
        }
    }
}
