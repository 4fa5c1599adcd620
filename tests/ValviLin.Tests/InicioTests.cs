/*
 * Follows the app from its first start, through settings, login and company choice, to the menus
 * and Logoff. Iniciar gives a clean device and a reseeded ERP; Reiniciar keeps the SQLite files
 * and resets only the statics in Regras.Globais. After Reiniciar, tests check what the app
 * rebuilds from storage alone. Some tests change ErpApi.Program.Dados on the main thread to make
 * the ERP fail or forget its users, and the next Iniciar restores the seed.
 */
using System;
using System.Linq;
using ValviLin.Componentes;
using ValviLin.Regras;
using Xamarin.Forms;
using Xunit;
using static ValviLin.Tests.Aplicativo;

namespace ValviLin.Tests
{
    /// <summary>
    /// Start, settings, login, company choice, the menus and Logoff.
    /// </summary>
    public class InicioTests
    {
        [Fact]
        public void Inicio_sem_URL_mostra_a_configuracao_e_com_URL_o_login()
        {
            Iniciar();
            Assert.IsType<Configuracao>(Pagina);

            Configurar();
            // After the restart the URL can come only from the settings saved in SQLite.
            Globais.URLBase_API = null;
            Reiniciar();

            Assert.IsType<Login>(Pagina);
            Assert.Equal("http://" + UrlErp, Globais.URLBase_API);
        }

        [Fact]
        public void Configuracao_pede_a_URL_e_grava_a_que_responde()
        {
            Iniciar();
            // Confirming with the field empty is refused with an alert.
            Clicar("cmdConfirmar");
            Assert.Equal("BrivobexRestaurante: Informe a URL Base da WebAPI", UltimoAlerta);

            Digitar("txtURL_WebAPI", UrlErp + "/");
            Executar(() => Campo<Entry>("txtURL_WebAPI").SendCompleted());

            Assert.IsType<Login>(Pagina);
            using (ConfiguracoesRegras oDados = new ConfiguracoesRegras())
                Assert.Equal("http://" + UrlErp, oDados.GetObjeto().URLBase_API);
        }

        [Fact]
        public void Primeiro_login_recusa_usuario_desconhecido_e_carrega_as_tabelas_do_conhecido()
        {
            Iniciar();
            Configurar();
            Logar("vendedor", "errada");
            // Checked anywhere in Alertas, not only as the last alert.
            Assert.Contains("BrivobexPedidos: Não foi encontrado nenhum usuário com o Nome e Senha informados.", Alertas);
            Assert.IsType<Login>(Pagina);

            // With one ERP dataset gone, loading the tables fails partway. The app must stay on
            // the login page and store no user.
            Executar(() => ErpApi.Program.Dados.Remove("produtos_v2"));
            Logar();
            Assert.IsType<Login>(Pagina);
            Assert.Empty(new UsuarioRegras().GetListagem());

            // Restoring the seed lets the same login load every table; the counts below are the
            // seed's sizes.
            Executar(ErpApi.Program.CarregarSemente);
            Logar();

            Assert.IsType<Componentes.Empresa>(Pagina);
            Assert.Equal(new[] { "COMERCIAL NORTE", "DISTRIBUIDORA CENTRAL" },
                ((System.Collections.Generic.List<Regras.Empresa>)Campo<ListView>("lstEmpresas").ItemsSource).Select(e => e.RazaoSocial).OrderBy(n => n));
            Assert.Equal(3, Globais.ListagemClientesAPP.Count);
            Assert.Equal(5, Globais.ListagemProdutos.Count);
            Assert.Equal(4, Globais.ListagemTabelaPreco_Empresas.Count);
            Assert.Equal(3, Globais.ListagemTabelaPreco_Clientes.Count);
            Assert.Equal(2, Globais.ListagemGrupos_Clientes.Count);
            Assert.Equal(2, Globais.ListagemRamos_Atividade.Count);
            Assert.Equal(2, Globais.ListagemClientes_Ciclo_de_Compras.Count);
            Assert.Equal(2, Globais.ListagemMarcas_Empresas_App.Count);
            Assert.Equal(4, Globais.ListagemClientes_x_Vendedores.Count);
            // The seed's only order refers to ERP client 500, but it is stored with that client's
            // local ID_Pessoa, so the load maps ERP IDs to local ones.
            Assert.Equal(Globais.ListagemClientesAPP.Single(c => c.ID_Pessoa_ERP == 500).ID_Pessoa, Globais.conexaoSQLite.Table<clsDB_Pedido>().Single().IDClienteFornecedor);
            Assert.NotNull(new PedidosApp_ERP_Regras().GetObjeto_Chave("00000101022412000012345"));
            Assert.Equal(10, Globais.ID_Vendedor_Atual);
        }

        [Fact]
        public void Login_seguinte_e_local_e_recusa_a_senha_errada()
        {
            Iniciar();
            Configurar();
            Logar();
            Reiniciar();

            // Name and password both differ only in case, and the login is refused.
            Logar("VENDEDOR", "senha123");
            Assert.Equal("Login: Usuário e/ou Senha incorretos.", UltimoAlerta);

            // With the ERP's users gone, this login can succeed only from the stored user. The
            // spaces around the name must be ignored.
            Executar(() => ErpApi.Program.Dados["usuarios"].AsArray().Clear());
            Logar(" vendedor ", "Senha123");
            Assert.IsType<Componentes.Empresa>(Pagina);
        }

        [Fact]
        public void Empresa_abre_o_menu_e_define_a_tela_de_pedidos_pelo_CNPJ()
        {
            EntrarNaEmpresa(1);
            Assert.IsType<Componentes.Menu>(Pagina);
            // Company 1 has ID 100 and turns the pre-launched items flag on; company 0 below has
            // ID 200 and leaves it off.
            Assert.Equal(100, Globais.ID_Empresa_Atual);
            Assert.True(Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS);

            Reiniciar();
            Logar();
            Tocar("lstEmpresas", 0);
            Assert.Equal(200, Globais.ID_Empresa_Atual);
            Assert.False(Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS);
        }

        [Fact]
        public void Menu_e_menu_lateral_abrem_cada_pagina()
        {
            EntrarNaEmpresa(0);
            var botoes = new (string, Type)[] { ("cmdCliente", typeof(NovoCliente)), ("cmdListagemClientes", typeof(ListagemClientes)), ("cmdPedido", typeof(Pedido_New)), ("cmdListagemPedidos", typeof(ListagemPedidos_New)) };
            foreach (var (botao, pagina) in botoes)
            {
                Clicar(botao);
                Assert.IsType(pagina, Pagina);
                Executar(() => Pagina.Navigation.PopAsync());
            }

            // The main page is a NavigationPage over a MasterDetailPage, whose Master holds the
            // side menu.
            MasterPageDetail menuLateral = (MasterPageDetail)((MasterDetailPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage).Master;
            for (int item = 0; item < botoes.Length; item++)
            {
                // Side-menu row i must open the same page as button i, so the rows must keep the
                // buttons' order.
                Executar(() => menuLateral.FindByName<ListView>("lstMenus").NotifyRowTapped(item, null));
                Assert.IsType(botoes[item].Item2, Pagina);
                Executar(() => Pagina.Navigation.PopAsync());
            }
            Assert.Equal("Versão 13.0", menuLateral.FindByName<Label>("lblVersao").Text);
            Assert.Equal("COMERCIAL NORTE", menuLateral.FindByName<Label>("lblNomeEmpresa").Text);
        }

        [Fact]
        public void Logoff_encerra_o_processo()
        {
            EntrarNaEmpresa(0);
            // Aplicativo replaced the process-kill hook so that it records the pid; Logoff must
            // pass the current process's ID.
            ProcessoEncerrado = null;
            Clicar("cmdLogonOff");
            Assert.Equal(Environment.ProcessId, ProcessoEncerrado);
        }
    }
}
