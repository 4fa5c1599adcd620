/*
 * Runs a tabbed page for creating or editing one sales order: pick a client and payment terms on
 * one tab, then enter quantities and prices per product on another. The constructor fills the
 * client, payment and deliverer pickers, then either starts a blank Pedido or loads a stored one
 * into the controls. Picking a client rebuilds the item list with that client's prices, unless the
 * _Carregando flag is set during load. Saving runs ValidaDados, then MontaObjetoPedido, then
 * writes the order and its items through the Regras classes. It then rearranges the navigation
 * stack so that going back lands on a fresh ListagemPedidos page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValviLin.Regras;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class PedidoTab : TabbedPage
    {
        /// <summary>
        /// True only while the constructor loads an existing order, so that a client-picker change
        /// during that load cannot make CarregaProdutos clear and rebuild the stored items.
        /// </summary>
        bool _Carregando;

        /// <summary>
        /// Set from the constructor; on insert, Gravar uses it to decide whether pages beneath this
        /// one are removed before returning to the order list.
        /// </summary>
        bool ExistePaginaAnterior;
        Pedido oPedidoAtual;
        /// <summary>
        /// Client id passed in by the caller; -1 (the default) means none, and values above zero
        /// preselect that client and make Gravar remove one more page from the stack after an
        /// insert.
        /// </summary>
        long iIDClientePedido;
        /// <summary>
        /// Assigned inside the item template, so each newly created cell overwrites them; they end
        /// up holding the entries of the most recently built cell.
        /// </summary>
        Entry Quantidade_Saida, Quantidade_Troca;
        /// <summary>
        /// The save button; Gravar removes it while running and adds a new instance when done, so a
        /// second tap cannot start another save in the meantime.
        /// </summary>
        ToolbarItem cmdGravar;

        /// <summary>
        /// All three parameters are optional: oPedido null means a new order, and a non-null
        /// oPedido is edited in place and later written back by Gravar.
        /// </summary>
        public PedidoTab(bool PaginaAnterior = false, Pedido oPedido = null, long iIDCliente = -1)
        {
            try
            {
                // Added before InitializeComponent so the save button is on the toolbar even if a
                // later load step throws and only an alert is shown.
                cmdGravar = new ToolbarItem { Icon = "Salvar.png", Command = new Command(Gravar) };
                this.ToolbarItems.Add(cmdGravar);

                this.ExistePaginaAnterior = PaginaAnterior;
                this.iIDClientePedido = iIDCliente;
                // The pickers used below are created by the XAML, so the three loads that follow
                // must come after this call.
                InitializeComponent();
                // Clients, payment options and deliverers are loaded before any selection is made,
                // because the selection loops below iterate each picker's ItemsSource.
                CarregaClientes();
                CarregarFormaPagamento();
                CarregarEntregadores();

                if (oPedido == null)
                {
                    oPedidoAtual = new Pedido();
                    lblNumeroNota.Text = "Novo Pedido";
                    // A new order defaults to delivery on the next calendar day, which also passes
                    // the not-before-today check in ValidaDados.
                    txtDataEntrega.Date = DateTime.Now.AddDays(1);
                    // Stays disabled until the payment picker handler sees "À Prazo" selected.
                    txtParcelamento.IsEnabled = false;

                    if (iIDCliente > 0)
                    {
                        // Linear scan over the filtered client list; if no client has that
                        // ID_Pessoa, nothing is selected and the user must pick one.
                        foreach (clsDB_Cliente oCliente in pckCliente.ItemsSource)
                        {
                            if (oCliente.ID_Pessoa == this.iIDClientePedido)
                            {
                                pckCliente.SelectedItem = oCliente;
                            }
                        }
                    }
                }
                else
                {
                    // Must be set before CarregarDadosTela selects the client, so the resulting
                    // item rebuild is skipped and the saved items and quantities survive.
                    _Carregando = true;

                    oPedidoAtual = oPedido;

                    CarregarDadosTela();

                    lblNumeroNota.Text = "Pedido Nº " + oPedidoAtual.IDNota.ToString();

                    // A synchronized order opens read-only: disabling the whole page blocks every
                    // control, including the save button.
                    if (oPedido.Pedido_Sincronizado)
                    {
                        this.IsEnabled = false;
                    }

                    // Passing false keeps the loaded items; this only binds the list and applies
                    // the empty filter.
                    CarregaProdutos("", false);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em PedidoTab", ex.Message, "OK");
            }
            finally
            {
                // Runs on success and on failure, so later client changes by the user do rebuild
                // the item list.
                _Carregando = false;
            }
        }

        /// <summary>
        /// Copies the fields of oPedidoAtual into the controls; the client and deliverer are
        /// matched by id against the picker lists, so those lists must already be loaded.
        /// </summary>
        public void CarregarDadosTela()
        {
            try
            {
                foreach (clsDB_Cliente oCliente in pckCliente.ItemsSource)
                {
                    if (oCliente.ID_Pessoa == oPedidoAtual.IDClienteFornecedor)
                    {
                        pckCliente.SelectedItem = oCliente;
                    }
                }

                // DataEntrega is stored as a short-date string (MontaObjetoPedido writes it that
                // way), so this parse depends on the current culture matching the one that wrote
                // it.
                txtDataEntrega.Date = Convert.ToDateTime(oPedidoAtual.DataEntrega);
                txtInformacoesComplementares.Text = oPedidoAtual.InformacoesComplementares;

                // Cleared first so that an ID_Entregador of -1, or an id not in the list, leaves
                // the picker empty instead of keeping an earlier choice.
                this.pckEntregador.SelectedIndex = -1;
                foreach (Entregadores_Vendedores oEntregador in pckEntregador.ItemsSource)
                {
                    if (oEntregador.ID_Pessoa == oPedidoAtual.ID_Entregador)
                    {
                        pckEntregador.SelectedItem = oEntregador;
                    }
                }

                txtParcelamento.Text = oPedidoAtual.TextoParcelamento;
                txtContato.Text = oPedidoAtual.NomeContato;
                // Works because FormaPagamento holds one of the two literal strings listed by
                // CarregarFormaPagamento; any other text leaves the picker without a selection.
                pckFormaPagamento.SelectedItem = oPedidoAtual.FormaPagamento;
                swtFaturar.IsToggled = oPedidoAtual.FaturarPedido;
                swtBonificado.IsToggled = oPedidoAtual.PedidoBonificado;
                // Example: items with TotalItem 10.50 and 4.50 show as 15.00 in the current
                // culture's currency format; an order with no items shows zero.
                lblTotalNota.Text = String.Format("{0:c}", oPedidoAtual.Itens.Sum(f => f.TotalItem));
                txtQuantidade_Compras.Text = oPedidoAtual.Classificacao_Compra.ToString();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarDadosTela", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Fills the payment picker with exactly two literal options; ValidaDados,
        /// MontaObjetoPedido and the picker handlers compare against these same strings, so any
        /// change here must be made there too.
        /// </summary>
        void CarregarFormaPagamento()
        {
            try
            {
                List<string> Formas = new List<string>();

                string Forma;

                Forma = "À Prazo";
                Formas.Add(Forma);

                Forma = "À Vista";
                Formas.Add(Forma);

                pckFormaPagamento.ItemsSource = Formas;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregaFormaPagamento", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Fills the deliverer picker from the rules layer; no entry is preselected here.
        /// </summary>
        public void CarregarEntregadores()
        {
            try
            {
                List<Entregadores_Vendedores> oEntregadores = new List<Entregadores_Vendedores>();
                Entregadores_VendedoresRegras oDados = new Entregadores_VendedoresRegras();

                oEntregadores = oDados.GetListagem();

                pckEntregador.ItemsSource = oEntregadores;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregaEntregadores", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Builds the client picker from the app-wide client list, keeping only clients that have a
        /// Vinculo_Pessoas row for the current company. Example: with clients 7 and 9 and links
        /// only for (company 1, person 7), working under company 1 lists only client 7.
        /// </summary>
        public void CarregaClientes()
        {
            try
            {
                clsDB_ClienteRegras dados = new clsDB_ClienteRegras();
                Vinculo_Pessoas_Regras vinculos = new Vinculo_Pessoas_Regras();
                List<clsDB_Cliente> itens_listagem = new List<clsDB_Cliente>();
                List<clsDB_Cliente> clientes = new List<clsDB_Cliente>();
                List<Vinculo_Pessoas> v = new List<Vinculo_Pessoas>();
                Vinculo_Pessoas p = new Vinculo_Pessoas();

                clientes = Globais.ListagemClientesAPP;

                v = vinculos.GetListagemTotal();

                foreach (clsDB_Cliente oCliente in clientes)
                {
                    // Find returns the first matching link or null; only existence matters, so
                    // duplicate links do not add a client twice.
                    p = v.Find(f => f.ID_Empresa == Globais.ID_Empresa_Atual && f.ID_Pessoa == oCliente.ID_Pessoa);

                    if (p != null)
                    {
                        itens_listagem.Add(oCliente);
                    }
                }

                pckCliente.ItemsSource = itens_listagem;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregaClientes", ex.Message, "OK");
            }
        }

        /// <summary>
        /// With bLimpar_Itens true and no load in progress, clears the order's items and creates
        /// one zero-quantity item for each product allowed to this seller and company. In every
        /// case it stores the filter on the order, binds the list and reapplies the item template.
        /// </summary>
        public void CarregaProdutos(string sFiltro, bool bLimpar_Itens)
        {
            try
            {
                GrupoSubGrupos_Vendedor_Regras dadosGrupoSubGrupos_Vendedor = new GrupoSubGrupos_Vendedor_Regras();

                List<GrupoSubGrupos_Vendedor> oGrupoSubGrupos_Vendedor = new List<GrupoSubGrupos_Vendedor>();

                oGrupoSubGrupos_Vendedor = dadosGrupoSubGrupos_Vendedor.GetListagem(Globais.ID_Vendedor_Atual);

                ProdutoRegras dados = new ProdutoRegras();

                clsDB_Cliente oCliente;

                bool bAdicionaItem = false;

                // The selected client is read before any rebuild, because each new item's unit
                // price is looked up for this client.
                oCliente = (clsDB_Cliente)pckCliente.SelectedItem;

                if (bLimpar_Itens)
                {
                    // Skipped while the constructor loads an existing order, so a rebuild request
                    // at that point leaves the stored items alone.
                    if (!_Carregando)
                    {
                        oPedidoAtual.Itens.Clear();
                        oPedidoAtual.ItensFiltrados.Clear();

                        foreach (Produto oProduto in Globais.ListagemProdutos)
                        {
                            bAdicionaItem = true;

                            // An empty group list for the seller means no group restriction.
                            // Otherwise a product is kept only when its IDGrupo is among the
                            // seller's groups; for example, groups {3, 5} keep a group 5 product
                            // and drop a group 4 one.
                            if (oGrupoSubGrupos_Vendedor.Count > 0)
                            {
                                bAdicionaItem = (oGrupoSubGrupos_Vendedor.Where(c => c.ID_GrupoSubGrupo == oProduto.IDGrupo).FirstOrDefault() != null);
                            }

                            if (bAdicionaItem)
                            {
                                // Same idea for brands: if the current company has any brand rows,
                                // only products whose IDMarca appears among them stay; a company
                                // with no brand rows accepts every brand.
                                if (Globais.ListagemMarcas_Empresas_App.FindAll(m => m.ID_Empresa == Globais.ID_Empresa_Atual).Count > 0)
                                {
                                    bAdicionaItem = (Globais.ListagemMarcas_Empresas_App.Where(m => m.ID_Empresa == Globais.ID_Empresa_Atual && m.ID_Marca == oProduto.IDMarca).FirstOrDefault() != null);
                                }
                            }

                            if (bAdicionaItem)
                            {
                                // Each product starts with every quantity and the total at zero,
                                // so a rebuild discards anything the user had typed; the unit
                                // price comes from the client, company and product price chain in
                                // Consulta_Preco_Produto.
                                PedidoItens oPedidoItens = new PedidoItens()
                                {
                                    IDNota = this.oPedidoAtual.IDNota,
                                    IDProduto = oProduto.IDProduto,
                                    DescricaoProduto = oProduto.DescricaoReduzida,
                                    UnidadeMedidaProduto = oProduto.UnidadeMedida,
                                    PrecoVendaPadrao = oProduto.Preco,
                                    Quantidade = 0,
                                    Quantidade_Saida = 0,
                                    Quantidade_Troca = 0,
                                    Unitario = Consulta_Preco_Produto(oCliente.ID_Pessoa, oProduto.IDProduto, oProduto.Preco),
                                    TotalItem = 0,
                                    CodigoProduto = oProduto.CodigoInterno
                                };

                                oPedidoAtual.Itens.Add(oPedidoItens);
                            }
                        }
                    }
                }

                // Only the filter text is stored here; the list is bound to ItensFiltrados rather
                // than Itens.
                oPedidoAtual.FiltroAtual = sFiltro;

                // Rebinding on every call refreshes the list after a rebuild; the template is then
                // set again by FormataListaProdutos.
                lstItens.ItemsSource = this.oPedidoAtual.ItensFiltrados;

                FormataListaProdutos();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregaProdutos", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Sets a code-built cell template for the item list. Each cell shows code and description,
        /// total quantity times unit price equals line total, and a row each for outgoing and
        /// exchange quantity with an entry and a stepper.
        /// </summary>
        public void FormataListaProdutos()
        {
            try
            {

                // Template & Binding da Grade do Pedido
                lstItens.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblCodigoProduto = new Label { };
                    // The format string wraps the code in parentheses with a trailing space; for
                    // example, code 42 shows as "(42) " before the description.
                    lblCodigoProduto.SetBinding(Label.TextProperty, new Binding("CodigoProduto", BindingMode.OneWay, null, null, "({0:d}) "));
                    lblCodigoProduto.FontAttributes = FontAttributes.Bold;
                    lblCodigoProduto.FontSize = 20;

                    Label lblDescricaoProduto = new Label { };
                    lblDescricaoProduto.SetBinding(Label.TextProperty, new Binding("DescricaoProduto"));
                    lblDescricaoProduto.FontAttributes = FontAttributes.Bold;
                    lblDescricaoProduto.FontSize = 20;

                    Label lblSaida = new Label { Text = "Qtde. Saída", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 16 };
                    // Both this entry and stepperSaida bind two-way to the same Quantidade_Saida
                    // property, so typing or stepping writes to the same item value.
                    this.Quantidade_Saida = new Entry { FontSize = 16, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, Keyboard = Keyboard.Numeric };
                    this.Quantidade_Saida.SetBinding(Entry.TextProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay));

                    Label lblTroca = new Label { Text = "Qtde. Troca", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 16 };
                    this.Quantidade_Troca = new Entry { FontSize = 16, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, Keyboard = Keyboard.Numeric };
                    this.Quantidade_Troca.SetBinding(Entry.TextProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay));

                    Entry txtUnitario = new Entry { FontAttributes = FontAttributes.Bold, FontSize = 18, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Keyboard = Keyboard.Numeric };
                    txtUnitario.SetBinding(Entry.TextProperty, new Binding("Unitario", BindingMode.TwoWay));
                    // The product id is bound as placeholder text with a transparent colour, so it
                    // rides along with each row's price entry without being visible.
                    txtUnitario.SetBinding(Entry.PlaceholderProperty, new Binding("IDProduto", BindingMode.OneWay));
                    txtUnitario.PlaceholderColor = Color.Transparent;

                    Label txtTotal = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
                    // Quantidade is shown with two decimals by the "f" format; for example, 3
                    // shows as "Totais: 3.00 x R$ " in a culture that uses a dot, with the price
                    // entry following it on the same row.
                    txtTotal.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, null, null, "Totais: {0:f} x R$ "));

                    Label txtValor = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                    txtValor.SetBinding(Label.TextProperty, new Binding("TotalItem", BindingMode.TwoWay, null, null, " = {0:c}"));

                    // Minimum 0 keeps stepped quantities from going negative, and each step
                    // changes the bound value by 1; typed values in the entry are not limited by
                    // these bounds.
                    Stepper stepperSaida = new Stepper { Minimum = 0, Maximum = 1000000000, Increment = 1, HorizontalOptions = LayoutOptions.End };
                    stepperSaida.SetBinding(Stepper.ValueProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay));

                    Stepper stepperTroca = new Stepper { Minimum = 0, Maximum = 1000000000, Increment = 1, HorizontalOptions = LayoutOptions.End };
                    stepperTroca.SetBinding(Stepper.ValueProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay));

                    Grid gridSaida = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            {lblSaida,0,0 },
                            {this.Quantidade_Saida,1,0}                            
                        }
                    };

                    Grid gridTroca = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            {lblTroca,0,0 },
                            {this.Quantidade_Troca,1,0}                            
                        }
                    };

                    var viewcell = new ViewCell();

                    viewcell.View = new StackLayout
                    {
                        Padding = new Thickness(0, 15, 0, 0),
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new StackLayout
                            {
                                VerticalOptions = LayoutOptions.Center,
                                Spacing = 0,
                                 Children =
                                {
                                    new StackLayout
                                    {
                                       Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions =LayoutOptions.FillAndExpand,
                                        Children =
                                        {
                                            lblCodigoProduto,
                                            lblDescricaoProduto
                                        }
                                    },

                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children =
                                            {
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Children =
                                                    {
                                                        txtTotal,
                                                        txtUnitario,
                                                        txtValor
                                                    }
                                                }
                                            }
                                    },

                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children =
                                            {                                                
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Children =
                                                    {
                                                        gridSaida,
                                                        stepperSaida
                                                    }
                                                }
                                            }
                                    },

                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children =
                                            {
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Children =
                                                    {
                                                        gridTroca,
                                                        stepperTroca
                                                    }
                                                }
                                            }
                                    }
                                }
                            }
                        }
                    };

                    return viewcell;
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em FormataListaProdutos", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, showing one message and
        /// returning false; true means every check passed. An exception shows its message and also
        /// yields false.
        /// </summary>
        public bool ValidaDados()
        {
            bool bRetorno = false;

            try
            {
                // DisplayAlert is not awaited here, so the method returns false at once while the
                // message is still on screen; Gravar then simply skips saving.
                if (pckCliente.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o Cliente do Pedido.", "OK");
                    return bRetorno;
                }

                if (pckFormaPagamento.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha a Forma de Pagamento do Pedido", "OK");
                    return bRetorno;
                }

                if (!String.IsNullOrEmpty(txtParcelamento.Text))
                {
                    char[] charSeparators = new char[] { ' ' };

                    // Split on single spaces; every piece must pass Globais.IsNumeric. For
                    // example, "30 60 90" gives three pieces and passes, while "30/60" gives one
                    // non-numeric piece and fails.
                    foreach (string str in txtParcelamento.Text.Split(charSeparators))
                    {
                        if (!Globais.IsNumeric(str))
                        {
                            DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                            return bRetorno;
                        }
                    }
                }

                // The term list was only checked for format above; this check makes it required
                // when the option is "À Prazo", so "À Vista" may leave it empty.
                if ((pckFormaPagamento.SelectedItem.ToString() == "À Prazo") && (String.IsNullOrEmpty(txtParcelamento.Text)))
                {
                    DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                    return bRetorno;
                }

                // A dot in the purchase-class text is rejected before the items are looked at,
                // because MontaObjetoPedido converts this text with Convert.ToInt64.
                if (!String.IsNullOrEmpty(txtQuantidade_Compras.Text) && txtQuantidade_Compras.Text.Contains("."))
                {
                    DisplayAlert("BrivobexPedidos", "Informe corretamente a classificação da compra deste cliente.", "OK");
                    return bRetorno;
                }

                // Each item must have outgoing quantity at least equal to exchange quantity; for
                // example, 5 out and 2 exchanged passes, while 1 out and 3 exchanged stops the
                // save and names the item.
                foreach (PedidoItens oItem in oPedidoAtual.Itens)
                {
                    if (oItem.Quantidade_Saida < oItem.Quantidade_Troca)
                    {
                        DisplayAlert("BrivobexPedidos", "A quantidade de sáida do item '" + oItem.DescricaoProduto + "' não pode ser menor que a quantidade de troca do mesmo.", "OK");
                        return bRetorno;
                    }

                    // The minimum-price check runs only for items with a positive Quantidade, so
                    // rows left at zero never block a save regardless of their unit price.
                    if (oItem.Quantidade > 0)
                    {
                        if (!Valida_Preco_Produto(oItem.IDProduto, oItem.Unitario))
                        {
                            DisplayAlert("BrivobexPedidos", "O valor unitário do item '" + oItem.DescricaoProduto + "' está abaixo do Preço Mínimo Permitido.", "OK");
                            return bRetorno;
                        }
                    }
                }

                // Sums TotalItem over every item, listed or not; an order whose lines all total 0
                // is rejected.
                if (oPedidoAtual.Itens.Sum(itens => itens.TotalItem) == 0)
                {
                    DisplayAlert("BrivobexPedidos", "O valor total do pedido deve ser maior que zero.", "OK");
                    return bRetorno;
                }

                if (String.IsNullOrEmpty(txtQuantidade_Compras.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Informe a classificação da compra deste cliente.", "OK");
                    return bRetorno;
                }
                else
                {
                    if (txtQuantidade_Compras.Text.Contains("."))
                    {
                        DisplayAlert("BrivobexPedidos", "Informe corretamente a classificação da compra deste cliente.", "OK");
                        return bRetorno;
                    }
                }

                // The DatePicker date is at midnight and is compared with today's date, so today
                // or later passes.
                if (DateTime.Compare(txtDataEntrega.Date, DateTime.Today) < 0)
                {
                    DisplayAlert("BrivobexPedidos", "A Data de Entrega não pode ser anterior a Data Atual.", "OK");
                    return bRetorno;
                }

                // Reached only after every check above passed; the catch below leaves the result
                // false.
                bRetorno = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ValidaDados", ex.Message, "OK");
            }

            return bRetorno;
        }

        /// <summary>
        /// Writes the screen values into the given Pedido and returns true, or shows the exception
        /// and returns false. Gravar passes oPedidoAtual itself by ref, so these assignments change
        /// the current order object directly, and the oPedidoAtual reads below see the same
        /// instance.
        /// </summary>
        public bool MontaObjetoPedido(ref Pedido pedido)
        {
            bool bRetorno = false;

            clsDB_Cliente cliente = (clsDB_Cliente)pckCliente.SelectedItem;
            Entregadores_Vendedores entregador = (Entregadores_Vendedores)pckEntregador.SelectedItem;
            object formapagto = pckFormaPagamento.SelectedItem;
            PedidosApp_ERP_Regras dadosPedidoERP = new PedidosApp_ERP_Regras();
            PedidoRegras dadosRegras = new PedidoRegras();

            try
            {
                // cliente and formapagto are non-null here in the Gravar path because ValidaDados
                // already required both pickers to have a selection.
                pedido.IDClienteFornecedor = cliente.ID_Pessoa;
                pedido.ID_Vendedor = Globais.ID_Vendedor_Atual;
                // Stored as a short-date string in the current culture; CarregarDadosTela parses
                // it back the same way.
                pedido.DataEntrega = txtDataEntrega.Date.ToShortDateString();
                pedido.InformacoesComplementares = txtInformacoesComplementares.Text;
                // -1 marks an order with no deliverer selected.
                pedido.ID_Entregador = (entregador == null ? -1 : entregador.ID_Pessoa);
                pedido.TextoParcelamento = txtParcelamento.Text;
                pedido.NomeContato = txtContato.Text;
                pedido.Avista = (formapagto.ToString() == "À Vista");
                pedido.PedidoExcluido = false;
                // The order total is recomputed from the item totals at save time rather than read
                // from the label on the order tab.
                pedido.ValorTotalNota = oPedidoAtual.Itens.Sum(f => f.TotalItem);
                pedido.FaturarPedido = swtFaturar.IsToggled;
                pedido.PedidoBonificado = swtBonificado.IsToggled;

                // Emission date and company are set only for a new order (IDNota not above zero);
                // the round trip through a short-date string drops the time of day, keeping
                // midnight of today.
                if (oPedidoAtual.IDNota <= 0)
                {
                    pedido.DataEmissao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                    pedido.IDEmpresa = Globais.ID_Empresa_Atual;
                }

                // An existing order keeps its Chave_APP; a new one gets a fresh value from
                // PedidoRegras.GeraID_Randomico.
                if (oPedidoAtual.IDNota > 0)
                {
                    pedido.Chave_APP = oPedidoAtual.Chave_APP;
                }
                else
                {
                    pedido.Chave_APP = dadosRegras.GeraID_Randomico();
                }

                // Empty text becomes 0; text that is not a whole number makes Convert.ToInt64
                // throw, which the catch turns into an alert and a false result.
                pedido.Classificacao_Compra = (String.IsNullOrEmpty(txtQuantidade_Compras.Text) ? 0 : Convert.ToInt64(txtQuantidade_Compras.Text));

                bRetorno = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em MontaObjetoPedido", ex.Message, "OK");
            }

            return bRetorno;
        }

        /// <summary>
        /// Enables the installment-term entry only for "À Prazo"; no selection or "À Vista"
        /// disables it, and any other text leaves its state unchanged. The entry's text is not
        /// cleared when it is disabled.
        /// </summary>
        public void PckFormaPagamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (pckFormaPagamento.SelectedItem == null)
                {
                    txtParcelamento.IsEnabled = false;
                }
                else if (pckFormaPagamento.SelectedItem.ToString() == "À Vista")
                {
                    txtParcelamento.IsEnabled = false;
                }
                else if (pckFormaPagamento.SelectedItem.ToString() == "À Prazo")
                {
                    txtParcelamento.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em PckFormaPagamento_SelectedIndexChanged", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Saves the order: validate, copy the form into oPedidoAtual, update or insert the order
        /// and its items, show a success alert, then reshape the navigation stack and pop back.
        /// Being async void, it cannot be awaited, and errors reach the user only through the catch
        /// alert.
        /// </summary>
        async void Gravar()
        {            
            try
            {
                // Removing the button first stops repeated taps from starting overlapping saves
                // while the awaited alerts and navigation run.
                this.ToolbarItems.Remove(cmdGravar);

                if (ValidaDados())
                {
                    PedidoRegras dados = new PedidoRegras();
                    PedidoItensRegras dadositens = new PedidoItensRegras();
                    Forma_Pagto_Cliente oForma_Pagto_Cliente = new Forma_Pagto_Cliente();
                    Forma_Pagto_ClienteRegras dadosForma_Pagto_Cliente = new Forma_Pagto_ClienteRegras();

                    // If building the order fails, nothing is written and the button is simply
                    // restored in finally.
                    if (MontaObjetoPedido(ref oPedidoAtual))
                    {
                        // Código quando for Alteração
                        if (oPedidoAtual.IDNota > 0)
                        {
                            // An IDNota above zero means an edit: the order row is updated first,
                            // then its items are reconciled against what is stored.
                            dados.Atualizar(oPedidoAtual);

                            // Stored items no longer in the order, as when a new client rebuilt
                            // the list, are deleted first.
                            foreach (PedidoItens antigo in dadositens.GetListagem(oPedidoAtual.IDNota))
                            {
                                // Matching is by item ID; items created by a client-change rebuild
                                // have no stored ID yet, so every old stored item is deleted in
                                // that case and the new ones are inserted below.
                                if (!oPedidoAtual.Itens.Exists(i => i.ID == antigo.ID))
                                    dadositens.Deletar(antigo);
                            }

                            foreach (PedidoItens itens in oPedidoAtual.Itens)
                            {
                                // Items with a positive ID already exist and are updated; the rest
                                // are inserted after taking the order's IDNota.
                                if (itens.ID > 0)
                                {
                                    dadositens.Atualizar(itens);
                                }
                                else
                                {
                                    itens.IDNota = oPedidoAtual.IDNota;
                                    dadositens.Inserir(itens);
                                }
                            }

                            await DisplayAlert("Sucesso", "Registro Alterado com Sucesso.", "OK");

                            // Removes the two pages just below this one and puts a new list page
                            // under it before popping. Example: stack [Start, List, Detail,
                            // ThisTab] becomes [Start, Detail, ThisTab], then [Start, ThisTab],
                            // then [Start, ListagemPedidos, ThisTab], and the pop leaves [Start,
                            // ListagemPedidos]. With fewer than three pages the indexing throws
                            // after the data has already been saved.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            Navigation.InsertPageBefore(new ListagemPedidos(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);

                            await Navigation.PopAsync();
                        }

                        // Código quando for Inclusão
                        else
                        {
                            // A newly inserted order starts as not synchronized, so it can still
                            // be edited later (the constructor locks only synchronized orders).
                            oPedidoAtual.Pedido_Sincronizado = false;

                            // Each item then copies oPedidoAtual.IDNota as it stands after this
                            // insert.
                            dados.Inserir(oPedidoAtual);

                            foreach (PedidoItens itens in oPedidoAtual.Itens)
                            {
                                itens.IDNota = oPedidoAtual.IDNota;
                                dadositens.Inserir(itens);
                            }

                            oForma_Pagto_Cliente = new Forma_Pagto_Cliente();
                            oForma_Pagto_Cliente.ID_Cliente = oPedidoAtual.IDClienteFornecedor;
                            oForma_Pagto_Cliente.Avista = oPedidoAtual.Avista;
                            oForma_Pagto_Cliente.TextoParcelamento = oPedidoAtual.TextoParcelamento;
                            oForma_Pagto_Cliente.Faturar = oPedidoAtual.FaturarPedido;

                            // Saves the client's payment choice (cash or term, installment text,
                            // invoicing flag) for reuse: inserted on first use, otherwise
                            // overwritten. PckCliente_SelectedIndexChanged reads it back to
                            // prefill new orders.
                            if (dadosForma_Pagto_Cliente.GetObjeto(oPedidoAtual.IDClienteFornecedor) == null)
                            {
                                dadosForma_Pagto_Cliente.Inserir(oForma_Pagto_Cliente);
                            }
                            else
                            {
                                dadosForma_Pagto_Cliente.Atualizar(oForma_Pagto_Cliente);
                            }

                            await DisplayAlert("Sucesso", "Registro Incluído com Sucesso.", "OK");

                            // Without a previous page only the list page is inserted. Example with
                            // a client id: stack [Start, Client, Picker, ThisTab] loses Client and
                            // then Picker, leaving [Start, ThisTab]; without a client id only the
                            // page directly below this one is removed.
                            if (ExistePaginaAnterior)
                            {
                                if (this.iIDClientePedido > 0)
                                {
                                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
                                }

                                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            }

                            // The fresh list page goes directly under this page, so the pop below
                            // lands on it and it shows the newly saved order.
                            Navigation.InsertPageBefore(new ListagemPedidos(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);

                            await Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Gravar]", ex.Message, "OK");
            }
            finally
            {
                // A new ToolbarItem is created and added whether the save succeeded, failed
                // validation or threw.
                cmdGravar = new ToolbarItem { Icon = "Salvar.png", Command = new Command(Gravar) };
                this.ToolbarItems.Add(cmdGravar);
            }
        }

        /// <summary>
        /// Applies the search box text as the product filter without rebuilding items, so
        /// quantities already entered are kept; an empty box passes "".
        /// </summary>
        public void cmdPesquisar_Click(object sender, EventArgs e)
        {
            string sFiltro = "";

            try
            {
                if (!String.IsNullOrEmpty(txtFiltro.Text))
                {
                    sFiltro = txtFiltro.Text;
                }

                CarregaProdutos(sFiltro, false);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em cmdPesquisar_Click", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reacts to tab switches: returning to the order tab refreshes the total, and opening the
        /// items tab without a chosen client shows a message and switches back.
        /// </summary>
        async void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            string vTotalPedido = "";

            try
            {
                // The total label is recalculated here because item quantities and prices change
                // on the other tab without updating it.
                if (CurrentPage == PagePedido)
                {
                    vTotalPedido = String.Format("{0:c}", oPedidoAtual.Itens.Sum(f => f.TotalItem));
                    this.lblTotalNota.Text = vTotalPedido;
                }
                else if (CurrentPage == PageItens)
                {
                    // Items and their prices depend on the selected client, so the items tab is
                    // refused until one is chosen.
                    if (pckCliente.SelectedItem == null)
                    {
                        await DisplayAlert("BrivobexPedidos", "Para liberar a aba de Itens, é necessário selecionar o cliente.", "OK");
                        this.CurrentPage = PagePedido;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em TabbedPage_CurrentPageChanged", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns a unit price in priority order: the client's own price for the product, then the
        /// company's default price table, then the product's base price vUnitario. A price of 0
        /// counts as not found. Example: no client row, company table price 12.00 and base 10.00
        /// gives 12.00; with neither table row it gives 10.00.
        /// </summary>
        double Consulta_Preco_Produto(long idCliente, long idProduto, double vUnitario)
        {
            Tabela_Preco_Cliente encontradoPrecoCliente = new Tabela_Preco_Cliente();
            Tabela_Preco_Cliente_Regras dados = new Tabela_Preco_Cliente_Regras();
            Tabela_Preco encontradoPrecoTabelaEmpresa = new Tabela_Preco();

            double vPreco = 0;

            try
            {
                // A client id of zero or below skips the client table entirely and goes straight
                // to the company table.
                if (idCliente > 0)
                {
                    encontradoPrecoCliente = Globais.ListagemTabelaPreco_Clientes.Find(c => c.IDCliente == idCliente && c.IDProduto == idProduto);
                }
                else
                {
                    encontradoPrecoCliente = null;
                }

                if (encontradoPrecoCliente != null)
                {
                    vPreco = encontradoPrecoCliente.Preco;
                }

                // The company table is consulted only when no positive client price was found and
                // the company has a default table id above zero.
                if (vPreco == 0 && Globais.Empresa_Atual.ID_Tabela_Precos_Padrao > 0)
                {
                    encontradoPrecoTabelaEmpresa = Globais.ListagemTabelaPreco_Empresas.Find(c => c.ID_Tabela_Precos == Globais.Empresa_Atual.ID_Tabela_Precos_Padrao && c.IDProduto == idProduto);

                    if (encontradoPrecoTabelaEmpresa != null)
                    {
                        vPreco = encontradoPrecoTabelaEmpresa.Preco;
                    }
                }

                // Final fallback, so the result is 0 only if the product's own base price is 0 or
                // an exception occurred before this point.
                if (vPreco == 0)
                {
                    vPreco = vUnitario;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Consulta_Preco_Produto", ex.Message, "OK");
            }

            return vPreco;
        }

        /// <summary>
        /// When a client is picked on a new order, prefills the payment fields from that client's
        /// saved preference or resets them. For any order it then clears the search box and asks
        /// CarregaProdutos to rebuild every item with this client's prices.
        /// </summary>
        public void PckCliente_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Forma_Pagto_Cliente oForma_Pagto_Cliente = new Forma_Pagto_Cliente();
                Forma_Pagto_ClienteRegras dadosForma_Pagto_Cliente = new Forma_Pagto_ClienteRegras();
                clsDB_Cliente oCliente = (clsDB_Cliente)pckCliente.SelectedItem;

                // The label text is how a new order is recognised; edited orders keep their own
                // payment fields and skip this prefill.
                if (oPedidoAtual == null || lblNumeroNota.Text == "Novo Pedido")
                {
                    if (oCliente != null)
                    {
                        oForma_Pagto_Cliente = dadosForma_Pagto_Cliente.GetObjeto(oCliente.ID_Pessoa);

                        if (oForma_Pagto_Cliente != null)
                        {
                            pckFormaPagamento.SelectedItem = oForma_Pagto_Cliente.Avista ? "À Vista" : "À Prazo";
                            txtParcelamento.Text = oForma_Pagto_Cliente.TextoParcelamento;
                            swtFaturar.IsToggled = oForma_Pagto_Cliente.Faturar;
                        }
                        else
                        {
                            // Reloading the two options resets the payment picker for a client
                            // with no saved preference, with invoicing switched on by default.
                            CarregarFormaPagamento();
                            txtParcelamento.Text = "";
                            swtFaturar.IsToggled = true;
                        }
                    }
                }

                txtFiltro.Text = "";
                // For an edited order this discards the stored items and their quantities unless
                // _Carregando is set, which is the case only during the constructor's load.
                CarregaProdutos("", true);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em PckCliente_SelectedIndexChanged", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns false only when a positive minimum price applies and the given price is below
        /// it. The client's minimum for the product is used when present and non-zero, otherwise
        /// the current company's default table. Example: minimum 5.00 rejects 4.50 and accepts
        /// 5.00; a minimum of 0 or no table row accepts any price.
        /// </summary>
        public bool Valida_Preco_Produto(long idProduto, double vPreco_Produto)
        {
            Tabela_Preco_Cliente oPrecoCliente = new Tabela_Preco_Cliente();
            Tabela_Preco oTabelaEmpresa = new Tabela_Preco();
            Regras.Empresa oEmpresa = new Regras.Empresa();
            EmpresaRegras dadosEmpresa = new EmpresaRegras();
            // -1 is used when no client is selected, so no client price row will match and the
            // company table decides.
            long idCliente = pckCliente.SelectedItem == null ? -1 : ((clsDB_Cliente)pckCliente.SelectedItem).ID_Pessoa;
            double vPreco_Minimo_Permitido = 0,
                    vPreco = 0;
            bool bRetorno = false;

            try
            {
                oPrecoCliente = Globais.ListagemTabelaPreco_Clientes.Find(p => p.IDCliente == idCliente && p.IDProduto == idProduto);

                // A client row with a zero minimum counts as having no minimum and falls through
                // to the company table.
                if (oPrecoCliente == null || oPrecoCliente.Preco_Minimo_Permitido == 0)
                {
                    oEmpresa = Globais.ListagemEmpresas.Find(f => f.ID_Pessoa == Globais.ID_Empresa_Atual);

                    oTabelaEmpresa = Globais.ListagemTabelaPreco_Empresas.Find(p => p.ID_Tabela_Precos == oEmpresa.ID_Tabela_Precos_Padrao && p.IDProduto == idProduto);

                    if (oTabelaEmpresa != null)
                    {
                        vPreco_Minimo_Permitido = oTabelaEmpresa.Preco_Minimo_Permitido;
                        vPreco = oTabelaEmpresa.Preco;
                    }
                }
                else
                {
                    vPreco_Minimo_Permitido = oPrecoCliente.Preco_Minimo_Permitido;
                    vPreco = oPrecoCliente.Preco;
                }

                // The price found alongside the minimum is not part of the comparison; only the
                // minimum matters.
                if (vPreco_Minimo_Permitido > 0)
                {
                    if (vPreco_Produto < vPreco_Minimo_Permitido)
                    {
                        return bRetorno = false;
                    }
                }

                return bRetorno = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Valida_Preco_Produto]", ex.Message, "OK");

                return bRetorno;
            }
            finally
            {
                oPrecoCliente = null;
                oTabelaEmpresa = null;
                oEmpresa = null;
            }
        }

        /// <summary>
        /// Mirrors the purchase-class stepper into the text box as a whole number with no decimals
        /// ("{0:F0}"), so a value set through the stepper never contains the dot that ValidaDados
        /// rejects.
        /// </summary>
        void stpQuantidade_Compras_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                this.txtQuantidade_Compras.Text = String.Format("{0:F0}", e.NewValue);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em stpQuantidade_Compras_ValueChanged", ex.Message, "OK");
            }
        }
    }
}
