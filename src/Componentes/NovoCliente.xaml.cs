/*
 * Collects a new customer's data on a form and saves it. As the user types, it formats the
 * CPF/CNPJ and CEP, and it can fill address fields from a CEP lookup or company data from a CNPJ
 * web API. The constructor fills the pickers from fixed lists and Globais, wires the save toolbar
 * item to Gravar, and wires the clear icons to LimparCEP and LimparCNPJ. Gravar runs ValidaDados,
 * MontaObjetoCliente and Incluir in that order, stops at the first false, and then swaps this page
 * for a new ListagemClientes. The person type picks the document mask and the UF index picks the
 * cities in pckCidade, so any code that fills the address must set UF before city.
 */
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValviLin.Droid.WSCorreios;
using ValviLin.Regras;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes
{
    public partial class NovoCliente : ContentPage
    {
        /// <summary>
        /// Raised only through onPropertyChanged and reaches only handlers attached to this
        /// lower-case event; it is separate from the PropertyChanged event the page inherits from
        /// BindableObject.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        protected void onPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set from the constructor argument; when true, Gravar also removes the page directly
        /// below this one before showing the client list.
        /// </summary>
        private Boolean ExistePaginaAnterior;

        public NovoCliente(Boolean PaginaAnterior = false)
        {
            ToolbarItems.Add(new ToolbarItem { Icon = "Salvar.png", Command = new Command(Gravar) });

            // Must run before the loaders below, because they use the named pickers and entries
            // that InitializeComponent creates from the XAML.
            InitializeComponent();

            ExistePaginaAnterior = PaginaAnterior;

            // Each loader catches its own errors and shows an alert, so one list failing to load
            // does not stop the others.
            CarregarTipoPessoa();
            CarregarTipoLogradouro();
            CarregarUFs();
            CarregarGrupos_Clientes();
            CarregarRamos_Atividade();

            //-- Incluindo evento para Apagar campo CEP
            var tgrApagaCEP = new TapGestureRecognizer();
            // Tapping the clear icons empties the field through LimparCEP or LimparCNPJ, which
            // fires the matching Changed handler with empty text.
            tgrApagaCEP.Tapped += (sender, e) => { LimparCEP(); };
            cmdApagaCEP.GestureRecognizers.Add(tgrApagaCEP);

            var tgrApagaCNPJ = new TapGestureRecognizer();
            tgrApagaCNPJ.Tapped += (sender, e) => { LimparCNPJ(); };
            cmdApagaCNPJ.GestureRecognizers.Add(tgrApagaCNPJ);

            // The XAML bindings resolve against the page itself.
            BindingContext = this;
            IsBusy = false;
        }

        private void CarregarTipoPessoa()
        {
            try
            {
                // The codes F and J are the values that txtCPF_CPNJ_Changed and
                // cmdBuscarCNPJ_Click compare against, so changing them here breaks those checks.
                var lstTipoPessoa = new System.Collections.Generic.List<TipoPessoa>();

                // The variable gets a fresh instance before the second entry is filled, so the two
                // list items are distinct objects.
                var oTipoPessoa = new TipoPessoa();

                //-- Adicionando Pessoa Física
                oTipoPessoa.Codigo = "F";
                oTipoPessoa.Descricao = "Pessoa Física";
                lstTipoPessoa.Add(oTipoPessoa);

                //-- Adicionando Pessoa Jurídica
                oTipoPessoa = new TipoPessoa();
                oTipoPessoa.Codigo = "J";
                oTipoPessoa.Descricao = "Pessoa Jurídica";
                lstTipoPessoa.Add(oTipoPessoa);

                //-- Adicionando a ListView
                pckTipoPessoa.ItemsSource = lstTipoPessoa;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarTipoPessoa", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The picker's items are cast back to clsDB_Grupos_Clientes in MontaObjetoCliente, so the
        /// global list must hold that type.
        /// </summary>
        private async void CarregarGrupos_Clientes()
        {
            try
            {
                //-- Adicionando Grupos de Clientes
                pckGrupo_Cliente.ItemsSource = Globais.ListagemGrupos_Clientes;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [CarregarGrupos_Clientes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The picker's items are cast back to clsDB_Ramo_Atividade in MontaObjetoCliente, so the
        /// global list must hold that type.
        /// </summary>
        private async void CarregarRamos_Atividade()
        {
            try
            {
                //-- Adicionando Ramos de Atividade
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
                // The order of this list matters: pckUF_SelectedIndexChanged uses the picked index
                // as the position in the estados array of Globais.Estados.
                pckUF.ItemsSource = Cidades.RetornaListaUF();
            }
            catch(Exception ex)
            {
                DisplayAlert("Erro em CarregarUFs", ex.Message, "OK");
            }
        }

        private void CarregarTipoLogradouro()
        {
            try
            {
                // CarregaCEP and Carregar_Dados_CNPJ select entries in this picker by the
                // upper-cased street type text.
                pckTipoLogradouro.ItemsSource = TipoLogradouro.RetornaListaTipoLogradouro();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em CarregarTipoLogradouro", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Keeps only the digits and lays them into the mask for the chosen person type as the user
        /// types; without a chosen type, any text is rejected with an alert. Writing entry.Text
        /// fires this handler again, and the second pass produces the same string, so the
        /// inequality check ends the loop.
        /// </summary>
        public void txtCPF_CPNJ_Changed(object sender, EventArgs e)
        {
            try
            {
                if (pckTipoPessoa.SelectedItem != null && txtCPF_CPNJ.Text != "")
                {
                    //-- Verifica o Tipo de Pessoa Selecionado
                    var eTextChange = (e as TextChangedEventArgs);
                    TipoPessoa xTipoPessoa = (TipoPessoa)pckTipoPessoa.SelectedItem;

                    //-- Faz as validações de acordo com o Tipo de Pessoa
                    if (xTipoPessoa.Codigo == "F") //-- Pessoa Física
                    {
                        if (eTextChange.NewTextValue != eTextChange.OldTextValue)
                        {
                            var entry = (Entry)sender;
                            string sFormatado = System.Text.RegularExpressions.Regex.Replace(eTextChange.NewTextValue, "[^0-9]", "");

                            // Padding to 11 keeps every Insert index inside the string even when
                            // one digit is typed; TrimEnd later removes the spaces and any
                            // trailing separators.
                            sFormatado = sFormatado.PadRight(11);

                            // Digits beyond the eleventh, for example from a paste, are dropped.
                            if (sFormatado.Length > 11)
                                sFormatado = sFormatado.Remove(11);

                            // Worked example: 12345678901 becomes 123.45678901, then
                            // 123.456.78901, then 123.456.789-01. For the partial 1234, the
                            // inserted separators end up behind the digits among the padding, and
                            // TrimEnd leaves 123.4.
                            sFormatado = sFormatado.Insert(3, ".").Insert(7, ".").Insert(11, "-").TrimEnd(' ', '.', '-');

                            if (entry.Text != sFormatado)
                                entry.Text = sFormatado;
                        }
                    }
                    else if (xTipoPessoa.Codigo == "J") //-- Pessoa Jurídica
                    {
                        if (eTextChange.NewTextValue != eTextChange.OldTextValue)
                        {
                            var entry = (Entry)sender;
                            string sFormatado = System.Text.RegularExpressions.Regex.Replace(eTextChange.NewTextValue, "[^0-9]", "");

                            // Same padding approach as the CPF branch, sized for the 14 digits of
                            // a CNPJ.
                            sFormatado = sFormatado.PadRight(14);

                            if (sFormatado.Length > 14)
                                sFormatado = sFormatado.Remove(14);

                            // Worked example: 12345678000195 becomes 12.345678000195, then
                            // 12.345.678000195, then 12.345.678/000195, and finally
                            // 12.345.678/0001-95.
                            sFormatado = sFormatado.Insert(2, ".").Insert(6, ".").Insert(10, "/").Insert(15, "-").TrimEnd(' ', '.', '/', '-');

                            if (entry.Text != sFormatado)
                                entry.Text = sFormatado;
                        }
                    }
                }
                else
                {
                    if (txtCPF_CPNJ.Text != "")
                    {
                        // Clearing the text fires this handler again with empty text, which falls
                        // through without a second alert.
                        DisplayAlert("Alerta", "Selecione o Tipo de Pessoa.", "OK");
                        txtCPF_CPNJ.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em txtCPF_CPNJ_Changed", ex.Message, "OK");
            }
        }

        public void txtCEP_Changed(object sender, EventArgs e)
        {
            try
            {
                var eTextChange = (e as TextChangedEventArgs);

                if (eTextChange.NewTextValue != eTextChange.OldTextValue)
                {
                    var entry = (Entry)sender;
                    string sFormatado = System.Text.RegularExpressions.Regex.Replace(eTextChange.NewTextValue, "[^0-9]", "");

                    sFormatado = sFormatado.PadRight(8);

                    if (sFormatado.Length > 8)
                        sFormatado = sFormatado.Remove(8);

                    // Same digits-only mask as the CPF branch, sized for the 8-digit CEP: 01310100
                    // becomes 01310-100. An empty field stays empty because the padded dash is
                    // trimmed and the text is not rewritten.
                    sFormatado = sFormatado.Insert(5, "-").TrimEnd(' ', '-');

                    if (entry.Text != sFormatado)
                        entry.Text = sFormatado;
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em txtCPF_CPNJ_Changed", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Saves the client, then links it to the given company, then mirrors both records in the
        /// global in-memory lists. Returns false, after its alert, when any of it fails.
        /// </summary>
        public bool Incluir(clsDB_Cliente cliente,long iIDEmpresa)
        {
            try
            {
                clsDB_ClienteRegras regras = new clsDB_ClienteRegras();

                //-- Inclui Objeto no Banco de Dados
                regras.Inserir(cliente);

                //-- Incluindo Vinculo do cliente com a Empresa Atual
                var objVinculoCliente      = new Vinculo_Pessoas();
                var objVinculoClienteRegra = new Vinculo_Pessoas_Regras();
                // The link reads ID_Pessoa from the object after Inserir has run, so the client
                // insert must come before the link insert.
                objVinculoCliente.ID_Pessoa  = cliente.ID_Pessoa;
                objVinculoCliente.ID_Empresa = iIDEmpresa;
                objVinculoClienteRegra.Inserir(objVinculoCliente);

                //-- Adicionando na lista de memória Global
                Globais.ListagemClientesAPP.Add(cliente);
                // The in-memory lists change only after both inserts return, so a failed insert
                // leaves them as they were.
                Globais.Listagem_Vinculos_Pessoas.Add(objVinculoCliente);
                return true;
            }

            catch (Exception ex)
            {
                DisplayAlert("Erro em Incluir", ex.Message, "OK");
                return false;
            }
        }

        /// <summary>
        /// Checks the required fields in form order, stops at the first gap and shows one alert for
        /// it. DisplayAlert is not awaited, so the method returns false while the alert is still
        /// open. Storage and the global client/seller list are queried only after every field
        /// passes.
        /// </summary>
        public Boolean ValidaDados()
        {
            Cliente_Vendedor objCliente_Vendedor = new Cliente_Vendedor();   //-- Verifica qual vendedor o cliente está vinculado
            var objVendedorVenda = new Entregadores_Vendedores();
            var objVendedorVendaRegras = new Entregadores_VendedoresRegras();

            Boolean blnRetorno = false;

            try
            {
                //-- Verifica se o cliente já está cadastrado no cadastro de clientes APP.
                var db_clientes = new clsDB_ClienteRegras();

                if (pckTipoPessoa.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Tipo Pessoa.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtCPF_CPNJ.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo CNPJ/CPF.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtRazaoSocial.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Razão Social.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtCEP.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo CEP.", "OK");
                    return blnRetorno;
                }
                if (pckTipoLogradouro.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Tipo Logradouro.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtLogradouro.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Logradouro.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtNumero.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Número.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtBairro.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Bairro.", "OK");
                    return blnRetorno;
                }
                if (pckUF.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo UF.", "OK");
                    return blnRetorno;
                }
                if (pckCidade.SelectedItem == null)
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Cidade.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtTelefone.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo Telefone.", "OK");
                    return blnRetorno;
                }
                if (String.IsNullOrEmpty(txtEmail.Text))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo E-mail.", "OK");
                    return blnRetorno;
                }
                // The e-mail check only requires an @ somewhere in the text.
                if (!txtEmail.Text.Contains("@"))
                {
                    DisplayAlert("BrivobexPedidos", "Preencha o campo E-mail corretamente.", "OK");
                    return blnRetorno;
                }

                //-- Verifica se já existe cliente cadastrado no aplicativo
                if (db_clientes.ExisteClienteCNPJ(txtCPF_CPNJ.Text) > 0)
                {
                    DisplayAlert("BrivobexPedidos", "Já existe um cadastro com esse CPF/CNPJ.", "OK");
                    return blnRetorno;
                }

                //-- Verifica se o cliente já está vinculado a outro representante
                objCliente_Vendedor = Globais.ListagemClientes_x_Vendedores.Find(c => c.CPF_CNPJ_Cliente == txtCPF_CPNJ.Text);
                // Find compares CPF_CNPJ_Cliente with the masked text by exact string equality. A
                // link to the current seller is accepted; only a link to another seller blocks the
                // save, and the alert names that seller.
                if (objCliente_Vendedor != null)
                {
                    //-- Verifica se é o mesmo vendedor, mesmo não sendo, não deixar o cadastro
                    if (objCliente_Vendedor.ID_Vendedor != Globais.ID_Vendedor_Atual)
                    {
                        //-- Montando objeto de Vendedor/Representante
                        objVendedorVenda = objVendedorVendaRegras.GetObjeto(objCliente_Vendedor.ID_Vendedor);

                        //-- Enviando mensagem que o cliente já está vinculado a outro vendedor/representante
                        DisplayAlert("BrivobexPedidos", "Esse Cliente não pode ser cadastrado, pois já está vinculado ao Vendedor: " + objVendedorVenda.RazaoSocial, "OK");
                        return blnRetorno;
                    }
                }

                // Reached only when every check above passed; an exception leaves the result false
                // after its alert.
                blnRetorno = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ValidaDados", ex.Message, "OK");
            }

            return blnRetorno;
        }

        /// <summary>
        /// Each step shows its own alert and returns false or bails out on failure, so the success
        /// message appears only after validation, object building and both inserts have all
        /// succeeded.
        /// </summary>
        private async void Gravar()
        {
            try
            {
                if (ValidaDados())
                {
                    clsDB_Cliente objCliente = new clsDB_Cliente();

                    if (MontaObjetoCliente(ref objCliente))
                    {
                        //-- Inclui no banco de Dados
                        if (!Incluir(objCliente,Globais.ID_Empresa_Atual))
                            return;

                        await DisplayAlert("Sucesso", "Registro Incluído com Sucesso.", "OK");

                        // This removal must happen before the insert below, because both locate
                        // pages by counting from the end of the stack.
                        if (ExistePaginaAnterior)
                        {
                            // Worked example with ExistePaginaAnterior true: the stack Home,
                            // ListagemClientes, NovoCliente loses that ListagemClientes, a new
                            // ListagemClientes is inserted below this page, and the pop leaves
                            // Home, ListagemClientes, so the user returns to a newly created list
                            // page.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        }

                        //-- Redirecionar para pagina de listagem de cliente
                        Navigation.InsertPageBefore(new ListagemClientes(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em Gravar", ex.Message, "OK");
            }
        }

        private async void cmdBuscarCEP_Click(object sender, EventArgs e)
        {
            try
            {
                // Any failure inside CarregaCEP, including the service call, ends here with one
                // generic message instead of the exception text.
                await CarregaCEP();
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível buscar o CEP. Verifique:\r\n1 - Conexão com Internet.\r\n2 - Digite somente CEP's específicos.", "OK");
            }
        }

        /// <summary>
        /// Calls the address service synchronously with the masked CEP and spreads the reply over
        /// the address fields. An empty CEP instead shows an alert and clears those fields.
        /// </summary>
        public async Task CarregaCEP()
        {
            try
            {
                if (txtCEP.Text != "")
                {
                    AtendeClienteService correios = new AtendeClienteService();
                    enderecoERP endereco = correios.consultaCEP(txtCEP.Text);

                    //-- Preencher os campos do form
                    string[] strLogradouro = endereco.end.Split(' ');

                    // The first word of the street becomes the street type: for Rua das Flores,
                    // the picker gets RUA and txtLogradouro keeps das Flores.
                    pckTipoLogradouro.SelectedItem = strLogradouro[0].ToUpper();
                    // This removes that first word and its trailing space from the street text,
                    // and no later repeat of the word.
                    txtLogradouro.Text = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(strLogradouro[0] + " ")).Replace(endereco.end, "", 1);
                    txtComplemento.Text = endereco.complemento;
                    txtBairro.Text = endereco.bairro;
                    // UF must be set before city: the UF change refills pckCidade with upper-cased
                    // names, which the upper-cased city then matches.
                    pckUF.SelectedItem = endereco.uf;
                    pckCidade.SelectedItem = endereco.cidade.ToUpper();
                }
                else
                {
                    if (txtCEP.Text == "")
                    {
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
            }
            catch (Exception ex)
            {
                // Rethrows with the message only, so the click handler receives a plain Exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the caller's object with a new one built from the form. It relies on
        /// ValidaDados having run first, because the required pickers are read with ToString and
        /// would throw if nothing were selected. On failure it returns false after an alert.
        /// </summary>
        private Boolean MontaObjetoCliente(ref clsDB_Cliente cliente)
        {
            Boolean blnRetorno = false;

            TipoPessoa objTipoPessoa;

            objTipoPessoa = (TipoPessoa)pckTipoPessoa.SelectedItem;

            try
            {
                //-- Cria o cliente
                cliente = new clsDB_Cliente()
                {
                    ID_Pessoa_ERP       = -1,     
                    TipoPessoa          = objTipoPessoa.Codigo,
                    RazaoSocial         = txtRazaoSocial.Text,
                    NomeFantasia        = txtNomeFantasia.Text,
                    TelefonePrincipal   = txtTelefone.Text,
                    CelularPrincipal    = txtCelular.Text,
                    Nextel              = "",
                    EmailPrincipal      = txtEmail.Text,

                    CPF_CNPJ = txtCPF_CPNJ.Text,
                    IE = txtIE.Text,
                    IM = txtIM.Text,
                    Observacoes = txtObservacoes.Text,
                    DataCadastro = DateTime.Now,
                    RG = txtRG.Text,

                    ID_Endereco = -1,
                    TipoEndereco = 1,

                    TipoLogradouro  = pckTipoLogradouro.SelectedItem.ToString().ToUpper(),
                    Logradouro      = txtLogradouro.Text,
                    Numero          = txtNumero.Text,
                    Complemento     = txtComplemento.Text,
                    Bairro          = txtBairro.Text,
                    UF              = pckUF.SelectedItem.ToString(),
                    Cidade          = pckCidade.SelectedItem.ToString(),
                    CEP             = txtCEP.Text,
                    ClienteExcluido = false,
                    ClienteAlterado = true
                };

                // Group and activity are optional; -1 is stored in each field when nothing is
                // picked.
                if (pckGrupo_Cliente.SelectedItem != null)
                {
                    clsDB_Grupos_Clientes oGruposClientes = (clsDB_Grupos_Clientes)pckGrupo_Cliente.SelectedItem;
                    cliente.IDGrupoCliente = oGruposClientes.ID;
                }
                else
                {
                    cliente.IDGrupoCliente = -1;
                }

                if (pckRamo_Atividade.SelectedItem != null)
                {
                    clsDB_Ramo_Atividade oRamoAtividade = (clsDB_Ramo_Atividade)pckRamo_Atividade.SelectedItem;
                    cliente.ID_Ramo_Atividade = oRamoAtividade.ID;
                }
                else
                {
                    cliente.ID_Ramo_Atividade = -1;
                }

                blnRetorno = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em MontaObjetoCliente", ex.Message, "OK");
            }
            return blnRetorno;
        }

        private async void cmdBuscarCNPJ_Click(object sender, EventArgs e)
        {
            try
            {
                TipoPessoa oTipoPessoa = new TipoPessoa();

                oTipoPessoa = (TipoPessoa)pckTipoPessoa.SelectedItem;

                // If no type is selected, the cast yields null and this line throws. The catch
                // below reports it. An empty CNPJ is asked for before any lookup.
                if (oTipoPessoa.Codigo == "J" && txtCPF_CPNJ.Text != "")
                {
                    // Only a legal person with a number typed reaches the web lookup; a physical
                    // person gets an explanation instead.
                    await Buscar_CNPJ();
                }
                else if (oTipoPessoa.Codigo == "F")
                {
                    await DisplayAlert("BrivobexPedidos", "A função de Buscar CNPJ funciona somente para pessoas Jurídicas.", "OK");
                }
                else if (txtCPF_CPNJ.Text == "")
                {
                    await DisplayAlert("BrivobexPedidos", "Preencha o campo CNPJ para Buscar o CNPJ.", "OK");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em cmdBuscarCNPJ_Click", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Locks the form for the length of the request and unlocks it on both the success and the
        /// failure path, so a failed lookup still leaves the fields enabled.
        /// </summary>
        private async Task Buscar_CNPJ()
        {
            try
            {
                await Bloqueia_Tela();

                await Carregar_Dados_CNPJ();

                await Desbloqueia_Tela();
            }
            catch (Exception ex)
            {
                await Desbloqueia_Tela();
                await DisplayAlert("Erro em [Buscar_CNPJ]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Disables the same controls that Desbloqueia_Tela enables again, so the two lists must be
        /// kept in step. The group and activity pickers and cmdApagaCNPJ are in neither list.
        /// </summary>
        private async Task Bloqueia_Tela()
        {
            try
            {
                pckTipoPessoa.IsEnabled     = false;
                txtCPF_CPNJ.IsEnabled       = false;
                cmdBuscarCNPJ.IsEnabled     = false;
                txtRazaoSocial.IsEnabled    = false;
                txtNomeFantasia.IsEnabled   = false;
                txtIE.IsEnabled             = false;
                txtIM.IsEnabled             = false;
                txtRG.IsEnabled             = false;
                txtCEP.IsEnabled            = false;
                cmdApagaCEP.IsEnabled       = false;
                cmdBuscarCEP.IsEnabled      = false;
                pckTipoLogradouro.IsEnabled = false;
                txtLogradouro.IsEnabled     = false;
                txtNumero.IsEnabled         = false;
                txtComplemento.IsEnabled    = false;
                txtBairro.IsEnabled         = false;
                pckUF.IsEnabled             = false;
                pckCidade.IsEnabled         = false;
                txtTelefone.IsEnabled       = false;
                txtCelular.IsEnabled        = false;
                txtEmail.IsEnabled          = false;
                txtObservacoes.IsEnabled    = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Bloqueia_Tela]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Errors are not caught here; they go to Buscar_CNPJ, which unlocks the form and shows
        /// them. The request path carries the CNPJ as digits only, so 12.345.678/0001-95 is sent as
        /// 12345678000195, followed by the current company ID.
        /// </summary>
        private async Task Carregar_Dados_CNPJ()
        {
            using HttpClient client = new HttpClient();
            using HttpResponseMessage response = await client.GetAsync(Globais.URLBase_API + "/api/cnpj/YOUR_API_KEY/" + Globais.SomenteNumeros(txtCPF_CPNJ.Text) + "/" + Globais.ID_Empresa_Atual);

            // The body is read before the status check but is used only on the success branch.
            string json = await response.Content.ReadAsStringAsync();



            if (response.IsSuccessStatusCode)
            {
                // The API may send the object as an escaped JSON string; AjustaJson unwraps it so
                // the deserializer sees a real object instead of a string.
                json = Globais.AjustaJson(json);

                Regras.clsDadosCNPJ objCNPJ = JsonConvert.DeserializeObject<Regras.clsDadosCNPJ>(json);

                //-- Preencher os campos
                txtRazaoSocial.Text = objCNPJ.RazaoSocial;
                txtNomeFantasia.Text = objCNPJ.NomeFantasia;
                // IE and CEP are stripped to digits; writing txtCEP.Text then fires
                // txtCEP_Changed, which applies the mask again.
                txtIE.Text = Globais.SomenteNumeros(objCNPJ.IE);
                txtCEP.Text = Globais.SomenteNumeros(objCNPJ.CEP);
                
                // A reply without TipoLogradouro or Cidade makes ToUpper throw; Buscar_CNPJ
                // catches the exception and shows it.
                pckTipoLogradouro.SelectedItem = objCNPJ.TipoLogradouro.ToUpper();
                txtLogradouro.Text = objCNPJ.Logradouro;
                txtNumero.Text = objCNPJ.Numero;
                txtComplemento.Text = objCNPJ.Complemento;
                txtBairro.Text = objCNPJ.Bairro;
                // As in CarregaCEP, UF is set before city so that pckCidade already holds the
                // state's upper-cased names when the city is selected.
                pckUF.SelectedItem = objCNPJ.UF;
                pckCidade.SelectedItem =  objCNPJ.Cidade.ToUpper();

            }
            else
            {
               // HttpResponseMessage.ToString describes the status line and headers, not the
               // response body.
               await DisplayAlert("BrivobexPedidos", "Não foi possível obter o produto : " + response.ToString(), "OK");
            }
        }

        private async Task Desbloqueia_Tela()
        {
            try
            {
                pckTipoPessoa.IsEnabled = true;
                txtCPF_CPNJ.IsEnabled = true;
                cmdBuscarCNPJ.IsEnabled = true;
                txtRazaoSocial.IsEnabled = true;
                txtNomeFantasia.IsEnabled = true;
                txtIE.IsEnabled = true;
                txtIM.IsEnabled = true;
                txtRG.IsEnabled = true;
                txtCEP.IsEnabled = true;
                cmdApagaCEP.IsEnabled = true;
                cmdBuscarCEP.IsEnabled = true;
                pckTipoLogradouro.IsEnabled = true;
                txtLogradouro.IsEnabled = true;
                txtNumero.IsEnabled = true;
                txtComplemento.IsEnabled = true;
                txtBairro.IsEnabled = true;
                pckUF.IsEnabled = true;
                pckCidade.IsEnabled = true;
                txtTelefone.IsEnabled = true;
                txtCelular.IsEnabled = true;
                txtEmail.IsEnabled = true;
                txtObservacoes.IsEnabled = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Desbloqueia_Tela]", ex.Message, "OK");
            }
        }

        private void pckTipoPessoa_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A number masked for one person type does not fit the other mask, so changing the
                // type empties it. The resulting txtCPF_CPNJ_Changed pass sees empty text and does
                // nothing.
                txtCPF_CPNJ.Text = "";
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em pckTipoPessoa_SelectedIndexChanged", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Refills pckCidade from the cities array of the state at the same index in
        /// Globais.Estados, upper-casing each name. Globais.Estados is parsed again on every
        /// change.
        /// </summary>
        private void pckUF_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                JObject cidades = JsonConvert.DeserializeObject<JObject>(Globais.Estados);
                int indexEstado = pckUF.SelectedIndex;
                // A cleared UF (index -1) has no cities: the list is emptied and no lookup runs.
                if (indexEstado < 0)
                {
                    pckCidade.Items.Clear();
                    return;
                }
                // For the third UF in the picker, the token path is estados[2].cidades.
                var convertido_em_lista = cidades.SelectToken("estados[" + indexEstado + "].cidades").ToList();
                pckCidade.Items.Clear();

                foreach (var item in convertido_em_lista)
                {
                    pckCidade.Items.Add(item.ToString().ToUpper());
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em ", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Called from the tap on cmdApagaCEP; the resulting txtCEP_Changed pass leaves the empty
        /// text unchanged.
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

        /// <summary>
        /// Called from the tap on cmdApagaCNPJ; the empty text passes through txtCPF_CPNJ_Changed
        /// without any alert.
        /// </summary>
        public void LimparCNPJ()
        {
            try
            {
                txtCPF_CPNJ.Text = "";
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em LimparCNPJ", ex.Message, "OK");
            }
        }
    }
}
