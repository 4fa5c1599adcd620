/*
 * Exercises the sync button end to end against the ERP data held in ErpApi.Program.Dados. One test
 * creates a client and an order on the device, clicks sync and checks that the ERP IDs are written
 * back locally. The other removes the ERP's order collection so sync fails, and checks that
 * nothing is marked as synced. Both tests first reset the stored last-sync date with the helper.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using ValviLin.Componentes;
using ValviLin.Regras;
using Xunit;
using static ValviLin.Tests.Aplicativo;

namespace ValviLin.Tests
{
    public class SincronizacaoTests
    {
        /// <summary>
        /// Loads the settings object, overwrites only its last-sync date and saves it back, so each
        /// test starts from a known date.
        /// </summary>
        static void UltimaSincronizacao(DateTime data)
        {
            using ConfiguracoesRegras oDados = new ConfiguracoesRegras();
            Configuracoes oConfiguracao = oDados.GetObjeto();
            oConfiguracao.DataUltimaSincronizacao = data;
            oDados.Atualizar(oConfiguracao);
        }

        [Fact]
        public void Sincronizar_envia_cliente_e_pedido_do_aparelho_e_recebe_os_IDs_do_ERP()
        {
            EntrarNaEmpresa(0);
            // The -1 ERP IDs and ClienteAlterado true describe a client that exists only on the
            // device, so the assertions below can see them replaced by the ERP's values.
            clsDB_Cliente novo = new clsDB_Cliente { ID_Pessoa_ERP = -1, ID_Endereco = -1, TipoEndereco = 1, TipoPessoa = "F", RazaoSocial = "JOSE DA SILVA", CPF_CNPJ = "111.444.777-35", DataCadastro = DateTime.Now, ClienteAlterado = true, TipoLogradouro = "RUA", Logradouro = "B", Numero = "2", Bairro = "Centro", UF = "SP", Cidade = "SÃO PAULO", CEP = "01001-000" };
            Executar(() => new NovoCliente().Incluir(novo, Globais.ID_Empresa_Atual));
            clsDB_Pedido pedido = PedidoTests.NovoPedido("JOSE DA SILVA", DateTime.Today);
            // An old date lets the final assertion tell whether sync moved it to today.
            UltimaSincronizacao(new DateTime(2024, 1, 1));

            Clicar("cmdSincornizar");

            Assert.IsType<Login>(Pagina);
            JsonNode clienteErp = ErpApi.Program.Dados["clientes"].AsArray().Single(c => (string)c["CPF_CNPJ"] == "111.444.777-35");
            long idErp = (long)clienteErp["ID_Pessoa_ERP"];
            Assert.True(idErp > 503);
            clsDB_Cliente local = new clsDB_ClienteRegras().GetObjetoSincronizado_CNPJ("111.444.777-35");
            Assert.Equal((idErp, false), (local.ID_Pessoa_ERP, local.ClienteAlterado));

            JsonNode pedidoErp = ErpApi.Program.Dados["pedidos"].AsArray().Single(p => (string)p["Chave_APP"] == pedido.Chave_APP);
            // The ERP order must reference the client's new ERP ID rather than -1.
            Assert.Equal((idErp, 16.4), ((long)pedidoErp["IDClienteFornecedor"], (double)pedidoErp["ValorTotalNota"]));
            Assert.True(new PedidosApp_ERP_Regras().GetObjeto_Chave(pedido.Chave_APP).Numero_Pedido_ERP > 0);
            Assert.True(clsDB_Pedido.CarregarRegistro(pedido.IDNota).Pedido_Sincronizado);
            using (ConfiguracoesRegras oDados = new ConfiguracoesRegras())
                Assert.Equal(DateTime.Today, oDados.GetObjeto().DataUltimaSincronizacao);
        }

        [Fact]
        public void Sincronizar_recusado_pelo_ERP_mantem_o_pedido_a_enviar_a_data_e_o_menu()
        {
            EntrarNaEmpresa(0);
            clsDB_Pedido pedido = PedidoTests.NovoPedido("SUPERMERCADO NORTE LTDA", DateTime.Today);
            UltimaSincronizacao(new DateTime(2024, 1, 1));
            // Without the "pedidos" collection the ERP side cannot take the order, so the order
            // upload step fails.
            Executar(() => ErpApi.Program.Dados.Remove("pedidos"));

            Clicar("cmdSincornizar");

            // On failure the app stays on Menu with the page and button enabled again, so the user
            // can retry.
            Assert.StartsWith("ValviLin: Erro em SincronizaPedidos_New", UltimoAlerta);
            Assert.IsType<Componentes.Menu>(Pagina);
            Assert.True(Pagina.IsEnabled && Campo<Xamarin.Forms.Button>("cmdSincornizar").IsEnabled);
            Assert.False(clsDB_Pedido.CarregarRegistro(pedido.IDNota).Pedido_Sincronizado);
            using (ConfiguracoesRegras oDados = new ConfiguracoesRegras())
                Assert.Equal(new DateTime(2024, 1, 1), oDados.GetObjeto().DataUltimaSincronizacao);
        }
    }
}
