/*
 * Builds a tabbed order-entry page that either starts a blank order or shows an existing one, then
 * lists one editable row per order item. The constructor loads the layout, sets defaults depending
 * on whether an order was passed in, and calls CarregaProdutos. That method seeds the order's item
 * list from the product catalog only when the list is empty, then binds it to lstItens.
 * FormataListaProdutos supplies the row template, whose entries write quantities and unit price
 * straight back into each item through two-way bindings. Each step catches its own exceptions and
 * reports them in an alert instead of letting them propagate.
 */
namespace ValviLin.Componentes {
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\Colaboradores\\Evtator\\BrivobexPedApp\\App\\ValviLin\\ValviLin\\Componentes\\Teste_Tela_" +
        "Pedido.xaml")]
    public class Teste_Tela_Pedido : global::Xamarin.Forms.TabbedPage {
        
        /// <summary>
        /// Each control field below stays null until InitializeComponent resolves it by name from
        /// the loaded layout, so nothing may touch these fields before that call.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout Stack1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label lblNumeroNota;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Picker pckCliente;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry txtContato;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Picker pckFormaPagamento;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry txtParcelamento;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.DatePicker txtDataEntrega;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Picker pckEntregador;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry txtInformacoesComplementares;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout Stack2;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.ListView lstItens;
        
        /// <summary>
        /// Holds the constructor's PaginaAnterior argument and is set before the layout loads.
        /// </summary>
        private bool ExistePaginaAnterior = false;
        
        /// <summary>
        /// The order being edited. After a successful constructor it is either the caller's order
        /// or a fresh one. Its Itens list becomes the ListView's source, so edits made in the rows
        /// change this object directly.
        /// </summary>
        private ValviLin.Regras.Pedido oPedidoAtual;
        
        /// <summary>
        /// Both parameters are optional. Passing no order means a new order, and that choice drives
        /// the default date, the instalments field state and the header text.
        /// </summary>
        public Teste_Tela_Pedido(bool PaginaAnterior = false, ValviLin.Regras.Pedido oPedido = null) {
            try {
                
                ToolbarItems.Add(new ToolbarItem {
                        Icon = "Salvar.png",
                });
                
                ExistePaginaAnterior = PaginaAnterior;
                // Must run before the branch below, because that branch dereferences
                // txtDataEntrega, txtParcelamento and lblNumeroNota, which are null until the
                // layout is loaded.
                this.InitializeComponent();
                if (oPedido == null) {
                    // A new order defaults to a delivery one day after the current local date and
                    // time. For example, opening the page on the 10th preselects the 11th.
                    this.txtDataEntrega.Date = DateTime.Now.AddDays(1);
                    // Only new orders disable the instalments entry. An existing order keeps
                    // whatever state the layout gives it.
                    this.txtParcelamento.IsEnabled = false;
                    oPedidoAtual = new ValviLin.Regras.Pedido();
                    this.lblNumeroNota.Text = "Novo Pedido";
                }
                else {
                    oPedidoAtual = oPedido;
                    // The header comes from the order's IDNota. For example, IDNota 42 shows
                    // "Pedido Nº 42".
                    this.lblNumeroNota.Text = "Pedido Nº " + oPedidoAtual.IDNota.ToString();
                }
                // Runs for both branches, and only after oPedidoAtual is assigned, because
                // CarregaProdutos reads its Itens list.
                CarregaProdutos();
            }
            catch (Exception ex) {
                // The alert is not awaited, so the constructor returns at once. If
                // InitializeComponent itself threw, the control fields stay null for the page's
                // lifetime.
                DisplayAlert("Erro em PedidoTab", ex.Message, "OK");
            }
        }
        
        public void CarregaProdutos() {
            try {
                List<ValviLin.Regras.Produto> lstProdutos = new List<ValviLin.Regras.Produto>();
                ValviLin.Regras.ProdutoRegras regraProdutos = new ValviLin.Regras.ProdutoRegras();
                // The empty list created above is replaced immediately by the catalog returned
                // from GetListagem.
                lstProdutos = regraProdutos.GetListagem();
                // Seeding only an empty list leaves an existing order's items and entered
                // quantities untouched, and a second call on a new order adds no duplicates.
                // Example: with a 3-product catalog, a new order gets 3 zeroed items, while an
                // existing order with 2 items keeps its 2 rows and the catalog is ignored.
                if (oPedidoAtual.Itens.Count == 0) {
                    foreach (ValviLin.Regras.Produto it in lstProdutos) {
                        // Each seeded item takes the order's current IDNota, the product's ID,
                        // short description and unit, and the catalog price as PrecoVendaPadrao.
                        // Unitario starts at 0, not at the catalog price, so the row shows zero
                        // until the user types a price.
                        ValviLin.Regras.PedidoItens oItem = new ValviLin.Regras.PedidoItens {
                            IDNota = this.oPedidoAtual.IDNota,
                            IDProduto = it.IDProduto,
                            DescricaoProduto = it.DescricaoReduzida,
                            UnidadeMedidaProduto = it.UnidadeMedida,
                            PrecoVendaPadrao = it.Preco,
                            Quantidade = 0,
                            Quantidade_Saida = 0,
                            Quantidade_Troca = 0,
                            Unitario = 0,
                            TotalItem = 0,
                        };
                        this.oPedidoAtual.Itens.Add(oItem);
                    }
                }
                // The ListView uses the order's own list object, not a copy, so two-way bindings
                // in the rows edit the order's items in place.
                this.lstItens.ItemsSource = oPedidoAtual.Itens;
                FormataListaProdutos();
            }
            catch (Exception ex) {
                DisplayAlert("Erro em CarregaProdutos", ex.Message, "OK");
            }
        }
        
        public void FormataListaProdutos() {
            try {
                // The factory runs once per cell, so every row gets its own controls, and each
                // row's binding context is one PedidoItens item.
                this.lstItens.ItemTemplate = new DataTemplate(() => {
                    Label lblDescricao = new Label();
                    lblDescricao.SetBinding(Label.TextProperty, new Binding("DescricaoProduto"));
                    lblDescricao.FontAttributes = FontAttributes.Bold;
                    lblDescricao.FontSize = 20;
                    Label lblQtde_Saida = new Label { Text = "Qtde. Saída", FontAttributes = FontAttributes.Bold, FontSize = 16 };
                    Entry txtQtde_Saida = new Entry();
                    // The "d" format string is applied when the bound quantity is shown. Typed
                    // text flows back into Quantidade_Saida through the two-way binding.
                    txtQtde_Saida.SetBinding(Entry.TextProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay, stringFormat: "{0:d}"));
                    txtQtde_Saida.FontSize = 16;
                    txtQtde_Saida.Keyboard = Keyboard.Numeric;
                    Label lblQtde_Troca = new Label { Text = "Qtde. Troca", FontAttributes = FontAttributes.Bold, FontSize = 16 };
                    Entry txtQtde_Troca = new Entry();
                    txtQtde_Troca.SetBinding(Entry.TextProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay, stringFormat: "{0:d}"));
                    txtQtde_Troca.FontSize = 16;
                    txtQtde_Troca.Keyboard = Keyboard.Numeric;
                    Label lblUnitario = new Label { Text = "Preço Unitário", FontAttributes = FontAttributes.Bold, FontSize = 16 };
                    Entry txtUnitario = new Entry();
                    // This entry has no format string, so it shows Unitario with default
                    // conversion, while lblUnitario2 below shows the same value in currency
                    // format.
                    txtUnitario.SetBinding(Entry.TextProperty, new Binding("Unitario", BindingMode.TwoWay));
                    txtUnitario.FontSize = 16;
                    txtUnitario.Keyboard = Keyboard.Numeric;
                    Label lblQuantidade = new Label();
                    // Together with the next two labels this forms a line such as "Totais: 3 x
                    // 2.50 = 7.50" in the current culture's currency format. Nothing in this page
                    // computes Quantidade or TotalItem; the labels only show what the item holds.
                    // A Label never edits its text, so data only flows toward the view.
                    lblQuantidade.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, stringFormat: "Totais: {0:d}"));
                    lblQuantidade.FontAttributes = FontAttributes.Bold;
                    lblQuantidade.FontSize = 16;
                    Label lblUnitario2 = new Label();
                    lblUnitario2.SetBinding(Label.TextProperty, new Binding("Unitario", BindingMode.TwoWay, stringFormat: " x {0:c}"));
                    lblUnitario2.FontAttributes = FontAttributes.Bold;
                    lblUnitario2.FontSize = 16;
                    Label lblTotalItem = new Label();
                    lblTotalItem.SetBinding(Label.TextProperty, new Binding("TotalItem", BindingMode.TwoWay, stringFormat: " = {0:c}"));
                    lblTotalItem.FontAttributes = FontAttributes.Bold;
                    lblTotalItem.FontSize = 16;
                    // Each row stacks the description, then the totals line, then three
                    // side-by-side columns that each pair a caption with its entry: exit quantity,
                    // exchange quantity and unit price.
                    return new ViewCell {
                        View = new StackLayout {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new StackLayout {
                                    VerticalOptions = LayoutOptions.Center,
                                    Spacing = 0,
                                    Children = {
                                        lblDescricao,
                                        new StackLayout { 
                                            Orientation = StackOrientation.Horizontal,
                                            Children = {
                                                lblQuantidade,
                                                lblUnitario2,
                                                lblTotalItem
                                            }
                                        },
                                        new StackLayout { 
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children = {
                                                new StackLayout { 
                                                    Orientation = StackOrientation.Vertical,
                                                    Children = {
                                                        lblQtde_Saida,
                                                        txtQtde_Saida,
                                                    }
                                                },
                                                new StackLayout {
                                                    Orientation = StackOrientation.Vertical,
                                                    Children = {
                                                        lblQtde_Troca,
                                                        txtQtde_Troca,
                                                    }
                                                },
                                                new StackLayout {
                                                    Orientation = StackOrientation.Vertical,
                                                    Children = {
                                                        lblUnitario,
                                                        txtUnitario,
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };
                });
            }
            catch (Exception ex) {
                DisplayAlert("Erro em FormataListaProdutos", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Loads the layout into this page first, then fills each control field by looking up the
        /// element with the matching name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Teste_Tela_Pedido));
            this.Stack1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Stack1");
            this.lblNumeroNota = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblNumeroNota");
            this.pckCliente = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "pckCliente");
            this.txtContato = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtContato");
            this.pckFormaPagamento = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "pckFormaPagamento");
            this.txtParcelamento = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtParcelamento");
            this.txtDataEntrega = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker>(this, "txtDataEntrega");
            this.pckEntregador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "pckEntregador");
            this.txtInformacoesComplementares = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtInformacoesComplementares");
            this.Stack2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Stack2");
            this.lstItens = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstItens");
        }
    }
}
