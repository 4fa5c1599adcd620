/*
 * Tests the rules that the screens and the sync job rely on: text helpers and the compressor in
 * Globais, customization flags, login, price lookup and minimums, the two order pages'
 * ValidaDados, ERP client sync and the SQLite data classes. Some tests set Globais static fields
 * directly, such as Empresa_Atual, price tables, flags and the client list, rather than loading
 * them. The validation tests fix one field at a time, so each expected message also pins the order
 * in which checks run. The sync test edits the fake ERP JSON in ErpApi.Program.Dados before
 * pressing the sync button, and then reads the local store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using ValviLin.Componentes;
using ValviLin.Regras;
using Xamarin.Forms;
using Xunit;
using static ValviLin.Tests.Aplicativo;

namespace ValviLin.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RegrasTests
    {
        [Fact]
        public void Globais_limpa_numeros_e_ajusta_o_JSON()
        {
            // Removes punctuation and spaces. The next assertion shows that letters are kept, so
            // the result is not digits only.
            Assert.Equal("12345678000190", Globais.SomenteNumeros("12.345.678/0001-90"));
            Assert.Equal("Rua10", Globais.SomenteNumeros(" Rua (10) "));
            // A null input raises a plain Exception whose message starts with this prefix.
            Assert.StartsWith("Erro em Validação do SomenteNumeros:", Assert.Throws<Exception>(() => Globais.SomenteNumeros(null)).Message);
            Assert.True(Globais.IsNumeric("30"));
            // The letter O in "3O" makes it non-numeric, and an empty string is also rejected.
            Assert.False(Globais.IsNumeric("3O"));
            Assert.False(Globais.IsNumeric(""));
            // A JSON value wrapped as a string literal is unwrapped: the outer quotes are dropped
            // and the escaped quotes restored. Text that is already JSON is returned unchanged.
            Assert.Equal("[{\"ID\":1,\"Nome\":\"A\"}]", Globais.AjustaJson("\"[{\\\"ID\\\":1,\\\"Nome\\\":\\\"A\\\"}]\""));
            Assert.Equal("[{\"ID\":1}]", Globais.AjustaJson("[{\"ID\":1}]"));
        }

        [Fact]
        public void Compacta_grava_o_tamanho_e_o_gzip_do_texto()
        {
            string texto = "[{\"NomeCliente\":\"JOÃO\"}]";
            // The Base64 payload is a 4-byte length prefix followed by the gzip stream.
            byte[] bytes = Convert.FromBase64String(Globais.Compacta(texto));
            // Skips the 4-byte prefix so the GZipStream starts at the gzip header.
            using var gzip = new GZipStream(new MemoryStream(bytes, 4, bytes.Length - 4), CompressionMode.Decompress);
            using var leitor = new StreamReader(gzip, Encoding.UTF8);
            Assert.Equal(texto, leitor.ReadToEnd());
            // The prefix holds the UTF-8 byte count, not the character count. In "JOÃO", Ã takes
            // two bytes, so the count is one more than the string length. BitConverter reads it in
            // the platform's byte order.
            Assert.Equal(Encoding.UTF8.GetByteCount(texto), BitConverter.ToInt32(bytes, 0));
        }

        [Fact]
        public void Customizacao_vem_do_primeiro_CNPJ_conhecido()
        {
            // Clears the flag first, so the next assertions show that DEFINE_CUSTOMIZACAO set it.
            Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS = false;
            Assert.True(Globais.DEFINE_CUSTOMIZACAO("11122233344"));
            Assert.True(Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS && Globais.POSSUI_CUSTOMIZACAO_TROCA);
            // An unrecognized CNPJ returns false and leaves the flags set by the previous call
            // untouched.
            Assert.False(Globais.DEFINE_CUSTOMIZACAO("12345678000195"));
            Assert.True(Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS);

            // Only formatted CNPJs are passed here. Although the last one's digits equal the CNPJ
            // accepted above, both flags end false after this call.
            Globais.DEFINE_CUSTOMIZACAO_EMPRESAS(new List<Regras.Empresa> { new Regras.Empresa { CPF_CNPJ = "12.345.678/0001-95" }, new Regras.Empresa { CPF_CNPJ = "04.528.015/0001-88" }, new Regras.Empresa { CPF_CNPJ = "111.222.333-44" } });
            Assert.False(Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS || Globais.POSSUI_CUSTOMIZACAO_TROCA);
            // A company with no CPF_CNPJ makes the call throw.
            Assert.Throws<Exception>(() => Globais.DEFINE_CUSTOMIZACAO_EMPRESAS(new List<Regras.Empresa> { new Regras.Empresa() }));
        }

        [Fact]
        public void LoginCorreto_exige_nome_senha_exata_e_vendedor()
        {
            Iniciar();
            using UsuarioRegras oDados = new UsuarioRegras();
            // The name is stored with a trailing space.
            oDados.Inserir(new Usuario { ID = 1, Nome = "Maria ", Senha = "Abc", ID_Vendedor = 10 });
            oDados.Inserir(new Usuario { ID = 2, Nome = "SEM VENDEDOR", Senha = "x", ID_Vendedor = 0 });
            Usuario oUsuario = null;

            // " maria" matches "Maria ", so the name comparison ignores case and surrounding
            // spaces. The password, as the next line shows, must match exactly.
            Assert.True(oDados.LoginCorreto(" maria", "Abc", ref oUsuario));
            Assert.Equal(10, oUsuario.ID_Vendedor);
            Assert.False(oDados.LoginCorreto("MARIA", "abc", ref oUsuario));
            Assert.False(oDados.LoginCorreto("JOSE", "Abc", ref oUsuario));
            // A failed login sets the ref user to null.
            Assert.Null(oUsuario);
            // Name and password match, but a user with ID_Vendedor 0 is still refused.
            Assert.False(oDados.LoginCorreto("sem vendedor", "x", ref oUsuario));
        }

        [Fact]
        public void Preco_vem_do_cliente_da_tabela_da_empresa_ou_do_produto_e_respeita_o_minimo()
        {
            // The current company uses table 1 as its default price table. Table 2 is listed but
            // is not the default.
            Globais.Empresa_Atual = new Regras.Empresa { ID_Pessoa = 100, ID_Tabela_Precos_Padrao = 1 };
            Globais.ListagemTabelaPreco_Clientes = new List<Tabela_Preco_Cliente>
            {
                new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 1, Preco = 22, Preco_Minimo_Permitido = 20 },
                new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 2, Preco = 0, Preco_Minimo_Permitido = 0 }
            };
            Globais.ListagemTabelaPreco_Empresas = new List<Tabela_Preco>
            {
                new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 1, Preco = 24, Preco_Minimo_Permitido = 21 },
                new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 2, Preco = 8, Preco_Minimo_Permitido = 7.5 },
                new Tabela_Preco { ID_Tabela_Precos = 2, IDProduto = 3, Preco = 6 }
            };

            // Client 7 has its own price for product 1, so 22 wins over the table's 24 and over
            // the passed 25.
            Assert.Equal(22, Produto.Consulta_Preco_Produto(7, 1, 25));
            // Client -1 has no client price, so the company's default table gives 24.
            Assert.Equal(24, Produto.Consulta_Preco_Produto(-1, 1, 25));
            // A client price of 0 is skipped, and the table price of 8 is used.
            Assert.Equal(8, Produto.Consulta_Preco_Produto(7, 2, 9));
            // Product 3 is only in table 2, not the default, so the passed price of 7 is returned.
            Assert.Equal(7, Produto.Consulta_Preco_Produto(7, 3, 7));

            // The client minimum of 20 is inclusive: 20 passes and 19.9 fails.
            Assert.True(Produto.Valida_Preco_Produto(7, 1, 20));
            Assert.False(Produto.Valida_Preco_Produto(7, 1, 19.9));
            // The client minimum of 0 is skipped, so the table minimum of 7.5 applies and 7 fails.
            Assert.False(Produto.Valida_Preco_Produto(7, 2, 7));
            // With no client row and no default-table row, any price passes.
            Assert.True(Produto.Valida_Preco_Produto(8, 3, 0.5));

            Globais.Empresa_Atual.ID_Tabela_Precos_Padrao = 0;
            // With no default table, even a product present in table 1 falls back to the passed
            // price.
            Assert.Equal(25, Produto.Consulta_Preco_Produto(8, 1, 25));
        }

        [Fact]
        public void Pedido_com_itens_pre_lancados_valida_cada_campo()
        {
            EntrarNaEmpresa(1);
            Clicar("cmdPedido");
            PedidoTab pagina = (PedidoTab)Pagina;
            // Each Valida call expects ValidaDados to refuse with exactly this message.
            void Valida(string mensagem) => Recusa(pagina.ValidaDados, mensagem);

            Valida("BrivobexPedidos: Preencha o Cliente do Pedido.");
            Escolher("pckCliente", Campo<Picker>("pckCliente").ItemsSource.Cast<clsDB_Cliente>().Single(c => c.ID_Pessoa_ERP == 500));
            Valida("BrivobexPedidos: Preencha a Forma de Pagamento do Pedido");
            Escolher("pckFormaPagamento", "À Prazo");
            // A double space between the day counts is refused, while a single space is accepted.
            Digitar("txtParcelamento", "30  60");
            Valida("BrivobexPedidos: Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.");
            Digitar("txtParcelamento", "30 60");
            // No item has a quantity yet, so the total is zero.
            Valida("BrivobexPedidos: O valor total do pedido deve ser maior que zero.");

            PedidoItens arroz = ((IEnumerable<PedidoItens>)Campo<ListView>("lstItens").ItemsSource).Single(i => i.IDProduto == 1);
            Executar(() => { arroz.Quantidade_Saida = 1; arroz.Quantidade_Troca = 2; });
            // The check fails because outgoing quantity 1 is less than exchange quantity 2.
            Valida("BrivobexPedidos: A quantidade de sáida do item 'ARROZ TIPO 1 5KG' não pode ser menor que a quantidade de troca do mesmo.");
            Executar(() => { arroz.Quantidade_Saida = 3; arroz.Unitario = 19; });
            // 19 is below the minimum for this client and product, while 20 is accepted.
            Valida("BrivobexPedidos: O valor unitário do item 'ARROZ TIPO 1 5KG' está abaixo do Preço Mínimo Permitido.");
            Executar(() => arroz.Unitario = 20);
            Valida("BrivobexPedidos: Informe a classificação da compra deste cliente.");
            // A fractional classification is refused; only whole numbers pass.
            Digitar("txtQuantidade_Compras", "1.5");
            Valida("BrivobexPedidos: Informe corretamente a classificação da compra deste cliente.");
            Digitar("txtQuantidade_Compras", "2");
            // Yesterday is refused, and today is accepted by the final check.
            Executar(() => Campo<DatePicker>("txtDataEntrega").Date = DateTime.Today.AddDays(-1));
            Valida("BrivobexPedidos: A Data de Entrega não pode ser anterior a Data Atual.");
            Executar(() => Campo<DatePicker>("txtDataEntrega").Date = DateTime.Today);
            Executar(() => Assert.True(pagina.ValidaDados()));
        }

        [Fact]
        public void Pedido_novo_valida_cliente_parcelas_troca_e_entrega()
        {
            EntrarNaEmpresa(0);
            Clicar("cmdPedido");
            Pedido_New pagina = (Pedido_New)Pagina;
            void Valida(string mensagem) => Recusa(pagina.ValidaDados, mensagem);

            Valida("BrivobexPedidos: Preencha o Cliente do Pedido.");
            Pesquisar("txtPesquisa");
            Tocar("lstClientes", 0);
            Escolher("pckFormaPagamento", "À Prazo");
            // "À Prazo" with no installment days is refused. Switching to "À Vista" removes that
            // requirement.
            Valida("BrivobexPedidos: Informe o prazo das parcelas em número de dias. Exemplo: 30 60 90.");
            Escolher("pckFormaPagamento", "À Vista");
            Digitar("txtPesquisa_Itens", "feijao");
            Pesquisar("txtPesquisa_Itens");
            // Tapping a found product adds it to lstItens_Pedido, which then holds a single item.
            Tocar("lstItens", 0);
            clsDB_Pedidos_Item feijao = ((IEnumerable<clsDB_Pedidos_Item>)Campo<ListView>("lstItens_Pedido").ItemsSource).Single();
            Executar(() => feijao.Quantidade_Troca = 2);
            Valida("BrivobexPedidos: A quantidade de sáida do item 'FEIJAO CARIOCA 1KG' não pode ser menor que a quantidade de troca do mesmo.");
            Executar(() => feijao.Quantidade_Troca = 0);
            Digitar("txtQuantidade_Compras", "1");
            Executar(() => Campo<DatePicker>("txtDataEntrega").Date = DateTime.Today.AddDays(-1));
            Valida("BrivobexPedidos: A Data de Entrega não pode ser anterior a Data Atual.");
        }

        [Fact]
        public void Sincronizacao_casa_clientes_pelo_ID_do_ERP_depois_pelo_CNPJ_e_exclui_os_marcados()
        {
            EntrarNaEmpresa(1);
            // A client created on the device with ID_Pessoa_ERP -1, carrying the same CNPJ that
            // ERP client 600 will have.
            clsDB_Cliente doAparelho = new clsDB_Cliente { ID_Pessoa_ERP = -1, TipoPessoa = "J", RazaoSocial = "LOJA NOVA", CPF_CNPJ = "60.701.190/0001-04", TipoLogradouro = "RUA", UF = "SP", Cidade = "SÃO PAULO" };
            Executar(() => new NovoCliente().Incluir(doAparelho, Globais.ID_Empresa_Atual));
            long idAna = PedidoTests.Cliente("ANA PAULA SOUZA"), idBoaVista = PedidoTests.Cliente("MERCADO BOA VISTA LTDA");
            // A synced order for Ana, so the test can check that deleting her also removes her
            // orders.
            Executar(() => new PedidoRegras().Inserir(new Pedido { IDClienteFornecedor = idAna, ID_Vendedor = 10, IDEmpresa = 100, Pedido_Sincronizado = true }));

            JsonArray clientesErp = ErpApi.Program.Dados["clientes"].AsArray();
            string hoje = DateTime.Today.ToString("yyyy-MM-dd");
            // Client 500 gets a new name containing quotes and a new CNPJ, so it can only be
            // matched by its ERP ID.
            JsonNode boaVista = clientesErp.Single(c => (long)c["ID_Pessoa_ERP"] == 500);
            boaVista["RazaoSocial"] = "MERCADO \"BOA VISTA\" EIRELI";
            boaVista["CPF_CNPJ"] = "00.000.000/0001-91";
            boaVista["DataAlteracao"] = hoje;
            // Clones the first ERP client through a JSON round trip, because a JsonNode can belong
            // to only one parent.
            JsonObject loja = JsonNode.Parse(clientesErp[0].ToJsonString()).AsObject();
            loja["ID_Pessoa_ERP"] = 600L;
            loja["RazaoSocial"] = "LOJA NOVA LTDA";
            loja["CPF_CNPJ"] = "60.701.190/0001-04";
            loja["DataAlteracao"] = hoje;
            clientesErp.Add(loja);
            JsonNode ana = clientesErp.Single(c => (long)c["ID_Pessoa_ERP"] == 501);
            // Marks Ana as deleted, with today's change date so the sync picks the change up.
            ana["Excluido"] = true;
            ana["DataAlteracao"] = hoje;

            Clicar("cmdSincornizar");

            clsDB_ClienteRegras oDados = new clsDB_ClienteRegras();
            // Client 500 keeps its local ID despite the changed CNPJ and takes the quoted name.
            Assert.Equal((idBoaVista, "MERCADO \"BOA VISTA\" EIRELI"), (oDados.GetObjetoSincronizado(500).ID_Pessoa, oDados.GetObjetoSincronizado(500).RazaoSocial));
            // ERP client 600 is matched by CNPJ to the device client, keeps that local ID and is
            // no longer marked as changed.
            Assert.Equal((doAparelho.ID_Pessoa, "LOJA NOVA LTDA", false), (oDados.GetObjetoSincronizado(600).ID_Pessoa, oDados.GetObjetoSincronizado(600).RazaoSocial, oDados.GetObjetoSincronizado(600).ClienteAlterado));
            Assert.Null(oDados.GetObjetoSincronizado(501));
            // Ana is removed along with her order.
            Assert.Equal(0, new PedidoRegras().GetPedidosCliente(idAna));
            // Three clients remain, because client 600 merged into the device row instead of
            // adding a new one.
            Assert.Equal(3, oDados.GetListagem("").Count);
        }

        [Fact]
        public void Pedidos_sem_numero_do_ERP_voltam_a_nao_sincronizados()
        {
            Iniciar();
            // Key "A" has ERP number 3001 and key "B" has number 0. Key "C" has no link row.
            new PedidosApp_ERP_Regras().Inserir(new PedidosApp_ERP { ID_Usuario = 1, ID_Pedido_ERP = 1, Numero_Pedido_ERP = 3001, Chave_APP = "A" });
            new PedidosApp_ERP_Regras().Inserir(new PedidosApp_ERP { ID_Usuario = 1, ID_Pedido_ERP = 2, Numero_Pedido_ERP = 0, Chave_APP = "B" });
            using PedidoRegras oDados = new PedidoRegras();
            // The four orders get IDs 1 to 4 in this order, and all start as synced.
            foreach (string chave in new[] { "A", "B", "C", "" })
                oDados.Inserir(new Pedido { Chave_APP = chave, Pedido_Sincronizado = true });

            oDados.Atualiza_Pedidos_Nao_Sincronizados();

            // "A" stays synced. "B", whose ERP number is 0, and "C", which has no link, go back to
            // unsynced. The empty key stays synced.
            Assert.Equal(new[] { true, false, false, true }, Enumerable.Range(1, 4).Select(id => oDados.GetObjeto(id).Pedido_Sincronizado));
        }

        [Fact]
        public void SQLite_devolve_a_chave_do_Insert_e_pesquisa_sem_diferenciar_maiusculas()
        {
            Iniciar();
            using clsDB_ClienteRegras oDados = new clsDB_ClienteRegras();
            clsDB_Cliente primeiro = new clsDB_Cliente { RazaoSocial = "Mercado Boa Vista", NomeFantasia = "BV", ClienteAlterado = true }, segundo = new clsDB_Cliente { RazaoSocial = "Padaria", NomeFantasia = "Pão Bom" };
            oDados.Inserir(primeiro);
            oDados.Inserir(segundo);
            // Each insert writes the new key back into the object: 1, then 2.
            Assert.Equal((1L, 2L), (primeiro.ID_Pessoa, segundo.ID_Pessoa));

            // "BOA" matches the company name regardless of case, and "bom" matches the trade name
            // "Pão Bom".
            Assert.Equal(new[] { "Mercado Boa Vista" }, oDados.GetListagem("BOA").Select(c => c.RazaoSocial));
            Assert.Equal(new[] { "Padaria" }, oDados.GetListagem("bom").Select(c => c.RazaoSocial));
            segundo.ClienteExcluido = true;
            oDados.Atualizar(segundo);
            // Clients marked as deleted drop out of the search.
            Assert.Empty(oDados.GetListagem("bom"));

            // AtualizarGeral clears ClienteAlterado on the stored clients.
            oDados.AtualizarGeral();
            Assert.False(oDados.GetListagem("BOA").Single().ClienteAlterado);
            Globais.ListagemClientesAPP = oDados.GetListagem("");
            Assert.Equal("Mercado Boa Vista", oDados.NomeCliente_Pedido(1));
            // Client 2 is deleted and so not in the loaded list, which makes the lookup return
            // null.
            Assert.Null(oDados.NomeCliente_Pedido(2));
        }

        [Fact]
        public void Tabelas_sem_chave_primaria_atualizam_e_excluem_pelas_colunas_da_linha()
        {
            Iniciar();
            using (Acesso_Empresa_Regras oAcesso = new Acesso_Empresa_Regras())
            {
                oAcesso.Inserir(new Acesso_Empresa { ID_Usuario = 1, ID_Empresa = 100 });
                oAcesso.Inserir(new Acesso_Empresa { ID_Usuario = 1, ID_Empresa = 200 });
                oAcesso.Deletar(new Acesso_Empresa { ID_Usuario = 1, ID_Empresa = 100 });
                Assert.Equal(new[] { 200L }, oAcesso.GetListagem(1).Select(a => a.ID_Empresa));
            }
            using (Vinculo_Pessoas_Regras oVinculos = new Vinculo_Pessoas_Regras())
            {
                oVinculos.Inserir(new Vinculo_Pessoas { ID_Pessoa = 7, ID_Empresa = 100 });
                oVinculos.Inserir(new Vinculo_Pessoas { ID_Pessoa = 7, ID_Empresa = 200 });
                oVinculos.Deletar(new Vinculo_Pessoas { ID_Pessoa = 7, ID_Empresa = 200 });
                Assert.Equal(new[] { 100L }, oVinculos.GetListagem(7).Select(v => v.ID_Empresa));
            }
            clsDB_Marcas_Empresas_App.Inserir(new clsDB_Marcas_Empresas_App { ID_Empresa = 100, ID_Marca = 1 });
            clsDB_Marcas_Empresas_App.Inserir(new clsDB_Marcas_Empresas_App { ID_Empresa = 100, ID_Marca = 2 });
            clsDB_Marcas_Empresas_App.Deletar(new clsDB_Marcas_Empresas_App { ID_Empresa = 100, ID_Marca = 1 });
            Assert.Equal(new[] { 2L }, clsDB_Marcas_Empresas_App.CarregarDados().Select(m => m.ID_Marca));
            using (Cliente_VendedorRegras oClientes = new Cliente_VendedorRegras())
            {
                oClientes.Inserir(new Cliente_Vendedor { CPF_CNPJ_Cliente = "A", ID_Vendedor = 10 });
                oClientes.Inserir(new Cliente_Vendedor { CPF_CNPJ_Cliente = "B", ID_Vendedor = 10 });
                // The row matched by CPF_CNPJ "A" changes its seller from 10 to 11, so the update
                // keys on the CPF_CNPJ column.
                oClientes.Atualizar(new Cliente_Vendedor { CPF_CNPJ_Cliente = "A", ID_Vendedor = 11 });
                oClientes.Deletar(new Cliente_Vendedor { CPF_CNPJ_Cliente = "B", ID_Vendedor = 10 });
                Assert.Equal(new[] { ("A", 11L) }, oClientes.GetListagem().Select(c => (c.CPF_CNPJ_Cliente, c.ID_Vendedor)));
            }
            using (PedidosApp_ERP_Regras oLinks = new PedidosApp_ERP_Regras())
            {
                oLinks.Inserir(new PedidosApp_ERP { ID_Usuario = 1, Chave_APP = "A", ID_Pedido_ERP = 1 });
                oLinks.Inserir(new PedidosApp_ERP { ID_Usuario = 1, Chave_APP = "B", ID_Pedido_ERP = 2 });
                // The link row with key "A" gets ERP number 3001.
                oLinks.Atualizar(new PedidosApp_ERP { ID_Usuario = 1, Chave_APP = "A", ID_Pedido_ERP = 1, Numero_Pedido_ERP = 3001 });
                // A delete given only Chave_APP removes link "B".
                oLinks.Deletar(new PedidosApp_ERP { Chave_APP = "B" });
                Assert.Equal(new[] { ("A", 3001L) }, oLinks.GetListagem().Select(l => (l.Chave_APP, l.Numero_Pedido_ERP)));
            }
            using (Tabela_Preco_Regras oTabela = new Tabela_Preco_Regras())
            {
                oTabela.Inserir(new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 1, Preco = 24 });
                oTabela.Inserir(new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 2, Preco = 8 });
                // The row for table 1, product 2 has its price and minimum updated, and the
                // deleted row for product 1 disappears.
                oTabela.Atualizar(new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 2, Preco = 9, Preco_Minimo_Permitido = 7 });
                oTabela.Deletar(new Tabela_Preco { ID_Tabela_Precos = 1, IDProduto = 1 });
                Assert.Equal(new[] { (2L, 9.0, 7.0) }, oTabela.GetListagem().Select(t => (t.IDProduto, t.Preco, t.Preco_Minimo_Permitido)));
            }
            using (Tabela_Preco_Cliente_Regras oTabela = new Tabela_Preco_Cliente_Regras())
            {
                oTabela.Inserir(new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 1, Preco = 22 });
                oTabela.Inserir(new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 2, Preco = 8 });
                oTabela.Atualizar(new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 2, Preco = 9, Preco_Minimo_Permitido = 7 });
                oTabela.Deletar(new Tabela_Preco_Cliente { IDCliente = 7, IDProduto = 1 });
                Assert.Equal(new[] { (2L, 9.0, 7.0) }, oTabela.GetListagem().Select(t => (t.IDProduto, t.Preco, t.Preco_Minimo_Permitido)));
            }
        }

        [Fact]
        public void Itens_filtrados_sem_filtro_sao_todos_os_itens()
        {
            Iniciar();
            Pedido pedido = new Pedido();
            pedido.Itens.Add(new PedidoItens { DescricaoProduto = "ARROZ", CodigoProduto = "001" });
            // With no filter set, ItensFiltrados returns every item. "feijao" matches nothing in
            // "ARROZ".
            Assert.Single(pedido.ItensFiltrados);
            pedido.FiltroAtual = "feijao";
            Assert.Empty(pedido.ItensFiltrados);
        }
    }
}
