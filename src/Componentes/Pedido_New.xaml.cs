/*
 * Builds a tabbed order-entry page that either creates a new order or edits an existing one. The
 * user picks a client on the client tab, searches products on the search tab, edits quantities and
 * prices on the items tab, and sets payment, delivery and billing on the order tab. Everything
 * works on one order object, oPedidoAtual, whose item list feeds the item list, the totals,
 * validation and saving. The chosen client ID gates the order, search and items tabs, and product
 * prices are looked up for that client. Saving runs ValidaDados, then MontaObjetoPedido into that
 * same object, then writes the order and its items and rearranges the navigation stack so that
 * popping lands on a fresh order listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using ValviLin.Regras;

namespace ValviLin.Componentes
{
	public partial class Pedido_New : TabbedPage
	{
		bool _Carregando = false;
		/// <summary>
		/// The order being built or edited. Its Itens list is the only place items live until
		/// Gravar writes them, and MontaObjetoPedido fills this same object through its ref
		/// parameter.
		/// </summary>
		clsDB_Pedido oPedidoAtual;
		/// <summary>
		/// Chosen client's ID. Zero, the field default, or any negative value means no client yet,
		/// which blocks the order, search and items tabs and makes ValidaDados fail.
		/// </summary>
		Int64 ID_Cliente_Selecionado;
		/// <summary>
		/// Client ID passed by the caller, -1 by default. When a new order is saved, a positive
		/// value makes Gravar remove one extra page from the navigation stack.
		/// </summary>
		Int64 ID_Cliente_Recebido;
		/// <summary>
		/// Save button. Gravar takes it off the toolbar while it runs and adds a new one in its
		/// finally block, so it cannot be tapped again during a save.
		/// </summary>
		ToolbarItem cmdGravar;
		/// <summary>
		/// Tells Gravar, after a new order is saved, that the page directly below this one should
		/// be removed from the stack.
		/// </summary>
		bool ExistePaginaAnterior;

		/// <summary>
		/// The pickers are filled before any order data is loaded, because CarregarDadosTela looks
		/// up the delivery person inside pckEntregador.ItemsSource. With no order passed in, a
		/// blank order is created and a positive client ID preselects that client. With an existing
		/// order, its fields are copied into the controls. Errors raise an alert instead of
		/// escaping the constructor.
		/// </summary>
		public Pedido_New(bool _bPaginaAnterior = false, clsDB_Pedido _oPedido = null, Int64 _iID_Cliente = -1)
		{			
			try
			{		
				cmdGravar = new ToolbarItem
				{
					Icon = "Salvar.png",
					Command = new Command(this.Gravar)
				};
				ToolbarItems.Add(cmdGravar);

				ExistePaginaAnterior = _bPaginaAnterior;
				ID_Cliente_Recebido = _iID_Cliente;

				InitializeComponent();

				// Must come before CarregarDadosTela, which iterates the delivery person list that
				// CarregarEntregadores assigns.
				CarregarFormaPagamento();
				CarregarEntregadores();

				if (_oPedido == null)
				{
					oPedidoAtual = new clsDB_Pedido();
					lblNumeroNota.Text = "Novo Pedido";
					// Tomorrow by default, which passes the not-before-today check in ValidaDados.
					txtDataEntrega.Date = DateTime.Now.AddDays(1);
					// The installment field stays disabled until "À Prazo" is chosen;
					// pckFormaPagamento_SelectedIndexChanged toggles it.
					txtParcelamento.IsEnabled = false;
					if (_iID_Cliente > 0)
					{
						// Find returns null when the ID is not in the cached client list; the
						// client fields then stay blank and no tab change is made.
						clsDB_Cliente oCliente = Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == _iID_Cliente);
						if (oCliente != null)
						{
							ID_Cliente_Selecionado = oCliente.ID_Pessoa;
							txtCliente.Text = oCliente.RazaoSocial;
							// The order-tab guard in tabPedido_New_CurrentPageChanged needs a
							// client ID above zero, so the ID is set on the line above before the
							// tab switches.
							this.CurrentPage = PagePedido;
						}
					}
				}
				else
				{
					_Carregando = true;
					oPedidoAtual = _oPedido;
					CarregarDadosTela();
					// The title shows the stored order number instead of "Novo Pedido".
					lblNumeroNota.Text = "Pedido Nº " + oPedidoAtual.IDNota.ToString();
					if (_oPedido.Pedido_Sincronizado)
					{
						// A synchronized order is shown with the page disabled, so its inputs
						// cannot be edited.
						this.IsEnabled = false;
					}
				}							
			}
			catch (Exception ex)
			{
				// The alert is not awaited because a constructor cannot await.
				DisplayAlert("Erro em [Pedido_New]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Guards tab changes: the order, search and items tabs all require a chosen client.
		/// Without one, the user is warned and sent back to the client tab. Whenever the order tab
		/// is shown, the total is recomputed from the items, so edits made on the items tab appear
		/// there.
		/// </summary>
		private void tabPedido_New_CurrentPageChanged(object sender, EventArgs e)
		{
			string Valor = "";
			try
			{
				if (this.CurrentPage == PagePedido)
				{
					if (ID_Cliente_Selecionado <= 0)
					{
						DisplayAlert("BrivobexPedidos", "Informe o Cliente antes de preencher o Pedido.", "OK");
						// Setting CurrentPage raises this handler again for the client tab, which
						// matches none of the branches and so ends there.
						this.CurrentPage = PageCliente;
					}
					else
					{
						// An empty item list sums to 0. The {0:c} format uses the current
						// culture's currency symbol.
						Valor = string.Format("{0:c}", oPedidoAtual.Itens.Sum(f => f.TotalItem));
						lblTotalNota.Text = Valor;
					}
				}

				else if (this.CurrentPage == PageBusca)
				{
					if (ID_Cliente_Selecionado <= 0)
					{
						DisplayAlert("BrivobexPedidos", "Informe o Cliente antes de pesquisar os Itens.", "OK");
						this.CurrentPage = PageCliente;
					}
				}
				else if (this.CurrentPage == PageItens)
				{
					if (ID_Cliente_Selecionado <= 0)
					{
						DisplayAlert("BrivobexPedidos", "Informe o Cliente antes de visualizar os Itens.", "OK");
						this.CurrentPage = PageCliente;
					}
				}
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [tabPedido_New_CurrentPageChanged]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// The search button reruns the whole client filter, using the current text and the overdue
		/// switch together.
		/// </summary>
		void txtPesquisa_SearchButtonPressed(object sender, EventArgs e)
		{
			try
			{
				Carregar_Clientes();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [txtPesquisa_SearchButtonPressed]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Toggling the overdue switch reruns the same filter, so the list changes at once without
		/// a new search.
		/// </summary>
		void optClientes_Acima_do_Ciclo_de_Compras_Toggled(object sender, ToggledEventArgs e)
		{
			try
			{
				Carregar_Clientes();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [optClientes_Acima_do_Ciclo_de_Compras_Toggled]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Builds the client list in two stages. First, a text filter over
		/// Globais.ListagemClientesAPP: text starting with a digit is matched inside CPF_CNPJ; any
		/// other text is matched, ignoring case, inside RazaoSocial or NomeFantasia, and clients
		/// flagged as deleted are left out. Empty text takes the whole cached list. Second, either
		/// the overdue-purchase filter or the company link filter is applied to that result. A new
		/// list is always bound, so the ListView refreshes.
		/// </summary>
		void Carregar_Clientes()
		{
			string sPesquisa;
			List<clsDB_Cliente> oClientes_Pesquisa;
			List<clsDB_Cliente> oClientes = new List<clsDB_Cliente>();
			List<clsDB_Clientes_Ciclo_de_Compras> oListagem_Cliente_Ciclo_de_Compras;

			clsDB_Cliente oClienteAcimaCiclo = new clsDB_Cliente();
			try
			{		
				if (!String.IsNullOrEmpty(txtPesquisa.Text))
				{
					sPesquisa = txtPesquisa.Text.Trim();

					// Only the first character of the trimmed text decides the mode: "123"
					// searches documents, while "Ana" searches names.
					if (Char.IsNumber(txtPesquisa.Text.Trim(), 0))
					{
						oClientes_Pesquisa = (from c in Globais.ListagemClientesAPP
									   where c.CPF_CNPJ.Contains(sPesquisa)
									   select c).ToList();
					}
					else
					{
						// The | and & operators evaluate both sides, but the && inside each
						// operand still keeps ToUpper from running on a null or empty name, so the
						// result matches || and &&.
						oClientes_Pesquisa = (from c in Globais.ListagemClientesAPP
									   where ((!String.IsNullOrEmpty(c.RazaoSocial) && c.RazaoSocial.ToUpper().Contains(sPesquisa.ToUpper())) |
									   (!String.IsNullOrEmpty(c.NomeFantasia) && c.NomeFantasia.ToUpper().Contains(sPesquisa.ToUpper()))) &
									   c.ClienteExcluido == false
									   select c).ToList();
					}
				}
				else
				{
					// Takes a reference to the shared cached list. The code below only reads it.
					oClientes_Pesquisa = Globais.ListagemClientesAPP;									   
				}

				// Overdue mode keeps only cycle records for the current company and seller, and
				// only when the days since the last order exceed the average purchase cycle. For
				// example, a last order 40 days ago with a cycle of 30 gives 40 > 30, so the
				// client is included; exactly 30 days is not included. The company link filter of
				// the other branch is not applied here.
				if (optClientes_Acima_do_Ciclo_de_Compras.IsToggled)
				{
					oListagem_Cliente_Ciclo_de_Compras = (from f in Globais.ListagemClientes_Ciclo_de_Compras
														  where f.ID_Empresa == Globais.ID_Empresa_Atual &
														  f.ID_Vendedor_Cliente == Globais.ID_Vendedor_Atual
														  select f).ToList();
					if (oListagem_Cliente_Ciclo_de_Compras != null && oListagem_Cliente_Ciclo_de_Compras.Count > 0)
					{
						foreach (clsDB_Clientes_Ciclo_de_Compras oCliente_Ciclo_de_Compras in oListagem_Cliente_Ciclo_de_Compras)
						{
							// A record with an empty last-order date has no date to measure from
							// and is skipped. Convert.ToDateTime parses the text with the current
							// culture.
							if (oCliente_Ciclo_de_Compras.Data_Ultimo_Pedido != "")
							{
								// TimeSpan.Days keeps whole days only, so 30 days and 20 hours
								// counts as 30.
								if ((DateTime.Now - Convert.ToDateTime(oCliente_Ciclo_de_Compras.Data_Ultimo_Pedido)).Days > oCliente_Ciclo_de_Compras.Ciclo_De_Compras_Medio)
								{
									// Matches the record's ID_Cliente against ID_Pessoa_ERP, not
									// ID_Pessoa, and only within the text-filtered list, so a
									// search also narrows the overdue list. The result follows the
									// order of the cycle records.
									oClienteAcimaCiclo = oClientes_Pesquisa.Find(f => f.ID_Pessoa_ERP == oCliente_Ciclo_de_Compras.ID_Cliente);
									if (oClienteAcimaCiclo != null)
									{
										oClientes.Add(oClienteAcimaCiclo);
									}
								}
							}
						}
					}
				}
				else
				{
					// Normal mode keeps clients that have a link record for the current company in
					// Globais.Listagem_Vinculos_Pessoas; the seller is not checked in this branch.
					foreach (clsDB_Cliente oCliente in oClientes_Pesquisa)
					{
						if (Globais.Listagem_Vinculos_Pessoas.Find(f => f.ID_Empresa == Globais.ID_Empresa_Atual & f.ID_Pessoa == oCliente.ID_Pessoa) != null)
						{
							oClientes.Add(oCliente);
						}
					}
				}

				lstClientes.ItemsSource = oClientes;

				// The item template is rebuilt after each load.
				FormataListview();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Carregar_Clientes]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Assigns a template that lays out one client per cell: the company name in bold, then
		/// name, document, address, phone, e-mail and purchase cycle lines.
		/// </summary>
		void FormataListview()
		{
			try
			{
				lstClientes.ItemTemplate = new DataTemplate(() =>
				{
					// Create views with bindings for displaying each property.
					Label labelRazaoSocial = new Label();
					labelRazaoSocial.SetBinding(Label.TextProperty, "RazaoSocial");
					labelRazaoSocial.FontAttributes = FontAttributes.Bold;
					labelRazaoSocial.FontSize = 20;

					Label labelNomeFantasia = new Label();
					// For string values the :d specifier is ignored, so the text appears unchanged
					// after its prefix.
					labelNomeFantasia.SetBinding(Label.TextProperty, new Binding("NomeFantasia", BindingMode.OneWay, stringFormat: "Nome Fantasia: {0:d}"));
					labelNomeFantasia.FontSize = 16;
					Label labelCpf_Cnpj = new Label();
					labelCpf_Cnpj.SetBinding(Label.TextProperty, new Binding("CPF_CNPJ", BindingMode.OneWay, stringFormat: "CPF / CNPJ: {0:d}"));
					labelCpf_Cnpj.FontSize = 16;
					Label labelLogradouro = new Label();
					labelLogradouro.SetBinding(Label.TextProperty, new Binding("Logradouro", BindingMode.OneWay, stringFormat: "Endereço: {0:d}"));
					labelLogradouro.FontSize = 16;
					Label labelContato = new Label();
					labelContato.SetBinding(Label.TextProperty, new Binding("TelefonePrincipal", BindingMode.OneWay, stringFormat: "Contato: {0:d}"));
					labelContato.FontSize = 16;
					Label labelEmail = new Label();
					labelEmail.SetBinding(Label.TextProperty, new Binding("EmailPrincipal", BindingMode.OneWay, stringFormat: "E-mail: {0:d}"));
					labelEmail.FontSize = 16;
					Label labelCicloCompras = new Label();
					labelCicloCompras.SetBinding(Label.TextProperty, new Binding("Ciclo_de_Compras", BindingMode.OneWay, stringFormat: "{0:d}"));
					labelCicloCompras.FontSize = 16;
					// Return an assembled ViewCell.
					return new ViewCell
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
									labelRazaoSocial,
									labelNomeFantasia,
									labelCpf_Cnpj,
									labelLogradouro,
									labelContato,
									labelEmail,
									labelCicloCompras
						  		}								
							}						   
					   }
						}				
					};
				});
			}
			catch(Exception ex)
			{
				DisplayAlert("Erro em FormataListview", ex.Message, "OK");
			}
		}

		/// <summary>
		/// The client cannot change once the order has items, because each item's price was looked
		/// up for the client chosen when it was added.
		/// </summary>
		void lstClientes_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{				
				if (this.lstClientes.SelectedItem != null)
				{
					if (oPedidoAtual.Itens.Count > 0)
					{
						DisplayAlert("BrivobexPedidos", "Não é possível alterar o cliente de um pedido que já possui itens.", "OK");
					}
					else
					{
						Selecionar_Cliente();
					}
				}
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [lstClientes_ItemTapped]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Records the tapped client and loads that client's payment defaults. It clears the
		/// product results, whose prices were computed for the previous client, then opens the
		/// order tab; the tab guard passes because the ID is already set.
		/// </summary>
		void Selecionar_Cliente()
		{
			try
			{
				if (this.lstClientes.SelectedItem != null)
				{
					clsDB_Cliente oCliente = (clsDB_Cliente)this.lstClientes.SelectedItem;
					ID_Cliente_Selecionado = oCliente.ID_Pessoa;
					txtCliente.Text = oCliente.RazaoSocial;
					Carregar_Padroes_Cliente(oCliente.ID_Pessoa);

					lstItens.ItemsSource = null;

					this.CurrentPage = PagePedido;
				}
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Selecionar_Cliente]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Loads the client's stored payment preferences. When a record exists, the picker is set
		/// to one of the two strings from CarregarFormaPagamento; this raises
		/// pckFormaPagamento_SelectedIndexChanged, which enables or disables the installment field.
		/// Without a record, the picker choices are rebuilt, the installment text is cleared and
		/// billing is switched on. Gravar writes these preferences after a new order is saved.
		/// </summary>
		void Carregar_Padroes_Cliente(Int64 _iID_Cliente)
		{
			Forma_Pagto_Cliente oFormaPagtoCliente;
			try
			{
				Forma_Pagto_ClienteRegras dadosForma_Pagto_Cliente = new Forma_Pagto_ClienteRegras();
				oFormaPagtoCliente = dadosForma_Pagto_Cliente.GetObjeto(_iID_Cliente);
				if (oFormaPagtoCliente != null)
				{
					// The picker value has to match these strings exactly, or nothing is shown as
					// selected.
					pckFormaPagamento.SelectedItem = oFormaPagtoCliente.Avista ? "À Vista" : "À Prazo";
					txtParcelamento.Text = oFormaPagtoCliente.TextoParcelamento;
					swtFaturar.IsToggled = oFormaPagtoCliente.Faturar;
				}
				else
				{
					CarregarFormaPagamento();
					txtParcelamento.Text = "";
					swtFaturar.IsToggled = true;
				}
			}
			catch(Exception ex)
			{
				DisplayAlert("Erro em [Carregar_Padroes_Cliente]", ex.Message, "OK");
			}
			finally
			{
				oFormaPagtoCliente = null;
			}
		}

		/// <summary>
		/// Fills the payment picker with two plain strings. The same literals are compared in
		/// pckFormaPagamento_SelectedIndexChanged, Carregar_Padroes_Cliente, ValidaDados and
		/// MontaObjetoPedido, so renaming one means changing every comparison.
		/// </summary>
		void CarregarFormaPagamento()
		{
			try
			{
				List<string> oListagem = new List<string>();
				string sFormaPagamento;

				sFormaPagamento = "À Prazo";
				oListagem.Add(sFormaPagamento);

				sFormaPagamento = "À Vista";
				oListagem.Add(sFormaPagamento);

				pckFormaPagamento.ItemsSource = oListagem;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em CarregaFormaPagamento", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Fills the delivery picker with Entregadores_Vendedores objects from the rules class;
		/// CarregarDadosTela and MontaObjetoPedido cast the picker's items back to that type.
		/// </summary>
		void CarregarEntregadores()
		{
			List<Entregadores_Vendedores> entregadoresvendedores = new List<Entregadores_Vendedores>();

			Entregadores_VendedoresRegras dadosEntregadoresVendedores = new Entregadores_VendedoresRegras();

			try
			{		
				entregadoresvendedores = dadosEntregadoresVendedores.GetListagem();

				pckEntregador.ItemsSource = entregadoresvendedores;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em CarregaEntregadores", ex.Message, "OK");
			}
			finally
			{
				entregadoresvendedores = null;
				dadosEntregadoresVendedores = null;
			}
		}

		/// <summary>
		/// Copies a stored order into the controls. DataEntrega is kept as text, written by
		/// MontaObjetoPedido with ToShortDateString, and is parsed back here with the current
		/// culture. The delivery person and payment form are matched against the picker contents,
		/// and then the total and the item list are rebuilt from the order's items.
		/// </summary>
		void CarregarDadosTela()
		{
			try
			{
				ID_Cliente_Selecionado = oPedidoAtual.IDClienteFornecedor;
				txtCliente.Text = oPedidoAtual.NomeCliente;
				txtDataEntrega.Date = Convert.ToDateTime(oPedidoAtual.DataEntrega);
				txtInformacoesComplementares.Text = oPedidoAtual.InformacoesComplementares;

				// seleciona o entregador
				pckEntregador.SelectedIndex = -1;
				// Every entry is scanned and the last match wins; when none matches, the index
				// stays at -1 and no delivery person is selected.
				foreach (Entregadores_Vendedores entregadorvendedor in pckEntregador.ItemsSource)
				{
					if (entregadorvendedor.ID_Pessoa == oPedidoAtual.ID_Entregador)
					{
						pckEntregador.SelectedItem = entregadorvendedor;
					}
				}

				// preenche termo de pecelamento
				txtParcelamento.Text = oPedidoAtual.TextoParcelamento;

				txtContato.Text = oPedidoAtual.NomeContato;

				// The stored text has to equal "À Prazo" or "À Vista" for the picker to show a
				// selection.
				pckFormaPagamento.SelectedItem = oPedidoAtual.FormaPagamento;

				swtFaturar.IsToggled = oPedidoAtual.FaturarPedido;
				swtBonificado.IsToggled = oPedidoAtual.PedidoBonificado;

				// recarrega total da nota
				lblTotalNota.Text = String.Format("{0:c}", oPedidoAtual.Itens.Sum(f => f.TotalItem));

				// quantidade de compras
				txtQuantidade_Compras.Text = oPedidoAtual.Classificacao_Compra.ToString();

				// recarga os itens
				Carregar_Itens_Pedido();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em CarregarDadosTela", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Only "À Prazo" enables the installment field; a null selection or "À Vista" disables it.
		/// Disabling does not clear the text, so ValidaDados still checks it and MontaObjetoPedido
		/// still stores it.
		/// </summary>
		void pckFormaPagamento_SelectedIndexChanged(object sender, EventArgs e)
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
		/// The stepper value is written as a whole number, so 3 becomes "3". F0 never adds a
		/// decimal point, so this text passes the '.' check in ValidaDados.
		/// </summary>
		void stpQuantidade_Compras_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			try
			{
				txtQuantidade_Compras.Text = string.Format("{0:F0}", e.NewValue);
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em stpQuantidade_Compras_ValueChanged", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Runs the checks in order and stops at the first failure, showing one alert and returning
		/// false. It returns true only when every check passes. The alerts are not awaited, so the
		/// method returns while the alert is still shown. Any exception becomes an alert and a
		/// false result.
		/// </summary>
		public bool ValidaDados()
		{
			bool ret = false;
			try
			{
				if (ID_Cliente_Selecionado <= 0)
				{
					DisplayAlert("BrivobexPedidos", "Preencha o Cliente do Pedido.", "OK");
					return ret;
				}

				if (pckFormaPagamento.SelectedItem == null)
				{
					DisplayAlert("BrivobexPedidos", "Preencha a Forma de Pagamento do Pedido", "OK");
					return ret;
				}
				// Any installment text must be day counts separated by single spaces, such as "30
				// 60 90", where each part is checked with Globais.IsNumeric. This runs even for "À
				// Vista".
				if (!String.IsNullOrEmpty(txtParcelamento.Text))
				{
					char delimitador = ' ';		
					string[] separado = txtParcelamento.Text.Split(delimitador);

					foreach (string s in separado)
					{
						if (!Globais.IsNumeric(s))
						{
							DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
							return ret;
						}
					}
				}
				// "À Prazo" requires installment text, while "À Vista" accepts it empty. The &
				// operator evaluates both sides.
				if (pckFormaPagamento.SelectedItem.ToString() == "À Prazo" & String.IsNullOrEmpty(txtParcelamento.Text))
				{
					DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
					return ret;
				}
				// For each item, the exit quantity must be at least the exchange quantity: exit 2
				// with exchange 3 is rejected. Items with a quantity above zero must also pass the
				// minimum-price check for this client and product.
				foreach (clsDB_Pedidos_Item oPedido_Item in oPedidoAtual.Itens)
				{
					if (oPedido_Item.Quantidade_Saida < oPedido_Item.Quantidade_Troca)
					{
						DisplayAlert("BrivobexPedidos", "A quantidade de sáida do item '" + oPedido_Item.DescricaoProduto + "' não pode ser menor que a quantidade de troca do mesmo.", "OK");
						return ret;
					}
					if (oPedido_Item.Quantidade > 0 && !Produto.Valida_Preco_Produto(ID_Cliente_Selecionado, oPedido_Item.IDProduto, oPedido_Item.Unitario))
					{
						DisplayAlert("BrivobexPedidos", "O valor unitário do item '" + oPedido_Item.DescricaoProduto + "' está abaixo do Preço Mínimo Permitido.", "OK");
						return ret;
					}
				}
				// Only a sum of exactly zero is rejected here, which includes an order with no
				// items.
				if (oPedidoAtual.Itens.Sum(itens => itens.TotalItem) == 0)
				{
					DisplayAlert("BrivobexPedidos", "O valor total do pedido deve ser maior que zero.", "OK");
					return ret;
				}
				if (String.IsNullOrEmpty(txtQuantidade_Compras.Text))
				{
					DisplayAlert("BrivobexPedidos", "Informe a classificação da compra deste cliente.", "OK");
					return ret;
				}
				// Rejects typed decimals such as "2.5", because MontaObjetoPedido parses this text
				// with Int64.Parse.
				if (txtQuantidade_Compras.Text.Contains("."))
				{
					DisplayAlert("BrivobexPedidos", "Informe corretamente a classificação da compra deste cliente.", "OK");
					return ret;
				}

				// The picked date, at midnight, is compared with today's date, so delivery may be
				// today or later; the constructor's default is tomorrow.
				if (DateTime.Compare(txtDataEntrega.Date, DateTime.Today) < 0)
				{
					DisplayAlert("BrivobexPedidos", "A Data de Entrega não pode ser anterior a Data Atual.", "OK");
					return ret;
				}
				ret = true;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em ValidaDados", ex.Message, "OK");
			}

			return ret;
		}

		/// <summary>
		/// Copies the form into _oPedido. Gravar passes oPedidoAtual by ref, so the fields land on
		/// the same object whose Itens are summed here. A new order (IDNota of zero or less) gets
		/// today's date, the current company and a new random Chave_APP; an existing order keeps
		/// its key. It returns true on success, and false after an alert.
		/// </summary>
		public bool MontaObjetoPedido(ref clsDB_Pedido _oPedido)
		{
			bool ret = false;
			Entregadores_Vendedores oEntregador = (Entregadores_Vendedores)pckEntregador.SelectedItem;
			PedidosApp_ERP_Regras DadosPedidosApp_ERP = new PedidosApp_ERP_Regras();
			object oFormaPagamento = pckFormaPagamento.SelectedItem;
			try
			{
				_oPedido.IDClienteFornecedor = ID_Cliente_Selecionado;
				_oPedido.ID_Vendedor = Globais.ID_Vendedor_Atual;
				_oPedido.DataEntrega = txtDataEntrega.Date.ToShortDateString();
				_oPedido.InformacoesComplementares = txtInformacoesComplementares.Text;
				// No delivery person is stored as -1.
				_oPedido.ID_Entregador = oEntregador == null ? -1 : oEntregador.ID_Pessoa;
				_oPedido.TextoParcelamento = txtParcelamento.Text;
				_oPedido.NomeContato = txtContato.Text;
				// The selected item is not null here because ValidaDados, which runs first in
				// Gravar, rejects a missing payment form.
				_oPedido.Avista = oFormaPagamento.ToString() == "À Vista";
				_oPedido.PedidoExcluido = false;
				_oPedido.ValorTotalNota = oPedidoAtual.Itens.Sum(f => f.TotalItem);
				_oPedido.FaturarPedido = swtFaturar.IsToggled;
				_oPedido.PedidoBonificado = swtBonificado.IsToggled;

				if (oPedidoAtual.IDNota <= 0)
				{
					// Formatting and reparsing the date drops the time, leaving today at midnight.
					_oPedido.DataEmissao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
					_oPedido.IDEmpresa = Globais.ID_Empresa_Atual;
				}

				if (oPedidoAtual.IDNota > 0)
				{
					_oPedido.Chave_APP = oPedidoAtual.Chave_APP;
				}
				else
				{
					_oPedido.Chave_APP = clsDB_Pedido.GeraID_Randomico();
				}

				// An empty field stores 0. Non-integer text would make Int64.Parse throw, which
				// the catch turns into a false result.
				_oPedido.Classificacao_Compra = String.IsNullOrEmpty(txtQuantidade_Compras.Text) ? 0 : Int64.Parse(txtQuantidade_Compras.Text);
					
				ret = true;

				return ret;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [MontaObjetoPedido]", ex.Message, "OK");
				return ret;
			}
		}

		/// <summary>
		/// Saves the order; it is async void because it is the toolbar command's callback. After
		/// validation and MontaObjetoPedido, an order with an IDNota is updated, and any other
		/// order is inserted together with its items and the client's payment defaults. Both paths
		/// then insert a new ListagemPedidos_New below this page and pop this page, so the listing
		/// is what the user sees next.
		/// </summary>
		async void Gravar()
		{
			try
			{		
				// With the button off the toolbar, a second save cannot start while this one
				// awaits; the finally block always puts a button back.
				this.ToolbarItems.Remove(cmdGravar);

				if (ValidaDados())
				{
					Forma_Pagto_Cliente oFormaPagtoCliente = new Forma_Pagto_Cliente();
					Forma_Pagto_ClienteRegras dadosForma_Pagto_Cliente = new Forma_Pagto_ClienteRegras();
					if (MontaObjetoPedido(ref oPedidoAtual))
					{
						// Edit path: the header is updated first. Items with an ID are updated,
						// and items added during this edit are inserted under the order's IDNota.
						// Items the user removed were already deleted in Excluir_Item_Pedido.
						if (oPedidoAtual.IDNota > 0)
						{
							clsDB_Pedido.Atualizar(oPedidoAtual);
							foreach (clsDB_Pedidos_Item oPedido_Item in oPedidoAtual.Itens)
							{
								if (oPedido_Item.ID > 0)
								{
									clsDB_Pedidos_Item.Atualizar(oPedido_Item);
								}
								else
								{
									oPedido_Item.IDNota = oPedidoAtual.IDNota;
									clsDB_Pedidos_Item.Inserir(oPedido_Item);
								}
							}
							await DisplayAlert("Sucesso", "Registro Alterado com Sucesso.", "OK");
							// Removes the two pages below this one, then inserts the listing.
							// Trace with stack [A, B, C, this], count 4: removing index 1 gives
							// [A, C, this]; removing index 1 again gives [A, this]; the insert
							// gives [A, list, this]; the pop leaves [A, list]. This needs at least
							// three pages below this one.
							this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3]);
							this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
							this.Navigation.InsertPageBefore(new ListagemPedidos_New(), this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]);
							await this.Navigation.PopAsync();

						}
						else
						{
							// The order is marked unsynchronized before insertion, and each item
							// takes oPedidoAtual.IDNota as read after the insert.
							oPedidoAtual.Pedido_Sincronizado = false;
							clsDB_Pedido.Inserir(oPedidoAtual);
							foreach (clsDB_Pedidos_Item oPedido_Item in oPedidoAtual.Itens)
							{
								oPedido_Item.IDNota = oPedidoAtual.IDNota;
								clsDB_Pedidos_Item.Inserir(oPedido_Item);
							}
							// Stores this order's payment settings as the client's defaults,
							// inserting a record when none exists and updating it otherwise.
							// Carregar_Padroes_Cliente reads them back the next time this client
							// is chosen.
							oFormaPagtoCliente = new Forma_Pagto_Cliente();
							oFormaPagtoCliente.ID_Cliente = oPedidoAtual.IDClienteFornecedor;
							oFormaPagtoCliente.Avista = oPedidoAtual.Avista;
							oFormaPagtoCliente.TextoParcelamento = oPedidoAtual.TextoParcelamento;
							oFormaPagtoCliente.Faturar = oPedidoAtual.FaturarPedido;
							if (dadosForma_Pagto_Cliente.GetObjeto(oPedidoAtual.IDClienteFornecedor) == null)
							{
								dadosForma_Pagto_Cliente.Inserir(oFormaPagtoCliente);
							}
							else
							{
								dadosForma_Pagto_Cliente.Atualizar(oFormaPagtoCliente);
							}

							await DisplayAlert("Sucesso", "Registro Incluído com Sucesso.", "OK");
							// Trace with both flags set and stack [A, B, C, this]: index 1 is
							// removed, then index 1 again, leaving [A, this]. Without
							// ExistePaginaAnterior nothing is removed. In both cases the listing
							// is then inserted below this page and this page is popped.
							if (ExistePaginaAnterior)
							{
								if (ID_Cliente_Recebido > 0)
								{
									this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3]);
								}
								this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
							}
							this.Navigation.InsertPageBefore(new ListagemPedidos_New(), this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]);
							await this.Navigation.PopAsync();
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
				// A new item is created each time because the previous one was removed from the
				// toolbar.
				cmdGravar = new ToolbarItem
				{
					Icon = "Salvar.png",
					Command = new Command(this.Gravar)
				};
				ToolbarItems.Add(cmdGravar);
			}
		}

		/// <summary>
		/// Product search needs a client because prices are looked up per client. Without one, the
		/// search text and the results are cleared.
		/// </summary>
		void txtPesquisa_Itens_SearchButtonPressed(object sender, EventArgs e)
		{
			try
			{
				if (ID_Cliente_Selecionado <= 0)
				{
					DisplayAlert("RealizPedidos", "Informe o Cliente antes de pesquisar os produtos.", "OK");
					txtPesquisa_Itens.Text = "";
					lstItens.ItemsSource = null;
					return;
				}

				Carregar_Produtos();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [txtPesquisa_Itens_SearchButtonPressed]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Filters the cached products in three steps. The text is matched, ignoring case, in the
		/// short description or the internal code, and empty text takes all products. Then the
		/// seller's groups apply, and then the current company's brands. Each survivor is copied
		/// with the client's price.
		/// </summary>
		void Carregar_Produtos()
		{
			string sPesquisa;
			List<Produto> oProdutos_Pesquisa;
			List<Produto> oProdutos = new List<Produto>();
			List<GrupoSubGrupos_Vendedor> oGrupoSubGrupos_Vendedor;
			bool pode;

			try
			{
				sPesquisa = txtPesquisa_Itens.Text.Trim();

				if (!String.IsNullOrEmpty(sPesquisa))
				{
					oProdutos_Pesquisa = (from f in Globais.ListagemProdutos
										  where (!String.IsNullOrEmpty(f.DescricaoReduzida) && f.DescricaoReduzida.ToUpper().Contains(sPesquisa.ToUpper())) |
										  (!String.IsNullOrEmpty(f.CodigoInterno) && f.CodigoInterno.ToUpper().Contains(sPesquisa.ToUpper()))
										  select f).ToList();

				}
				else
				{
					oProdutos_Pesquisa = Globais.ListagemProdutos;
				}
				GrupoSubGrupos_Vendedor_Regras oGrupoSubGrupos_Vendedor_Regras = new GrupoSubGrupos_Vendedor_Regras();
				oGrupoSubGrupos_Vendedor = oGrupoSubGrupos_Vendedor_Regras.GetListagem(Globais.ID_Vendedor_Atual);				

				foreach (Produto oProduto in oProdutos_Pesquisa)
				{
					pode = true;
					// An empty group list means no restriction. With groups {3, 7}, a product in
					// group 5 is dropped.
					if (oGrupoSubGrupos_Vendedor.Count > 0)
					{
						pode = (from c in oGrupoSubGrupos_Vendedor
								where c.ID_GrupoSubGrupo == oProduto.IDGrupo
								select c).FirstOrDefault() != null;
					}
					if (pode)
					{
						// Likewise, a company with no brand records allows every brand; otherwise,
						// the product's IDMarca must be one of that company's brands.
						if ((from m in Globais.ListagemMarcas_Empresas_App
							 where m.ID_Empresa == Globais.ID_Empresa_Atual
							 select m).ToList().Count > 0)
						{
							pode = (from m in Globais.ListagemMarcas_Empresas_App
									where m.ID_Empresa == Globais.ID_Empresa_Atual && m.ID_Marca == oProduto.IDMarca
									select m).FirstOrDefault() != null;
						}

					}

					if (pode)
					{
						// The client-specific price goes on a copy of the product, and that price is
						// what a new item is created with; the global list keeps the catalogue
						// price that the next client's search falls back on.
						oProdutos.Add(new Produto { IDProduto = oProduto.IDProduto, DescricaoReduzida = oProduto.DescricaoReduzida, UnidadeMedida = oProduto.UnidadeMedida, CodigoInterno = oProduto.CodigoInterno, CodigoBarras = oProduto.CodigoBarras, IDGrupo = oProduto.IDGrupo, IDMarca = oProduto.IDMarca,
							Preco = Produto.Consulta_Preco_Produto(ID_Cliente_Selecionado, oProduto.IDProduto, oProduto.Preco) });
					}
				}
				
				lstItens.ItemsSource = oProdutos;
				FormataListview_Produtos();

			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Carregar_Produtos]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Template for search results: the internal code in parentheses and the name in bold, with
		/// the price below in the current culture's currency format.
		/// </summary>
		void FormataListview_Produtos()
		{
			try
			{
				lstItens.ItemTemplate = new DataTemplate(() =>
				{
					// Create views with bindings for displaying each property.

					Label labelCodigoInterno = new Label();
					labelCodigoInterno.SetBinding(Label.TextProperty, new Binding("CodigoInterno", BindingMode.OneWay, stringFormat: "({0:d}) "));
					labelCodigoInterno.FontAttributes = FontAttributes.Bold;
					labelCodigoInterno.FontSize = 20;
					Label labelNomeProduto = new Label();
					labelNomeProduto.SetBinding(Label.TextProperty, "DescricaoReduzida");
					labelNomeProduto.FontAttributes = FontAttributes.Bold;
					labelNomeProduto.FontSize = 20;

					Label labelValorProduto = new Label();
					labelValorProduto.SetBinding(Label.TextProperty, new Binding("Preco", BindingMode.TwoWay, null, null, "Preço: {0:c}"));
					labelValorProduto.FontSize = 18;
					labelValorProduto.HorizontalOptions = LayoutOptions.Center;
					labelValorProduto.VerticalOptions = LayoutOptions.Center;

					// Return an assembled ViewCell.
					return new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 15, 0, 0),
							Orientation = StackOrientation.Horizontal,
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
											Orientation = StackOrientation.Vertical,
											HorizontalOptions = LayoutOptions.FillAndExpand,
											Children =
											{
												labelCodigoInterno,
												labelNomeProduto
											}

										},
										new StackLayout
										{
											Orientation = StackOrientation.Horizontal,
											HorizontalOptions = LayoutOptions.FillAndExpand,
											Children = 
											{
												labelValorProduto
											}

										}

									}
								}
							}								
						}				
					};
				});
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [FormataListview_Produtos]", ex.Message, "OK");
			}
		}


		/// <summary>
		/// Each tap adds a new item, so tapping the same product twice gives two separate lines.
		/// </summary>
		void lstItens_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				Adicionar_Item_Pedido((Produto)this.lstItens.SelectedItem);
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [lstItens_ItemTapped]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Adds a product as the next item. Sequence is the highest existing value plus one: items
		/// 1, 2 and 5 give 6, and an empty order gives 1. The item starts with exit quantity 1,
		/// exchange quantity 0, and unit price and total equal to the client price.
		/// PrecoVendaPadrao keeps that looked-up price. The IDNota copied here is overwritten in
		/// Gravar before the item is stored.
		/// </summary>
		void Adicionar_Item_Pedido(Produto _oProduto)
		{
			clsDB_Pedidos_Item oPedidoItem;
			try
			{
				Int64 Seq_Item;
				if (oPedidoAtual.Itens.Count > 0)
				{
					Seq_Item = oPedidoAtual.Itens.Max(f => f.Sequencia_Item) + 1;
				}
				else
				{
					Seq_Item = 1;
				}

				
					
				oPedidoItem = new clsDB_Pedidos_Item()
				{
					IDNota = oPedidoAtual.IDNota,
					Sequencia_Item = Seq_Item,
					IDProduto = _oProduto.IDProduto,
					DescricaoProduto = _oProduto.DescricaoReduzida,
					UnidadeMedidaProduto = _oProduto.UnidadeMedida,
					PrecoVendaPadrao = _oProduto.Preco,
					Quantidade = 1,
					Quantidade_Saida = 1,
					Quantidade_Troca = 0,
					Unitario = _oProduto.Preco,
					TotalItem = _oProduto.Preco,
					CodigoProduto = _oProduto.CodigoInterno
				};
				oPedidoAtual.Itens.Add(oPedidoItem);
				// After refreshing the list, it opens the items tab; the guard passes because a
				// product search already required a client.
				Carregar_Itens_Pedido();
				this.CurrentPage = PageItens;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Adicionar_Item_Pedido]", ex.Message, "OK");
			}
			finally
			{
				oPedidoItem = null;
			}
		}

		/// <summary>
		/// Binds the items newest first: sequences 1, 2, 3 show as 3, 2, 1.
		/// </summary>
		void Carregar_Itens_Pedido()
		{
			try
			{
				if (oPedidoAtual.Itens.Count == 0)
				{
					lstItens_Pedido.ItemsSource = oPedidoAtual.Itens;
				}
				else
				{
					lstItens_Pedido.ItemsSource = oPedidoAtual.Itens.OrderByDescending(f => f.Sequencia_Item);
				}
				FormataListview_Itens_Pedido();

			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Carregar_Itens_Pedido]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Item template. The exit quantity, exchange quantity and unit price entries are two-way
		/// bound, so edits write straight into the clsDB_Pedidos_Item objects in oPedidoAtual.Itens
		/// that Gravar saves. The quantity steppers share the same properties as the entries, so
		/// each one changes the other.
		/// </summary>
		void FormataListview_Itens_Pedido()
		{
			try
			{					
				lstItens_Pedido.ItemTemplate = new DataTemplate(() =>
				{
					// Create views with bindings for displaying each property.

					Label lblCodProduto = new Label();
					lblCodProduto.SetBinding(Label.TextProperty, new Binding("CodigoProduto", BindingMode.OneWay, stringFormat: "({0:d}) "));
					lblCodProduto.FontAttributes = FontAttributes.Bold;
					lblCodProduto.FontSize = 20;				
					Label lblDescrProduto = new Label();
					lblDescrProduto.SetBinding(Label.TextProperty, "DescricaoProduto");
					lblDescrProduto.FontAttributes = FontAttributes.Bold;
					lblDescrProduto.FontSize = 20;

					Label lblQuantidade_Saida = new Label
					{
						Text = "Qtde. Saída",
						FontAttributes=FontAttributes.Bold,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						FontSize = 16
					};
					Entry txtQuantidade_Saida = new Entry();
					txtQuantidade_Saida.SetBinding(Entry.TextProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay));
					txtQuantidade_Saida.FontSize = 16;
					txtQuantidade_Saida.VerticalOptions = LayoutOptions.Center;
					txtQuantidade_Saida.FontAttributes = FontAttributes.Bold;
					txtQuantidade_Saida.Keyboard = Keyboard.Numeric;

					Label lblQuantidade_Troca = new Label
					{
						Text = "Qtde. Troca",
						FontAttributes = FontAttributes.Bold,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						FontSize = 16
					};
					Entry txtQuantidade_Troca = new Entry();
					txtQuantidade_Troca.SetBinding(Entry.TextProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay));
					txtQuantidade_Troca.FontSize = 16;
					txtQuantidade_Troca.VerticalOptions = LayoutOptions.Center;
					txtQuantidade_Troca.FontAttributes = FontAttributes.Bold;
					txtQuantidade_Troca.Keyboard = Keyboard.Numeric;

					Entry txtItemValorUnitario = new Entry();
					txtItemValorUnitario.SetBinding(Entry.TextProperty, new Binding("Unitario", BindingMode.TwoWay));
					txtItemValorUnitario.FontAttributes = FontAttributes.Bold;
					txtItemValorUnitario.FontSize = 18;
					txtItemValorUnitario.HorizontalOptions = LayoutOptions.FillAndExpand;
					txtItemValorUnitario.VerticalOptions = LayoutOptions.FillAndExpand;
					txtItemValorUnitario.Keyboard = Keyboard.Numeric;
					// The entry's placeholder is bound to the product ID but drawn in a
					// transparent color, so it is not visible.
					txtItemValorUnitario.SetBinding(Xamarin.Forms.Entry.PlaceholderProperty, new Xamarin.Forms.Binding("IDProduto", BindingMode.OneWay));

					txtItemValorUnitario.PlaceholderColor = Color.Transparent;


					Label lblItemQuantidade = new Label();
					lblItemQuantidade.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, null, null, "Totais: {0:f} x R$ "));
					lblItemQuantidade.FontAttributes = FontAttributes.Bold;
					lblItemQuantidade.FontSize = 18;
					lblItemQuantidade.HorizontalOptions = LayoutOptions.Start;
					lblItemQuantidade.VerticalOptions = LayoutOptions.Center;				
					Label lblItemTotal = new Label();
					lblItemTotal.SetBinding(Label.TextProperty, new Binding("TotalItem", BindingMode.TwoWay, null, null, " = {0:c}"));
					lblItemTotal.FontAttributes = FontAttributes.Bold;
					lblItemTotal.FontSize = 18;
					lblItemTotal.HorizontalOptions = LayoutOptions.End;
					lblItemTotal.VerticalOptions = LayoutOptions.Center;	
				
					Stepper stpQuantidade = new Stepper();
					stpQuantidade.SetBinding(Stepper.ValueProperty, new Binding("Quantidade_Saida", BindingMode.TwoWay));
					// Zero is allowed here, and ValidaDados only price-checks items whose quantity
					// is above zero.
					stpQuantidade.Minimum = 0;
					stpQuantidade.Maximum = 1000000000;
					stpQuantidade.Increment = 1;
					stpQuantidade.HorizontalOptions = LayoutOptions.End;

					Stepper stpQuantidadeTroca = new Stepper();
					stpQuantidadeTroca.SetBinding(Stepper.ValueProperty, new Binding("Quantidade_Troca", BindingMode.TwoWay));
					stpQuantidadeTroca.Minimum = 0;
					stpQuantidadeTroca.Maximum = 1000000000;
					stpQuantidadeTroca.Increment = 1;
					stpQuantidadeTroca.HorizontalOptions = LayoutOptions.End;

					Grid GridQuantidadeSaida = new Grid
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					GridQuantidadeSaida.Children.Add(lblQuantidade_Saida, 0, 0);
					GridQuantidadeSaida.Children.Add(txtQuantidade_Saida, 1, 0);

					Grid GridQuantidadeTroca = new Grid
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					GridQuantidadeTroca.Children.Add(lblQuantidade_Troca, 0, 0);
					GridQuantidadeTroca.Children.Add(txtQuantidade_Troca, 1, 0);

					// Whether the exchange row is shown depends on
					// Globais.POSSUI_CUSTOMIZACAO_TROCA, which Monta_Layout_Celula checks.
					return Monta_Layout_Celula(lblCodProduto, lblDescrProduto, lblItemQuantidade, 
						txtItemValorUnitario, lblItemTotal, stpQuantidade, GridQuantidadeSaida, stpQuantidadeTroca, GridQuantidadeTroca);

				});					
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [FormataListview_Itens_Pedido]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Lays out one item cell: the code and name, then the quantity, unit price and total row,
		/// then the exit quantity row. The exchange row is placed only when
		/// Globais.POSSUI_CUSTOMIZACAO_TROCA is set; otherwise its grid and stepper are built but
		/// not shown, so the exchange quantity cannot be edited. On error, the empty cell created
		/// first is returned.
		/// </summary>
		ViewCell Monta_Layout_Celula(Label _oLabel_Codigo_Produto, Label _oLabel_Nome_Produto, Label _oLabel_Quantidade
			, Entry _oEntry_Unitario, Label _oLabel_TotalItem, Stepper _oStepperQuantidadeSaida, Grid _oGridQuantidadeSaida, Stepper _oStepperQuantidadeTroca
			, Grid _oGridQuantidadeTroca)
		{
			ViewCell oCelula;
			oCelula = new ViewCell();
			try
			{
				if (Globais.POSSUI_CUSTOMIZACAO_TROCA)
				{
					// Assemble the ViewCell.
					oCelula = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 15, 0, 0),
							Orientation = StackOrientation.Horizontal,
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
											Orientation = StackOrientation.Vertical,
											HorizontalOptions = LayoutOptions.FillAndExpand,
											Children =
											{
												_oLabel_Codigo_Produto,
												_oLabel_Nome_Produto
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
														_oLabel_Quantidade,
														_oEntry_Unitario,
														_oLabel_TotalItem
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
														_oGridQuantidadeSaida,
														_oStepperQuantidadeSaida
													}
												},
												new StackLayout
												{
													Orientation = StackOrientation.Horizontal,
													HorizontalOptions = LayoutOptions.FillAndExpand,
													Children =													
													{
														_oGridQuantidadeTroca,
														_oStepperQuantidadeTroca
													}
												}
											}
										}
									}
								}
							}
						}
					};
				}
				else
				{
					// Assemble the ViewCell.
					oCelula = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 15, 0, 0),
							Orientation = StackOrientation.Horizontal,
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
											Orientation = StackOrientation.Vertical,
											HorizontalOptions = LayoutOptions.FillAndExpand,
											Children =
											{
												_oLabel_Codigo_Produto,
												_oLabel_Nome_Produto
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
														_oLabel_Quantidade,
														_oEntry_Unitario,
														_oLabel_TotalItem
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
														_oGridQuantidadeSaida,
														_oStepperQuantidadeSaida
													}
												}												
											}
										}
									}
								}
							}
						}
					};
				}
				return oCelula;
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Monta_Layout_Celula]", ex.Message, "OK");
				return oCelula;
			}
		}

		/// <summary>
		/// The confirmation is awaited, so the item is removed only after the user answers "Sim".
		/// </summary>
		async void lstItens_Pedido_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				var answer = await DisplayAlert("BrivobexRestaurante", "Deseja realmente excluir o item selecionado?", "Sim", "Não");

				if (answer)
				{
					Excluir_Item_Pedido();
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("Erro em [lstItens_Pedido_ItemTapped]", ex.Message, "OK");
			}
		}

		/// <summary>
		/// A stored item of a stored order is deleted from the database right away, before any
		/// save; other items only leave the in-memory list. The item list is then rebound.
		/// </summary>
		void Excluir_Item_Pedido()
		{									
			try
			{
				if (lstItens_Pedido.SelectedItem == null)
				{
					return;
				}
				clsDB_Pedidos_Item oItemPedido = (clsDB_Pedidos_Item)lstItens_Pedido.SelectedItem;
				if (oPedidoAtual.IDNota > 0 && oItemPedido.ID > 0)
				{
					clsDB_Pedidos_Item.Deletar(oItemPedido);
				}

				oPedidoAtual.Itens.Remove(oItemPedido);

				Carregar_Itens_Pedido();

				Totaliza_Itens_Nota();
			}
			catch (Exception ex)
			{
				DisplayAlert("Erro em [Excluir_Item_Pedido]", ex.Message, "OK");
			}
		}
		void Totaliza_Itens_Nota()
		{

		}
	}
}
