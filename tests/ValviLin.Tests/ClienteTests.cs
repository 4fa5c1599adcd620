/*
 * Drives the client pages the way a user would: text typed, buttons clicked, rows tapped and
 * toolbar items used, all through the Aplicativo helpers. Each test first calls EntrarNaEmpresa,
 * which wipes the SQLite files and reseeds the ERP replacement, so no test depends on data left by
 * another. Each test checks its results in three places: the page shown (Pagina), the last
 * recorded alert, and the local data read back through clsDB_ClienteRegras.
 */
using System.Collections.Generic;
using System.Linq;
using ValviLin.Componentes;
using ValviLin.Regras;
using Xamarin.Forms;
using Xunit;
using static ValviLin.Tests.Aplicativo;

namespace ValviLin.Tests
{
    /// <summary>
    /// New client, client list and search, client view and edit.
    /// </summary>
    public class ClienteTests
    {
        /// <summary>
        /// The cast holds only while the list page binds a List&lt;clsDB_Cliente&gt;, and the order
        /// of that list is the order the tests assert.
        /// </summary>
        static List<clsDB_Cliente> Listados => ((List<clsDB_Cliente>)Campo<ListView>("lstClientes").ItemsSource);

        [Fact]
        public void Novo_cliente_busca_CNPJ_e_CEP_grava_e_recusa_CNPJ_repetido()
        {
            EntrarNaEmpresa(0);
            Clicar("cmdCliente");
            // Picks the person type by its Codigo rather than by its position, so the picker's
            // order doesn't matter; "J" is the type whose mask turns the 14 digits below into CNPJ
            // form.
            Escolher("pckTipoPessoa", Campo<Picker>("pckTipoPessoa").ItemsSource.Cast<TipoPessoa>().Single(t => t.Codigo == "J"));
            Digitar("txtCPF_CPNJ", "33000167000101");
            Assert.Equal("33.000.167/0001-01", Campo<Entry>("txtCPF_CPNJ").Text);

            // The CNPJ lookup fills the name, CEP, street type and city from the data served by
            // the ERP replacement at UrlErp.
            Clicar("cmdBuscarCNPJ");
            Assert.Equal("ATACADAO DO VALE LTDA", Campo<Entry>("txtRazaoSocial").Text);
            Assert.Equal("01310-100", Campo<Entry>("txtCEP").Text);
            Assert.Equal("AVENIDA", Campo<Picker>("pckTipoLogradouro").SelectedItem);
            Assert.Equal("SÃO PAULO", Campo<Picker>("pckCidade").SelectedItem);

            // This CEP is not in ceps.json, so consultaCEP throws. The page must turn that into an
            // alert rather than let it escape Executar.
            Digitar("txtCEP", "99999999");
            Clicar("cmdBuscarCEP");
            Assert.StartsWith("Atenção: Não foi possível buscar o CEP.", UltimoAlerta);

            // This CEP is in ceps.json. The lookup replaces the street, district and state, and
            // reloads the city picker with that state's 92 cities before it selects one.
            Digitar("txtCEP", "20010000");
            Clicar("cmdBuscarCEP");
            Assert.Equal("RUA", Campo<Picker>("pckTipoLogradouro").SelectedItem);
            Assert.Equal("Primeiro de Março", Campo<Entry>("txtLogradouro").Text);
            Assert.Equal("Centro", Campo<Entry>("txtBairro").Text);
            Assert.Equal("RJ", Campo<Picker>("pckUF").SelectedItem);
            Assert.Equal(92, Campo<Picker>("pckCidade").Items.Count);
            Assert.Equal("RIO DE JANEIRO", Campo<Picker>("pckCidade").SelectedItem);

            Digitar("txtTelefone", "(21) 3000-0000");
            Digitar("txtEmail", "compras@vale.com.br");
            // Toolbar item 0 saves the client.
            Barra(0);

            Assert.Equal("Sucesso: Registro Incluído com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemClientes>(Pagina);
            // Read back from SQLite rather than from the page. An ID_Pessoa_ERP of -1 with
            // ClienteAlterado true marks a client made on the device.
            clsDB_Cliente gravado = new clsDB_ClienteRegras().GetListagem("").Single(c => c.CPF_CNPJ == "33.000.167/0001-01");
            Assert.Equal(("ATACADAO DO VALE LTDA", -1L, true, "RIO DE JANEIRO"), (gravado.RazaoSocial, gravado.ID_Pessoa_ERP, gravado.ClienteAlterado, gravado.Cidade));
            Assert.Contains(gravado.RazaoSocial, Listados.Select(c => c.RazaoSocial));

            // The list page's toolbar item 0 opens a new form. Saving the same CNPJ again must be
            // refused and leave that form open.
            Barra(0);
            Escolher("pckTipoPessoa", Campo<Picker>("pckTipoPessoa").ItemsSource.Cast<TipoPessoa>().Single(t => t.Codigo == "J"));
            Digitar("txtCPF_CPNJ", "33000167000101");
            Clicar("cmdBuscarCNPJ");
            Digitar("txtTelefone", "(21) 3000-0000");
            Digitar("txtEmail", "compras@vale.com.br");
            Barra(0);
            Assert.Equal("BrivobexPedidos: Já existe um cadastro com esse CPF/CNPJ.", UltimoAlerta);
            Assert.IsType<NovoCliente>(Pagina);
        }

        [Fact]
        public void Listagem_de_clientes_pesquisa_sem_diferenciar_maiusculas_e_filtra_pelo_ciclo()
        {
            // Company 1's seed lists these two clients in this order.
            EntrarNaEmpresa(1);
            Clicar("cmdListagemClientes");
            Assert.Equal(new[] { "ANA PAULA SOUZA", "MERCADO BOA VISTA LTDA" }, Listados.Select(c => c.RazaoSocial));

            // The lowercase text must match an uppercase name, so the search has to ignore case.
            Digitar("txtPesquisa", "boa");
            Pesquisar("txtPesquisa");
            Assert.Equal(new[] { "MERCADO BOA VISTA LTDA" }, Listados.Select(c => c.RazaoSocial));

            // Clearing the text without searching and then toggling the switch shows that the
            // switch alone filters the list.
            Digitar("txtPesquisa", "");
            Executar(() => Campo<Switch>("optClientes_Acima_do_Ciclo_de_Compras").IsToggled = true);
            Assert.Equal(new[] { "MERCADO BOA VISTA LTDA" }, Listados.Select(c => c.RazaoSocial));
        }

        [Fact]
        public void Visualizar_cliente_mostra_abre_pedido_e_exclui_so_o_feito_no_aparelho()
        {
            EntrarNaEmpresa(0);
            // Added through NovoCliente.Incluir instead of the form. With an ID of -1 it lists
            // second, after the seed client synced from the ERP.
            clsDB_Cliente novo = new clsDB_Cliente { ID_Pessoa_ERP = -1, TipoPessoa = "F", RazaoSocial = "JOSE DA SILVA", CPF_CNPJ = "111.444.777-35", ClienteAlterado = true, TipoLogradouro = "RUA", UF = "SP", Cidade = "SÃO PAULO", CEP = "01001-000" };
            Executar(() => new NovoCliente().Incluir(novo, Globais.ID_Empresa_Atual));
            Clicar("cmdListagemClientes");

            Tocar("lstClientes", 0);
            Assert.IsType<VisualizarCliente>(Pagina);
            Assert.Equal("SUPERMERCADO NORTE LTDA", Campo<Span>("lblRazaoSocial").Text);
            Assert.Equal("Paulista, 900", Campo<Span>("lblLogradouro").Text);
            Assert.Equal("VAREJO", Campo<Span>("lblGrupo").Text);
            // The order page must open with the viewed client already filled in.
            Clicar("cmdNovoPedido");
            Assert.IsType<Pedido_New>(Pagina);
            Assert.Equal("SUPERMERCADO NORTE LTDA", Campo<Entry>("txtCliente").Text);
            Executar(() => Pagina.Navigation.PopAsync());

            // Toolbar item 1 deletes the client; a client synced from the ERP is refused.
            Barra(1);
            Assert.Equal("BrivobexPedidos: Impossível excluir o Cliente, o mesmo foi sincronizado do Banco de Dados.", UltimoAlerta);

            Executar(() => Pagina.Navigation.PopAsync());
            // Row 1 is the client made on the device, which may be deleted.
            Tocar("lstClientes", 1);
            Barra(1);
            Assert.Equal("Sucesso!: Registro Excluído com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemClientes>(Pagina);
            Assert.Equal(new[] { "SUPERMERCADO NORTE LTDA" }, Listados.Select(c => c.RazaoSocial));
            // The client is still found by its CPF, with ClienteExcluido set, while the list no
            // longer shows it.
            Assert.True(new clsDB_ClienteRegras().GetObjetoSincronizado_CNPJ("111.444.777-35").ClienteExcluido);
        }

        [Fact]
        public void Alterar_cliente_carrega_busca_o_CEP_e_grava()
        {
            EntrarNaEmpresa(1);
            Clicar("cmdListagemClientes");
            // Row 1 of company 1 is the legal-entity client in São Paulo. On its view, toolbar
            // item 0 opens the edit page, where CPF/CNPJ and person type are labels, not inputs.
            Tocar("lstClientes", 1);
            Barra(0);
            Assert.IsType<AlterarCliente>(Pagina);
            Assert.Equal("11.444.777/0001-61", Campo<Label>("lblCPF_CPNJ").Text);
            Assert.Equal("Pessoa Jurídica", Campo<Label>("lblTipoPessoa").Text);
            Assert.Equal("SÃO PAULO", Campo<Picker>("pckCidade").SelectedItem);

            Digitar("txtCEP", "20010000");
            Clicar("cmdBuscarCEP");
            Assert.Equal("RIO DE JANEIRO", Campo<Picker>("pckCidade").SelectedItem);
            Digitar("txtTelefone", "(21) 4000-1234");
            Barra(0);

            Assert.Equal("Sucesso: Registro Alterado com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemClientes>(Pagina);
            // The edit sets ClienteAlterado but keeps the ERP's ID 500, so the client stays linked
            // to its ERP record.
            clsDB_Cliente alterado = new clsDB_ClienteRegras().GetObjetoSincronizado_CNPJ("11.444.777/0001-61");
            Assert.Equal(("(21) 4000-1234", "Primeiro de Março", "RJ", true, 500L), (alterado.TelefonePrincipal, alterado.Logradouro, alterado.UF, alterado.ClienteAlterado, alterado.ID_Pessoa_ERP));
        }
    }
}
