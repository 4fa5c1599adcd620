/*
 * Shows a stored order for editing and writes the changes back. The constructor fills the client,
 * payment-method and deliverer pickers first, then loads the order by its ID and selects the
 * matching items, so the lists must be set before loading. The toolbar save button runs Gravar: it
 * validates the screen, reloads the stored order, copies the screen values onto it, updates it,
 * and rebuilds the navigation stack so that going back lands on a new order listing. Every step
 * catches its own exceptions and reports them in an alert instead of throwing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ValviLin.Regras;
using ValviLin;

namespace ValviLin.Componentes
{
    public partial class AlterarPedido : ContentPage
    {
        /// <summary>
        /// ID of the order being edited, kept so Gravar can reload the stored record at save time.
        /// </summary>
        long IDNota_Atual;

        public AlterarPedido(long ID_Nota)
        {
            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = "Salvar.png",
                Command = new Command(Gravar)
            });

            InitializeComponent();

            IDNota_Atual = ID_Nota;

            // The three loaders must run before CarregarDadosPedido, because PreencheDadosTela
            // walks each picker's ItemsSource; if a loader failed, that list is null and the later
            // loop throws into its alert.
            CarregarClientes();
            CarregarFormaPagamento();
            CarregarEntregadores();
            CarregarDadosPedido(ID_Nota);
        }

        private void CarregarClientes()
        {
            try
            {
                clsDB_ClienteRegras clsDB = new clsDB_ClienteRegras();
                Vinculo_Pessoas_Regras Vinculo_P = new Vinculo_Pessoas_Regras();
                List<clsDB_Cliente> oListaClientes = new List<clsDB_Cliente>();
                Vinculo_Pessoas oVinculoP = new Vinculo_Pessoas();

                // Pega a Listagem de Clientes
                foreach (var item in clsDB.GetListagem(""))
                {
                    oVinculoP = new Vinculo_Pessoas();
                    // Only clients linked to the current company stay in the picker; a null link
                    // skips the client.
                    oVinculoP = Vinculo_P.GetVinculo(Globais.ID_Empresa_Atual, item.ID_Pessoa);
                    if (oVinculoP != null)
                    {
                        oListaClientes.Add(item);
                    }
                }

                pckCliente.ItemsSource = oListaClientes;

            }

            catch (Exception e)
            {
                DisplayAlert("Erro em CarregarClientes", e.Message, "OK");
            }
        }

        private void CarregarFormaPagamento()
        {
            try
            {
                // Lista com Formas de Pagamento
                List<string> oListaFormaPagamento = new List<string>();

                // These two literals are matched by exact string comparison in ValidaDados,
                // MontaObjetoPedido and the selection handler, so any change must be made in all
                // of them.
                string sFormaPagamento = "À Prazo";
                oListaFormaPagamento.Add(sFormaPagamento);

                sFormaPagamento = "À Vista";
                oListaFormaPagamento.Add(sFormaPagamento);


                pckFormaPagamento.ItemsSource = oListaFormaPagamento;
            }

            catch (Exception e)
            {
                DisplayAlert("Erro em CarregaFormaPagamento", e.Message, "OK");
            }
        }

        private void CarregarEntregadores()
        {
            try
            {
                List<Entregadores_Vendedores> oListaEntregadores = new List<Entregadores_Vendedores>();
                Entregadores_VendedoresRegras ListaEntregadores = new Entregadores_VendedoresRegras();

                oListaEntregadores = ListaEntregadores.GetListagem();
                pckEntregador.ItemsSource = oListaEntregadores;
            }

            catch (Exception e)
            {
                DisplayAlert("Erro em CarregarEntregadores", e.Message, "OK");
            }
        }

        /// <summary>
        /// Saves only when validation passes and the object is built; Alterar shows its own error
        /// and returns false, and the page then stays open.
        /// </summary>
        private void Gravar()
        {
            try
            {
                if (ValidaDados())
                {
                    using PedidoRegras oDados = new PedidoRegras();
                    Pedido oPedido = new Pedido();
                    // The stored order is loaded again so that fields the screen doesn't edit keep
                    // their saved values; if this returns null, MontaObjetoPedido throws on the
                    // first assignment and shows its alert.
                    oPedido = oDados.GetObjeto(IDNota_Atual);

                    if (MontaObjetoPedido(ref oPedido))
                    {
                        if (!Alterar(oPedido))
                            return;

                        DisplayAlert("Sucesso", "Registro Alterado com Sucesso.", "OK");

                        // Trace with stack [L, A, B, this]: removing index 1 drops A, removing
                        // index 1 again drops B, the new listing goes in before this page, and
                        // popping leaves [L, new listing]. The code needs at least three pages
                        // under and including this one, or the index is out of range.
                        this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3]); // Remove a Pagina de Itens de Pedido
                        this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]); // Remove a Pagina de Nova Nota
                        this.Navigation.InsertPageBefore(new ListagemPedidos(), this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]); // Recria a pagina de listagem de Pedidos
                        this.Navigation.PopAsync(); // Volta para a listagem de pedidos
                    }
                }
            }
            catch (Exception e)
            {
                DisplayAlert("Erro em Gravar", e.Message, "OK");
            }
        }

        public bool ValidaDados() // Valida os Dados a ser Gravado
        {
            bool _Result = false;
            try
            {
                // Checks run in order and stop at the first failure, so the user sees only one
                // message per save attempt.
                if (pckCliente.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o Cliente do Pedido.", "OK");
                    return _Result;
                }
                if (pckFormaPagamento.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha a Forma de Pagamento do Pedido", "OK");
                    return _Result;
                }

                // The term text is checked whenever it isn't empty, even for "À Vista". Splitting
                // "30 60 90" on a single space gives "30", "60" and "90", and each one must pass
                // Globais.IsNumeric.
                if (!string.IsNullOrEmpty(txtParcelamento.Text)) // Se existir informação no campo Texto Parcelamento. Verificar se só existe numeros e espaço.(que são as datas de vencimento)
                {
                    char cSeparador = ' ';
                    foreach (string sVencimento in txtParcelamento.Text.Split(cSeparador))
                    {
                        if (!Globais.IsNumeric(sVencimento))
                        {
                            DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                            return _Result;
                        }
                    }
                }

                // Only a credit sale ("À Prazo") requires term text; a cash sale may leave it
                // blank.
                if (pckFormaPagamento.SelectedItem.ToString() == "À Prazo" && string.IsNullOrEmpty(txtParcelamento.Text)) // Se for a Prazo e o campo Parcelamento estiver em branco
                {
                    DisplayAlert("BrivobexPedidos", "Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.", "OK");
                    return _Result;
                }

                _Result = true;
            }
            catch (Exception e)
            {
                DisplayAlert("Erro em ValidaDados", e.Message, "OK");
            }
            return _Result;
        }

        public bool MontaObjetoPedido(ref Pedido pedido) // Alimenta o objeto Pedido com os dados da tela de Inclusão/Alteração de Notas
        {
            bool _Result = false;

            // These casts run outside the try, so an item of another type throws out of this
            // method to Gravar's handler rather than to the alert below.
            clsDB_Cliente oCliente = (clsDB_Cliente)pckCliente.SelectedItem;
            Entregadores_Vendedores pEntregador = (Entregadores_Vendedores)pckEntregador.SelectedItem;
            // The object passed by ref is changed in place; fields not set here keep the values
            // loaded from the database.
            Object oFormaPagamento = pckFormaPagamento.SelectedItem;

            try
            {
                pedido.IDClienteFornecedor = oCliente.ID_Pessoa;
                pedido.DataEntrega = txtDataEntrega.Date.ToShortDateString();
                pedido.ValorTotalNota = Convert.ToDouble(lblValorTotalNota.Text);
                pedido.InformacoesComplementares = txtInformacoesComplementares.Text;
                // No deliverer selected is stored as -1, which matches no deliverer when the order
                // is shown again.
                pedido.ID_Entregador = pEntregador == null ? -1 : pEntregador.ID_Pessoa;
                pedido.TextoParcelamento = txtParcelamento.Text;
                pedido.NomeContato = txtContato.Text;
                // Any value other than the exact "À Vista" text stores false.
                pedido.Avista = oFormaPagamento.ToString() == "À Vista";
                pedido.PedidoExcluido = false;


                _Result = true;
            }
            catch (Exception e)
            {
                DisplayAlert("Erro em MontaObjetoPedido", e.Message, "OK");
            }

            return _Result;
        }

        public bool Alterar(Pedido pedido) // Altera uma ordem de Serviço no Banco
        {
            try
            {
                using PedidoRegras oDados = new PedidoRegras();
                // A failure here is reported in the alert and turns into false, so Gravar returns
                // without the success message or the navigation changes.
                oDados.Atualizar(pedido);
                return true;
            }

            catch (Exception e)
            {
                DisplayAlert("Erro em Alterar", e.Message, "OK");
                return false;
            }
        }

        public void pckFormaPagamento_SelectedIndexChanged(object sender, EventArgs e) // Ao Alterar o item da Forma de Pagamento acionar este evento
        {
            try
            {
                // The term field is enabled only for "À Prazo"; a selection matching neither
                // literal leaves its state unchanged.
                if (pckFormaPagamento.SelectedItem == null) // Se não Selecionou nada 
                {
                    txtParcelamento.IsEnabled = false; // Deixa o campo de parcelamento desabilitado
                }
                else
                {
                    if (pckFormaPagamento.SelectedItem.ToString() == "À Vista") // Se Selecionar a opção "À Vista"
                    {
                        txtParcelamento.IsEnabled = false; // Deixa o campo de Parcelamento desabilitado
                    }
                    else if (pckFormaPagamento.SelectedItem.ToString() == "À Prazo") // Se Selecionar a opção "À Prazo"
                    {
                        txtParcelamento.IsEnabled = true; // Libera o campo de Parcelamento para o usuário digitar
                    }
                }
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em pckFormaPagamento_SelectedIndexChanged", erro.Message, "OK");
            }
        }

        private void CarregarDadosPedido(long ID_Nota) // Carrega os dados que foram vinculados com o Pedido na hora de Visualizar ou editar o mesmo
        {
            try
            {
                Pedido pedido = new Pedido();

                // The rules object is disposed as soon as the order is read; a null result leaves
                // the screen blank without an alert.
                using (PedidoRegras oDados = new PedidoRegras())
                {
                    pedido = oDados.GetObjeto(ID_Nota);
                }

                if (pedido != null)
                {
                    PreencheDadosTela(pedido); // Preenche a Tela com os Dados do Pedido
                }
            }
            catch (Exception e)
            {
                DisplayAlert("Erro em CarregarDadosPedido", e.Message, "OK");
            }
        }


        private void PreencheDadosTela(Pedido pedido)
        {
            try
            {
                lblNumeroNota.Text = pedido.IDNota.ToString();

                // No break here, so the last matching client wins; if none matches, the selection
                // stays as it was.
                foreach (clsDB_Cliente cliente in pckCliente.ItemsSource)
                {
                    if (cliente.ID_Pessoa == pedido.IDClienteFornecedor)
                    {
                        pckCliente.SelectedItem = cliente;
                    }
                }

                // The date was stored as a short date string in the current culture and is read
                // back with Convert.ToDateTime, so both steps must use the same culture.
                txtDataEntrega.Date = Convert.ToDateTime(pedido.DataEntrega);              
                lblValorTotalNota.Text = pedido.ValorTotalNota.ToString("#,##0.00");
                txtInformacoesComplementares.Text = pedido.InformacoesComplementares;
                // Clearing the deliverer first means an ID with no match, such as -1, leaves the
                // picker empty.
                pckEntregador.SelectedIndex = -1;
                foreach (Entregadores_Vendedores oEntregador in pckEntregador.ItemsSource)
                {
                    if (oEntregador.ID_Pessoa == pedido.ID_Entregador)
                    {
                        pckEntregador.SelectedItem = oEntregador;
                    }
                }

                txtParcelamento.Text = pedido.TextoParcelamento;
                txtContato.Text = pedido.NomeContato;
                // The picker selects the value only if FormaPagamento equals one of the two
                // literal entries; otherwise nothing is selected.
                pckFormaPagamento.SelectedItem = pedido.FormaPagamento;

            }
            catch (Exception e)
            {
                DisplayAlert("Erro em PreencheDadosTela", e.Message, "OK");
            }
        }
    }
}
