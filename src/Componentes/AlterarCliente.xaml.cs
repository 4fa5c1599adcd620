/*
 * Lets the user edit a stored customer on a Xamarin.Forms page. The constructor fills the pickers
 * from global lists and static helpers, then copies the customer found in
 * Globais.ListagemClientesAPP into the fields. While editing, the CEP box reformats itself, a CEP
 * lookup fills the address fields, and choosing a UF rebuilds the city list. The save toolbar
 * button runs Gravar, which validates the screen, builds a clsDB_Cliente from the fields, saves it
 * through clsDB_ClienteRegras, reloads the global customer list and returns to a fresh
 * ListagemClientes. Every method catches its own exceptions and shows them as alerts instead of
 * throwing.
 */
using ValviLin.Droid.WSCorreios;
using ValviLin.Regras;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ValviLin.Componentes
{
    public partial class AlterarCliente : ContentPage
    {
        /// <summary>
        /// Id of the customer being edited, set once in the constructor; MontaObjetoCliente uses it
        /// both as the saved ID_Pessoa and to find the stored record whose fixed fields are carried
        /// over.
        /// </summary>
        long ID_Cliente_Atual = 0;
        public AlterarCliente(long ID_Cliente)
        {
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "Salvar.png",
                Command = new Command(Gravar)
            });

            InitializeComponent();

            // The pickers get their sources before the customer is loaded, because
            // PreencheDadosTela selects items by matching against these sources and iterates the
            // group and line-of-business ItemsSource directly; a null source there would throw and
            // end the fill with an alert.
            CarregarTipoLogradouro();
            CarregarUFs();
            CarregarGrupos_Clientes();
            CarregarRamos_Atividade();

            ID_Cliente_Atual = ID_Cliente;
            // The id is stored before loading so it is already set when Gravar later rebuilds the
            // record.
            CarregarDadosCliente(ID_Cliente);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (object sender, EventArgs e) => { LimparCEP(); };
            cmdApagaCEP.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void CarregarDadosCliente(long ID_Cliente)
        {
            try
            {
                clsDB_Cliente cliente = new clsDB_Cliente();
                using (clsDB_ClienteRegras regra = new clsDB_ClienteRegras())
                {
                    // Looks the customer up in the in-memory global list rather than the database;
                    // List.Find returns null when no entry has that id, and the fields then stay
                    // blank.
                    cliente = Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == ID_Cliente);
                }

                if (cliente != null)
                {
                    PreencheDadosTela(cliente);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarDadosCliente", ex.Message, "OK");
            }
        }

        private void PreencheDadosTela(clsDB_Cliente cliente)
        {
            try
            {
                // The label text is turned back into "J" or "F" by MontaObjetoCliente, so both
                // methods must use the same "Pessoa Jurídica" wording.
                lblTipoPessoa.Text = cliente.TipoPessoa == "J" ? "Pessoa Jurídica" : "Pessoa Física";
                lblCPF_CPNJ.Text = cliente.CPF_CNPJ;
                txtRazaoSocial.Text = cliente.RazaoSocial;
                txtNomeFantasia.Text = cliente.NomeFantasia;
                txtIE.Text = cliente.IE;
                txtIM.Text = cliente.IM;
                txtRG.Text = cliente.RG;
                txtCEP.Text = cliente.CEP;
                // Type and city are uppercased so they match the uppercase entries the pickers are
                // given; a value with no matching entry leaves that picker without a selection.
                pckTipoLogradouro.SelectedItem = cliente.TipoLogradouro.ToUpper();
                txtLogradouro.Text = cliente.Logradouro;
                txtNumero.Text = cliente.Numero;
                txtComplemento.Text = cliente.Complemento;
                txtBairro.Text = cliente.Bairro;
                // The UF is set before the city, since the city can only be selected from the list
                // that belongs to the chosen UF.
                pckUF.SelectedItem = cliente.UF;
                pckCidade.SelectedItem = cliente.Cidade.ToUpper();
                txtTelefone.Text = cliente.TelefonePrincipal;
                txtCelular.Text = cliente.CelularPrincipal;
                txtEmail.Text = cliente.EmailPrincipal;
                txtObservacoes.Text = cliente.Observacoes;

                // Cleared first so that when no group matches the customer's id the picker shows
                // nothing; the loop has no break, so if several items share the id the last one
                // stays selected.
                pckGrupo_Cliente.SelectedIndex = -1;
                foreach (clsDB_Grupos_Clientes g in pckGrupo_Cliente.ItemsSource)
                {
                    if (g.ID == cliente.IDGrupoCliente)
                    {
                        pckGrupo_Cliente.SelectedItem = g;
                    }
                }

                // Same rule as the group picker: reset, then select the item whose ID equals the
                // customer's line of business, or none.
                pckRamo_Atividade.SelectedIndex = -1;
                foreach (clsDB_Ramo_Atividade g in pckRamo_Atividade.ItemsSource)
                {
                    if (g.ID == cliente.ID_Ramo_Atividade)
                    {
                        pckRamo_Atividade.SelectedItem = g;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em PreencheDadosTela", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Shares the global group list with the picker instead of copying it.
        /// </summary>
        private async void CarregarGrupos_Clientes()
        {
            try
            {
                pckGrupo_Cliente.ItemsSource = Globais.ListagemGrupos_Clientes;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [CarregarGrupos_Clientes]", ex.Message, "OK");
            }
        }

        private async void CarregarRamos_Atividade()
        {
            try
            {
                pckRamo_Atividade.ItemsSource = Globais.ListagemRamos_Atividade;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [CarregarRamos_Atividade]", ex.Message, "OK");
            }
        }

        private void CarregarUFs()
        {
            try
            {
                // The order of this UF list is what pckUF_SelectedIndexChanged relies on to find
                // each state's cities by index.
                pckUF.ItemsSource = Cidades.RetornaListaUF();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarUFs", ex.Message, "OK");
            }
        }

        private void CarregarTipoLogradouro()
        {
            try
            {
                pckTipoLogradouro.ItemsSource = TipoLogradouro.RetornaListaTipoLogradouro();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarTipoLogradouro", ex.Message, "OK");
            }
        }

        public void txtCEP_Changed(object sender, EventArgs e)
        {
            try
            {
                var evt = e as TextChangedEventArgs;
                // Reassigning entry.Text below raises this event again; on that second pass the
                // text is already formatted, so the comparison at the end stops further changes.
                if (evt.NewTextValue != evt.OldTextValue)
                {
                    var entry = (Entry)sender;
                    // Keeps digits only, pads to eight, cuts longer input to eight, inserts the
                    // dash after the fifth digit, then trims the padding. For example, "12345678"
                    // becomes "12345-678", "123456" becomes "12345-6", "123" gives "123  -   " and
                    // trims to "123", and "1234567890" is cut to "12345-678".
                    string s = Regex.Replace(evt.NewTextValue, "[^0-9]", "");
                    s = s.PadRight(8);
                    if (s.Length > 8)
                        s = s.Remove(8);
                    s = s.Insert(5, "-").TrimEnd(' ', '-');
                    if (entry.Text != s)
                        entry.Text = s;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em txtCPF_CPNJ_Changed", ex.Message, "OK");
            }
        }

        async void cmdBuscarCEP_Click(object sender, EventArgs e)
        {
            try
            {
                // A null CEP is not equal to "" either, so it also goes to the lookup; only an
                // empty string takes the blank branch.
                if(txtCEP.Text != "")
                {
                    AtendeClienteService ws = new AtendeClienteService();
                    // Synchronous web service call; any failure, including no connection or an
                    // address the service cannot resolve, ends in the generic alert in the catch
                    // block.
                    enderecoERP endereco = ws.consultaCEP(txtCEP.Text);

                    // Splits the street on spaces and treats the first word as the street type.
                    // For example, "Rua das Flores" selects "RUA" and leaves "das Flores" as the
                    // street name.
                    string[] split = endereco.end.Split(new Char[] { ' ' });
                    pckTipoLogradouro.SelectedItem = split[0].ToUpper(); //pegando apenas a 1ª palavra (tipo logradouro)
                    // Only the leading "first word + space" is removed; a later repeat of the word
                    // stays in the street name.
                    txtLogradouro.Text = new Regex(Regex.Escape(split[0] + " ")).Replace(endereco.end, "", 1); //removendo a 1ª palavra (tipo logradouro)
                    txtComplemento.Text = endereco.complemento;
                    txtBairro.Text = endereco.bairro;
                    pckUF.SelectedItem = endereco.uf;
                    pckCidade.SelectedItem = endereco.cidade.ToUpper();
                }
                else if(txtCEP.Text == "")
                {
                    // After the warning every address field is cleared, including the number,
                    // which the lookup itself never fills.
                    await DisplayAlert("CEP em branco", "Digite um CEP para buscar", "OK");

                    pckTipoLogradouro.SelectedItem = null;
                    txtLogradouro.Text = "";
                    txtNumero.Text = "";
                    txtComplemento.Text = "";
                    txtBairro.Text = "";
                    pckUF.SelectedItem = null;
                    pckCidade.SelectedItem = null;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível buscar o CEP. Verifique:\r\n1 - Conexão com Internet.\r\n2 - Digite somente CEP's específicos.", "OK");
            }
        }

        /// <summary>
        /// Fills the caller's object in place and returns true only if every step ran; a failure
        /// midway returns false with an alert and leaves the object partly filled.
        /// </summary>
        private bool MontaObjetoCliente(ref clsDB_Cliente cliente)
        {
            bool ok = false;
            try
            {
                cliente.ID_Pessoa = ID_Cliente_Atual;
                // The ERP id, the address id and the registration date are kept from the stored
                // customer; -1 marks a missing group or line of business.
                clsDB_Cliente original = Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == ID_Cliente_Atual);
                // If the stored customer is no longer in the global list, original is null, this
                // line throws, and the method returns false.
                cliente.ID_Pessoa_ERP = original.ID_Pessoa_ERP;
                cliente.TipoPessoa = lblTipoPessoa.Text == "Pessoa Jurídica" ? "J" : "F";
                cliente.RazaoSocial = txtRazaoSocial.Text;
                cliente.NomeFantasia = txtNomeFantasia.Text;
                cliente.TelefonePrincipal = txtTelefone.Text;
                cliente.CelularPrincipal = txtCelular.Text;
                // The Nextel field has no control on this page and is always saved blank.
                cliente.Nextel = "";
                cliente.EmailPrincipal = txtEmail.Text;
                cliente.CPF_CNPJ = lblCPF_CPNJ.Text;
                cliente.IE = txtIE.Text;
                cliente.IM = txtIM.Text;
                cliente.Observacoes = txtObservacoes.Text;
                cliente.DataCadastro = original.DataCadastro;
                cliente.RG = txtRG.Text;
                cliente.ID_Endereco = original.ID_Endereco;
                cliente.TipoEndereco = 1;
                // These picker reads throw if nothing is selected; ValidaDados checks the same
                // three pickers first, so Gravar reaches this point only with selections present.
                cliente.TipoLogradouro = pckTipoLogradouro.SelectedItem.ToString().ToUpper();
                cliente.Logradouro = txtLogradouro.Text;
                cliente.Numero = txtNumero.Text;
                cliente.Complemento = txtComplemento.Text;
                cliente.Bairro = txtBairro.Text;
                cliente.UF = pckUF.SelectedItem.ToString();
                cliente.Cidade = pckCidade.SelectedItem.ToString();
                cliente.CEP = txtCEP.Text;

                // These flags mark the record as changed and not deleted for whatever later reads
                // the stored customer.
                cliente.ClienteExcluido = false;
                cliente.ClienteAlterado = true;

                if (pckGrupo_Cliente.SelectedItem != null)
                {
                    clsDB_Grupos_Clientes grupo = (clsDB_Grupos_Clientes)pckGrupo_Cliente.SelectedItem;
                    cliente.IDGrupoCliente = grupo.ID;
                }
                else
                {
                    cliente.IDGrupoCliente = -1;
                }

                if (pckRamo_Atividade.SelectedItem != null)
                {
                    clsDB_Ramo_Atividade ramo = (clsDB_Ramo_Atividade)pckRamo_Atividade.SelectedItem;
                    cliente.ID_Ramo_Atividade = ramo.ID;
                }
                else
                {
                    cliente.ID_Ramo_Atividade = -1;
                }

                ok = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em MontaObjetoCliente", ex.Message, "OK");
            }
            return ok;
        }

        /// <summary>
        /// Checks the required fields in a fixed order and stops at the first empty one, showing
        /// its message. The alert is not awaited, so the method returns false before the user
        /// closes it. Complement, mobile, notes, IE, IM and RG are optional.
        /// </summary>
        public bool ValidaDados()
        {
            bool ok = false;
            try
            {
                if (string.IsNullOrEmpty(txtRazaoSocial.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Razão Social.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtCEP.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo CEP.", "OK");
                    return ok;
                }
                else if (pckTipoLogradouro.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Tipo Logradouro.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtLogradouro.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Logradouro.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtNumero.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Número.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtBairro.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Bairro.", "OK");
                    return ok;
                }
                else if (pckUF.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo UF.", "OK");
                    return ok;
                }
                else if (pckCidade.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Cidade.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtTelefone.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Telefone.", "OK");
                    return ok;
                }
                else if (string.IsNullOrEmpty(txtEmail.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo E-mail.", "OK");
                    return ok;
                }
                ok = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ValidaDados", ex.Message, "OK");
            }
            return ok;
        }

        /// <summary>
        /// Runs from the save toolbar item. Nothing is saved unless both validation and object
        /// building succeed, and each of them has already shown its own message when it fails.
        /// </summary>
        private void Gravar()
        {
            try
            {
                if (ValidaDados())
                {
                    clsDB_Cliente cliente = new clsDB_Cliente();
                    if (MontaObjetoCliente(ref cliente))
                    {
                        // Atualizar shows its own error and returns false; the page then stays
                        // open with what was typed.
                        if (!Atualizar(cliente))
                            return;

                        // The alert is not awaited, so the navigation below runs while it is still
                        // showing.
                        DisplayAlert("Sucesso", "Registro Alterado com Sucesso.", "OK");
                        //limpar a pilha para evitar q o cliente continue com os mesmos dados em tela
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
                        // With a stack of [A, B, C, this], the first removal takes B and the
                        // second takes C, leaving [A, this]. The new list page is then put before
                        // this page and PopAsync closes this page, ending at [A,
                        // ListagemClientes]. The stack must hold at least three pages for the
                        // indexes to be valid.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        //recarregar a listagem de clientes
                        Navigation.InsertPageBefore(new ListagemClientes(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                        //voltar para listagem de clientes
                        Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Gravar", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Saves the customer, then replaces the whole global list with a fresh read, so the list
        /// page and later edits see stored values instead of the old in-memory copies. Returns
        /// false with an alert if the save or the reload throws.
        /// </summary>
        public bool Atualizar(clsDB_Cliente cliente)
        {
            try
            {
                using clsDB_ClienteRegras regra = new clsDB_ClienteRegras();
                regra.Atualizar(cliente);

                Globais.ListagemClientesAPP = regra.GetListagem("");
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em Atualizar", ex.Message, "OK");
                return false;
            }
        }

        private void pckUF_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Globais.Estados is parsed again on every UF change; a malformed string throws
                // and is reported by the catch block.
                JObject json = JsonConvert.DeserializeObject<JObject>(Globais.Estados);
                int index = pckUF.SelectedIndex;
                // A cleared UF (index -1) has no cities: the list is emptied and no lookup runs.
                if (index < 0)
                {
                    pckCidade.Items.Clear();
                    return;
                }
                // The city list is looked up by position, so the order of pckUF.ItemsSource must
                // match the order of "estados" in Globais.Estados.
                List<JToken> jsonRt = json.SelectToken("estados[" + index + "].cidades").ToList();

                // Emptied before refilling so cities of the previous state do not stay in the
                // list.
                pckCidade.Items.Clear();

                foreach (var city in jsonRt)
                {
                    // Cities are uppercased to match the uppercase values that PreencheDadosTela
                    // and the CEP lookup select.
                    pckCidade.Items.Add(city.ToString().ToUpper());
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Clears only the CEP; unlike the blank-CEP search, the address fields keep their values.
        /// </summary>
        public void imgApagarCEP_Focused()
        {
            try
            {
                txtCEP.Text = "";
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em imgApagarCEP_Focused", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Called by the tap recognizer attached to cmdApagaCEP in the constructor; like
        /// imgApagarCEP_Focused, it empties only the CEP box.
        /// </summary>
        public void LimparCEP()
        {
            try
            {
                txtCEP.Text = "";
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em LimparCEP", ex.Message, "OK");
            }
        }
    }
}
