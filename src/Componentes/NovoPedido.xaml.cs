/*
 * Creates a new order from this page. The constructor fills three pickers: clients linked to the
 * current company, two fixed payment forms, and delivery people. It also sets the delivery date to
 * tomorrow. The save toolbar button runs Gravar, which chains ValidaDados, MontaObjetoPedido and
 * Incluir and stops at the first one that returns false; each step catches its own exceptions and
 * shows an alert. After a successful insert, the navigation stack is rearranged so that the order
 * list page is what remains visible.
 */
using ValviLin.Regras;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValviLin.Componentes
{
	public partial class NovoPedido : ContentPage
	{
        /// <summary>
        /// Set from the constructor argument; when true, Gravar also removes the page directly
        /// below this one after saving.
        /// </summary>
        bool ExistePaginaAnterior;

		public NovoPedido(bool PaginaAnterior = false)
		{
            // The save icon's command runs Gravar, so tapping it performs the whole validate,
            // build and insert sequence.
            ToolbarItems.Add
            (
                new ToolbarItem
                {
                    Icon = "Salvar.png",
                    Command = new Command(Gravar)
                }
            );

            InitializeComponent();

            ExistePaginaAnterior = PaginaAnterior;

            CarregarClientes();
            CarregarFormaPagamento();
            CarregarEntregadores();
            // The default delivery date is one day after the current moment, so an order created
            // on the 10th defaults to the 11th.
            txtDataEntrega.Date = DateTime.Now.AddDays(1);

            // Starts disabled because no payment form is selected yet;
            // pckFormaPagamento_SelectedIndexChanged enables it only for "À Prazo".
            txtParcelamento.IsEnabled = false;
        }

        void CarregarClientes()
        {
            try
            {
                clsDB_ClienteRegras DB_clsCliente = new clsDB_ClienteRegras();
                Vinculo_Pessoas_Regras Vinc_Regra = new Vinculo_Pessoas_Regras();

                List<clsDB_Cliente> ListaClientesEmpresa = new List<clsDB_Cliente>();

                // All links are loaded once and searched in memory for each client, instead of
                // being fetched per client.
                List<Vinculo_Pessoas> listaVinculo = Vinc_Regra.GetListagemTotal();

                foreach (clsDB_Cliente oCliente in DB_clsCliente.GetListagem(""))
                {
                    Vinculo_Pessoas oCliVinculo = new Vinculo_Pessoas();

                    // A client is kept only if some link has both the current company's ID and
                    // that client's ID_Pessoa; Find returns null when none matches, so clients
                    // linked only to other companies are left out.
                    oCliVinculo = listaVinculo.Find(v => v.ID_Empresa == Globais.ID_Empresa_Atual && (v.ID_Pessoa == oCliente.ID_Pessoa));

                    if (oCliVinculo != null)
                    {
                        ListaClientesEmpresa.Add(oCliente);
                    }
                }

                pckCliente.ItemsSource = ListaClientesEmpresa;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarClientes", ex.Message, "OK");
            }
        }

        void CarregarFormaPagamento()
        {
            try
            {
                List<String> lista = new List<String>();

                // These exact strings are compared literally in ValidaDados, MontaObjetoPedido and
                // the selection handler, so changing the text here breaks those checks.
                string FormaPg = "À Prazo";
                lista.Add(FormaPg);

                FormaPg = "À Vista";
                lista.Add(FormaPg);

                pckFormaPagamento.ItemsSource = lista;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregaFormaPagamento", ex.Message, "OK");
            }
        }

        void CarregarEntregadores()
        {
            try
            {
                List<Entregadores_Vendedores> ListaEntregadores = new List<Entregadores_Vendedores>();

                Entregadores_VendedoresRegras cEntVegRegras = new Entregadores_VendedoresRegras();

                ListaEntregadores = cEntVegRegras.GetListagem();

                pckEntregador.ItemsSource = ListaEntregadores;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarEntregadores", ex.Message, "OK");
            }
        }


        void Gravar()
        {
            try
            {
                // Each step shows its own alert before returning false, so any failure ends the
                // chain with no success message and no navigation.
                if (ValidaDados())
                {
                    Pedido pedido = new Pedido();

                    if (MontaObjetoPedido(ref pedido))
                    {
                        if (!Incluir(pedido))
                            return;
                        // The alert is not awaited, so navigation continues while it is shown.
                        DisplayAlert("Sucesso", "Registro Incluído com Sucesso.", "OK");

                        if (ExistePaginaAnterior)
                        {
                            // Count - 2 is the page just below this one. For example, the stack
                            // [Home, Previous, NovoPedido] becomes [Home, NovoPedido].
                            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
                        }

                        // The list page is placed under this page, and PopAsync then removes this
                        // page. The example stack ends as [Home, ListagemPedidos].
                        this.Navigation.InsertPageBefore(new ListagemPedidos(), this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]);

                        this.Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Gravar", ex.Message, "OK");
            }
        }

        public Boolean ValidaDados()
        {
            Boolean val = false;
            try
            {
                if (pckCliente.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o Cliente do Pedido.", "OK");
                    return val;
                }

                if (pckFormaPagamento.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha a Forma de Pagamento do Pedido", "OK");
                    return val;
                }

                // The text is split on single spaces and every piece must pass Globais.IsNumeric;
                // "30 60 90" gives three pieces. The check also runs under "À Vista", because the
                // disabled field can still hold text typed earlier.
                if (!string.IsNullOrEmpty(txtParcelamento.Text))
                {
                    char[] splitchar = { ' ' };

                    foreach (string texto in txtParcelamento.Text.Split(splitchar))
                    {
                        if (!Globais.IsNumeric(texto))
                        {
                            DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                            return val;
                        }
                    }
                }

                // Only "À Prazo" requires installments; "À Vista" accepts an empty field.
                if (pckFormaPagamento.SelectedItem.ToString() == "À Prazo" && string.IsNullOrEmpty(txtParcelamento.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                    return val;
                }

                val = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ValidaDados", ex.Message, "OK");
            }
            // Stays false if any check fails or an exception occurs.
            return val;
        }

        public Boolean MontaObjetoPedido(ref Pedido pedido)
        {
            Boolean ret = false;

            // These casts sit outside the try, so a cast failure propagates to Gravar's catch. The
            // delivery person is optional and becomes -1 when none is selected.
            clsDB_Cliente oCliente = (clsDB_Cliente)pckCliente.SelectedItem;
            Entregadores_Vendedores oEntregador = (Entregadores_Vendedores)pckEntregador.SelectedItem;

            Object objAvista = pckFormaPagamento.SelectedItem;

            try
            {
                pedido.IDClienteFornecedor = oCliente.ID_Pessoa;
                pedido.DataEmissao = System.DateTime.Now;
                // Stored as a short date string formatted with the current culture.
                pedido.DataEntrega = txtDataEntrega.Date.ToShortDateString();
                // The total is parsed from the label text; non-numeric text throws, is caught
                // below, and makes the method return false.
                pedido.ValorTotalNota = Convert.ToDouble(lblValorTotalNota.Text);
                pedido.InformacoesComplementares = txtInformacoesComplementares.Text;
                pedido.ID_Entregador = oEntregador != null ? oEntregador.ID_Pessoa : -1;
                pedido.TextoParcelamento = txtParcelamento.Text;
                pedido.NomeContato = txtContato.Text;
                pedido.IDEmpresa = Globais.ID_Empresa_Atual;
                // True only for the exact "À Vista" string. ValidaDados has already ensured that a
                // selection exists.
                pedido.Avista = objAvista.ToString() == "À Vista";
                pedido.PedidoExcluido = false;

                ret = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em MontaObjetoPedido", ex.Message, "OK");
            }

            return ret;
        }

        public bool Incluir(Pedido pedido)
        {
            try
            {
                PedidoRegras cPedRegras = new PedidoRegras();
                cPedRegras.Inserir(pedido);
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Incluir", ex.Message, "OK");
                // Returning false tells Gravar to stop without the success message or navigation.
                return false;
            }
        }

        /// <summary>
        /// Habilita ou desabilita o campo de prazo das parcelas quando uma forma de pagamento for alterada.
        /// </summary>
        public void pckFormaPagamento_SelectedIndexChanged(Object sender, EventArgs e)
        {
            try
            {
                // A null selection and "À Vista" both disable the field, and only "À Prazo"
                // enables it; any existing text is not cleared.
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
                DisplayAlert("Erro em pckFormaPagamento_SelectedIndexChanged", ex.Message, "OK");
            }
        }

    }
}
