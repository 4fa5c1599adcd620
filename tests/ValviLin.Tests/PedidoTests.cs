/*
 * Tests for the two order-entry screens, their order lists and their order views. Pedido_New
 * stores clsDB_Pedido and clsDB_Pedidos_Item records, while PedidoTab stores Pedido and
 * PedidoItens through PedidoRegras and PedidoItensRegras. Each test drives pages through the
 * statically imported Aplicativo helpers, then checks the last alert, the current page type and
 * what was stored. NovoPedido and NovoPedidoPreLancado seed one stored order with one item, so the
 * list and view tests start from known data. Every call to them comes after the test has entered a
 * company, because they read the current seller and company from Globais.
 */
using System;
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
    /// New orders on both screens, the order lists and the order views.
    /// </summary>
    public class PedidoTests
    {
        /// <summary>
        /// Single throws when no client, or more than one, has exactly this RazaoSocial, so seeded
        /// client names must be unique in Globais.ListagemClientesAPP. RegrasTests also uses this
        /// helper.
        /// </summary>
        internal static long Cliente(string nome) => Globais.ListagemClientesAPP.Single(c => c.RazaoSocial == nome).ID_Pessoa;

        /// <summary>
        /// Reads lstPedidos without a static item type, so the same property serves both list
        /// pages. Each item must expose NomeCliente, or the dynamic cast fails at run time.
        /// </summary>
        static IEnumerable<string> Listados => ((System.Collections.IEnumerable)Campo<ListView>("lstPedidos").ItemsSource).Cast<dynamic>().Select(p => (string)p.NomeCliente);

        /// <summary>
        /// An order of the Pedido_New screen (clsDB_Pedido), saved as that screen saves it.
        /// </summary>
        internal static clsDB_Pedido NovoPedido(string cliente, DateTime emissao)
        {
            // The order total of 16.4 matches the single item's 2 × 8.2. Delivery is set to
            // tomorrow, which passes the rule against past delivery dates. Entregador 22 is the
            // one the Pedido_New view test expects to see shown and preselected.
            clsDB_Pedido pedido = new clsDB_Pedido { IDClienteFornecedor = Cliente(cliente), DataEmissao = emissao, DataEntrega = DateTime.Today.AddDays(1).ToShortDateString(), ID_Vendedor = Globais.ID_Vendedor_Atual, IDEmpresa = Globais.ID_Empresa_Atual, ID_Entregador = 22, Avista = true, Chave_APP = clsDB_Pedido.GeraID_Randomico(), ValorTotalNota = 16.4, Classificacao_Compra = 1 };
            Executar(() =>
            {
                // The item copies pedido.IDNota, so the order has to be inserted before the item
                // is built.
                clsDB_Pedido.Inserir(pedido);
                clsDB_Pedidos_Item.Inserir(new clsDB_Pedidos_Item { IDNota = pedido.IDNota, Sequencia_Item = 1, IDProduto = 2, DescricaoProduto = "FEIJAO CARIOCA 1KG", Quantidade_Saida = 2, Unitario = 8.2, TotalItem = 16.4 });
            });
            return pedido;
        }

        /// <summary>
        /// An order of the PedidoTab screen (Pedido), saved as that screen saves it.
        /// </summary>
        static Pedido NovoPedidoPreLancado(string cliente, DateTime emissao)
        {
            // The total of 44 matches the single item's 2 × 22. Entregador 20 is the one the
            // PedidoTab view test expects to be kept through an edit.
            Pedido pedido = new Pedido { IDClienteFornecedor = Cliente(cliente), DataEmissao = emissao, DataEntrega = DateTime.Today.AddDays(1).ToShortDateString(), ID_Vendedor = Globais.ID_Vendedor_Atual, IDEmpresa = Globais.ID_Empresa_Atual, ID_Entregador = 20, Avista = true, Chave_APP = new PedidoRegras().GeraID_Randomico(), ValorTotalNota = 44, Classificacao_Compra = 1 };
            Executar(() =>
            {
                new PedidoRegras().Inserir(pedido);
                new PedidoItensRegras().Inserir(new PedidoItens { IDNota = pedido.IDNota, IDProduto = 1, DescricaoProduto = "ARROZ TIPO 1 5KG", Quantidade_Saida = 2, Unitario = 22, TotalItem = 44 });
            });
            return pedido;
        }

        [Fact]
        public void Novo_pedido_preca_pelo_cliente_pela_empresa_e_pelo_produto_e_grava()
        {
            EntrarNaEmpresa(0);
            Clicar("cmdListagemPedidos");
            // From the order list, this opens the new-order page that the following steps fill in.
            Barra(0);
            Pesquisar("txtPesquisa");
            Tocar("lstClientes", 0);
            Escolher("pckFormaPagamento", "À Prazo");
            Digitar("txtParcelamento", "30 60");
            Digitar("txtPesquisa_Itens", "");
            Pesquisar("txtPesquisa_Itens");
            List<Produto> produtos = (List<Produto>)Campo<ListView>("lstItens").ItemsSource;
            // Prices are sorted before comparing because the list order is not asserted. Each pair
            // is the price resolved for the chosen client, company and product.
            Assert.Equal(new[] { (1L, 21.5), (2L, 8.2), (3L, 7.0), (5L, 15.0) }, produtos.Select(p => (p.IDProduto, p.Preco)).OrderBy(p => p));
            // FindIndex maps product IDs to rows, because the row order is unknown.
            Tocar("lstItens", produtos.FindIndex(p => p.IDProduto == 1));
            Tocar("lstItens", produtos.FindIndex(p => p.IDProduto == 3));

            Barra(0);
            // The first save is refused because the purchase classification is still empty.
            Assert.Equal("BrivobexPedidos: Informe a classificação da compra deste cliente.", UltimoAlerta);
            Digitar("txtQuantidade_Compras", "3");
            Barra(0);

            Assert.Equal("Sucesso: Registro Incluído com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemPedidos_New>(Pagina);
            // After saving, the navigation stack is rooted at the menu page.
            Assert.IsType<Componentes.Menu>(Pagina.Navigation.NavigationStack[0]);
            clsDB_Pedido gravado = clsDB_Pedido.CarregarDados_Sincronizacao().Single();
            // The total is 21.5 + 7.0 = 28.5, one of each tapped product. Avista is false because
            // "À Prazo" was chosen, and company index 0 stores IDEmpresa 200.
            Assert.Equal((28.5, false, "30 60", 3L, "SUPERMERCADO NORTE LTDA", 200L), (gravado.ValorTotalNota, gravado.Avista, gravado.TextoParcelamento, gravado.Classificacao_Compra, gravado.NomeCliente, gravado.IDEmpresa));
            Assert.Equal(new[] { 21.5, 7.0 }, gravado.Itens.Select(i => i.Unitario));
        }

        [Fact]
        public void Novo_pedido_de_outro_cliente_volta_ao_preco_do_produto()
        {
            Iniciar();
            // The client price is added to the ERP data before Configurar and Logar, so it is
            // present when the app loads its price tables.
            ErpApi.Program.Dados["tabelaprecocliente"].AsArray().Add(new System.Text.Json.Nodes.JsonObject { ["IDCliente"] = 502, ["IDProduto"] = 3, ["Preco"] = 6.5 });
            Configurar();
            Logar();
            Tocar("lstEmpresas", 0);
            // A client created on the device gets ID_Pessoa_ERP = -1 and so has no client-specific
            // price.
            Executar(() => new NovoCliente().Incluir(new clsDB_Cliente { ID_Pessoa_ERP = -1, TipoPessoa = "F", RazaoSocial = "JOSE DA SILVA", CPF_CNPJ = "111.444.777-35" }, Globais.ID_Empresa_Atual));

            // The first client expects the client price of 6.5 added above. The new client falls
            // back to the product price of 7.0.
            foreach (var (cliente, preco) in new[] { ("SUPERMERCADO NORTE LTDA", 6.5), ("JOSE DA SILVA", 7.0) })
            {
                Clicar("cmdPedido");
                Pesquisar("txtPesquisa");
                Tocar("lstClientes", ((List<clsDB_Cliente>)Campo<ListView>("lstClientes").ItemsSource).FindIndex(c => c.RazaoSocial == cliente));
                Digitar("txtPesquisa_Itens", "oleo");
                Pesquisar("txtPesquisa_Itens");
                Assert.Equal(preco, ((List<Produto>)Campo<ListView>("lstItens").ItemsSource).Single().Preco);
                // Goes back after each pass, so the next pass can press cmdPedido again.
                Executar(() => Pagina.Navigation.PopAsync());
            }
        }

        [Fact]
        public void Novo_pedido_com_itens_pre_lancados_grava_os_itens_com_quantidade()
        {
            EntrarNaEmpresa(1);
            Clicar("cmdPedido");
            Assert.IsType<PedidoTab>(Pagina);
            // Once a client is chosen on PedidoTab, every product appears as a pre-launched item
            // at its resolved unit price.
            Escolher("pckCliente", Campo<Picker>("pckCliente").ItemsSource.Cast<clsDB_Cliente>().Single(c => c.RazaoSocial == "MERCADO BOA VISTA LTDA"));
            List<PedidoItens> itens = ((IEnumerable<PedidoItens>)Campo<ListView>("lstItens").ItemsSource).ToList();
            Assert.Equal(new[] { (1L, 22.0), (2L, 8.0), (3L, 7.0) }, itens.Select(i => (i.IDProduto, i.Unitario)).OrderBy(i => i));

            // Only product 1 gets a quantity, so the expected total is 2 × 22 = 44.
            Executar(() => itens.Single(i => i.IDProduto == 1).Quantidade_Saida = 2);
            Escolher("pckFormaPagamento", "À Vista");
            Escolher("pckEntregador", Campo<Picker>("pckEntregador").ItemsSource.Cast<Entregadores_Vendedores>().Single(e => e.ID_Pessoa == 20));
            Digitar("txtQuantidade_Compras", "1");
            Barra(0);

            Assert.Equal("Sucesso: Registro Incluído com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemPedidos>(Pagina);
            Pedido gravado = new PedidoRegras().GetListagemSincronizacao().Single();
            Assert.Equal((44.0, 20L, true), (gravado.ValorTotalNota, gravado.ID_Entregador, gravado.Avista));
            // Stored item totals add up to 44, so no other item contributes any value.
            Assert.Equal(44.0, gravado.Itens.Sum(i => i.TotalItem));
        }

        [Fact]
        public void Listagens_de_pedidos_pesquisam_por_nome_e_por_periodo()
        {
            EntrarNaEmpresa(0);
            NovoPedido("SUPERMERCADO NORTE LTDA", DateTime.Today);
            NovoPedido("SUPERMERCADO NORTE LTDA", new DateTime(2024, 3, 10));
            Clicar("cmdListagemPedidos");
            // Of the two orders, only today's is listed by default. The one dated 2024-03-10 falls
            // outside the default period.
            Assert.Single(Listados);
            Digitar("txtRazaoSocial", "norte");
            // Moving the start date back to 2024-01-01 brings the older order into the search. The
            // lowercase "norte" still matches the client name.
            Executar(() => Campo<DatePicker>("dtEmissao1").Date = new DateTime(2024, 1, 1));
            Clicar("cmdPesquisar");
            Assert.Equal(2, Listados.Count());
            Digitar("txtRazaoSocial", "ana");
            Pesquisar("txtRazaoSocial");
            Assert.Empty(Listados);

            // Restarts and logs in again to enter company index 1, whose orders use the PedidoTab
            // list.
            Reiniciar();
            Logar();
            Tocar("lstEmpresas", 1);
            NovoPedidoPreLancado("ANA PAULA SOUZA", DateTime.Today);
            NovoPedidoPreLancado("MERCADO BOA VISTA LTDA", new DateTime(2024, 3, 10));
            Clicar("cmdListagemPedidos");
            Assert.Equal(new[] { "ANA PAULA SOUZA" }, Listados);
            Executar(() => Campo<DatePicker>("dtEmissao1").Date = new DateTime(2024, 1, 1));
            Digitar("txtRazaoSocial", "boa vista");
            Clicar("cmdPesquisar");
            Assert.Equal(new[] { "MERCADO BOA VISTA LTDA" }, Listados);
        }

        [Fact]
        public void Visualizar_pedido_mostra_altera_mantendo_o_entregador_e_exclui()
        {
            EntrarNaEmpresa(1);
            NovoPedidoPreLancado("MERCADO BOA VISTA LTDA", DateTime.Today);
            Clicar("cmdListagemPedidos");
            Tocar("lstPedidos", 0);
            Assert.IsType<VisualizarPedido>(Pagina);
            // Dots are replaced with commas, so the assertion holds whichever decimal separator
            // the culture uses.
            Assert.Equal("44,00", Campo<Span>("lblValor").Text.Replace(".", ","));
            Assert.Single((System.Collections.IEnumerable)Campo<ListView>("lstItens").ItemsSource);

            Barra(0);
            Assert.IsType<PedidoTab>(Pagina);
            // Editing opens PedidoTab with the stored entregador 20 already selected.
            Assert.Equal(20, ((Entregadores_Vendedores)Campo<Picker>("pckEntregador").SelectedItem).ID_Pessoa);
            Escolher("pckCliente", Campo<Picker>("pckCliente").ItemsSource.Cast<clsDB_Cliente>().Single(c => c.RazaoSocial == "ANA PAULA SOUZA"));
            List<PedidoItens> itens = ((IEnumerable<PedidoItens>)Campo<ListView>("lstItens").ItemsSource).ToList();
            Executar(() => itens[0].Quantidade_Saida = 1);
            Barra(0);
            Assert.Equal("Sucesso: Registro Alterado com Sucesso.", UltimoAlerta);
            Pedido alterado = new PedidoRegras().GetListagemSincronizacao().Single();
            Assert.Equal(20, alterado.ID_Entregador);
            // After changing the client and a quantity, the stored item count still equals the
            // number of items on the page.
            Assert.Equal(itens.Count, new PedidoItensRegras().GetListagem(alterado.IDNota).Count);

            Tocar("lstPedidos", 0);
            Barra(1);
            // The delete alert's title carries an exclamation mark, unlike the insert and update
            // alerts.
            Assert.Equal("Sucesso!: Registro Excluído com Sucesso.", UltimoAlerta);
            Assert.IsType<ListagemPedidos>(Pagina);
            Assert.Empty(Listados);
        }

        [Fact]
        public void Visualizar_pedido_da_tela_nova_mostra_altera_e_exclui()
        {
            EntrarNaEmpresa(0);
            NovoPedido("SUPERMERCADO NORTE LTDA", DateTime.Today);
            Clicar("cmdListagemPedidos");
            Tocar("lstPedidos", 0);
            Assert.IsType<VisualizarPedido_New>(Pagina);
            Assert.Equal("16,40", Campo<Span>("lblValor").Text.Replace(".", ","));
            Assert.Equal("ENTREGADOR MARIA", Campo<Span>("lblEntregador").Text);

            Barra(0);
            Assert.IsType<Pedido_New>(Pagina);
            // The edit page preselects entregador 22, the one NovoPedido stored.
            Assert.Equal(22, ((Entregadores_Vendedores)Campo<Picker>("pckEntregador").SelectedItem).ID_Pessoa);
            Barra(0);
            Assert.Equal("Sucesso: Registro Alterado com Sucesso.", UltimoAlerta);

            Tocar("lstPedidos", 0);
            Barra(1);
            Assert.Equal("Sucesso!: Registro Excluído com Sucesso.", UltimoAlerta);
            Assert.Empty(Listados);
        }
    }
}
