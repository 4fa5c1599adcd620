// Replacement for the company's ERP Web API (shared/erp-api.md), which can't be had here. Every
// answer is computed from seed.json, loaded at start, and from what the app posts, which is kept
// in memory while it runs. Run: dotnet run --project stubs/ErpApi -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ErpApi
{
    public static class Program
    {
        /// <summary>
        /// The ERP's data: seed.json's lists, each row a JSON object, changed by what is posted.
        /// </summary>
        public static JsonObject Dados { get; private set; }

        public static void Main(string[] args) => Criar(args).Run();

        /// <summary>
        /// Puts the ERP's data back to seed.json, dropping what was posted.
        /// </summary>
        public static void CarregarSemente() => Dados = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();

        public static WebApplication Criar(string[] args)
        {
            CarregarSemente();
            WebApplication app = WebApplication.Create(args);
            const string api = "/api/{rota}/{chave}/";

            app.MapGet("/", () => "true");
            app.MapGet("/api/Internet/{chave}", () => "true");
            app.MapGet("/api/validaexisteusuario/{chave}/{nome}/{senha}", (string nome, string senha) =>
                Json(Lista("usuarios").FirstOrDefault(u => Texto(u, "Nome").ToUpper() == Decodificar(nome).ToUpper() && Texto(u, "Senha") == Decodificar(senha)) ?? new JsonObject { ["ID"] = -1 }));
            app.MapGet(api + "{id}", (string rota, long id) => rota switch
            {
                "acessoempresa" => Linhas(Lista("acesso").Where(a => Num(a, "ID_Usuario") == id)),
                "empresa" => Linhas(Lista("empresas").Where(e => Lista("acesso").Any(a => Num(a, "ID_Usuario") == id && Num(a, "ID_Empresa") == Num(e, "ID_Pessoa")))),
                "entregadores_vendedores" => Linhas(Lista("entregadores_vendedores").Where(p => Num(p, "ID_Empresa") == id)),
                "pedidos" => Linhas(Lista("pedidos").Where(p => Num(p, "ID_Vendedor") == id)),
                "grupossubgrupos_vendedor" => Linhas(Lista("grupossubgrupos_vendedor").Where(g => Num(g, "ID_Vendedor") == id)),
                "tabelapreco_itens" => Linhas(Lista("tabelapreco_itens").Where(t => id == -1 || Lista("empresas").Any(e => Num(e, "ID_Pessoa") == id && Num(e, "ID_Tabela_Precos_Padrao") == Num(t, "ID_Tabela_Precos")))),
                _ => Results.NotFound()
            });
            app.MapGet(api, (string rota) => rota switch
            {
                "produtos_v2" or "tabelaprecocliente" or "grupos_clientes" or "ramoatividade_cliente" or "marcas_empresas_app" => Linhas(Lista(rota)),
                "clientes_vendedores" => Linhas(Lista("clientes").Where(c => !Excluido(c)).Select(c => new JsonObject { ["CPF_CNPJ_Cliente"] = Texto(c, "CPF_CNPJ"), ["ID_Vendedor"] = Num(c, "ID_Vendedor") })),
                _ => Results.NotFound()
            });
            app.MapGet("/api/clientes_ciclo_de_compras/{chave}/{idEmpresa}/{idVendedor}", (long idEmpresa, long idVendedor) =>
                Linhas(Lista("clientes_ciclo_de_compras").Where(c => (idEmpresa == -1 || Num(c, "ID_Empresa") == idEmpresa) && Num(c, "ID_Vendedor_Cliente") == idVendedor)));
            app.MapGet("/api/clientes_v2/{chave}/{idEmpresa}/{idVendedor}/{data}/{excluidos}", (long idEmpresa, long idVendedor, string data, bool excluidos) =>
                Linhas(Lista("clientes").Where(c => Num(c, "ID_Empresa") == idEmpresa && Num(c, "ID_Vendedor") == idVendedor && Excluido(c) == excluidos && Desde(c, data))));
            app.MapGet("/api/pedidosapp_erp/{chave}/{idEmpresa}/{data}", (long idEmpresa, string data) =>
                Linhas(Lista("pedidos").Where(p => (idEmpresa == -1 || Num(p, "IDEmpresa") == idEmpresa) && Desde(p, data))
                    .Select(p => new JsonObject { ["ID_Usuario"] = Num(p, "ID_Usuario"), ["ID_Pedido_ERP"] = Num(p, "ID_Pedido_ERP"), ["Numero_Pedido_ERP"] = Num(p, "Numero_Pedido_ERP"), ["Chave_APP"] = Texto(p, "Chave_APP") })));
            app.MapGet("/api/cnpj/{chave}/{cnpj}/{idEmpresa}", (string cnpj) =>
                Dados["cnpj"][cnpj] is JsonNode dadosCnpj ? Json(dadosCnpj) : Results.NotFound("CNPJ não encontrado"));

            // New or edited clients: matched on CPF_CNPJ, given an ERP id, linked to the company and
            // seller, and marked changed today so the same sync's delta brings them back.
            app.MapPost("/api/clientes_v2/", (long iIDEmpresa, long iID_Vendedor, JsonArray clientes) =>
            {
                foreach (JsonObject cliente in clientes.Select(c => c.DeepClone().AsObject()))
                {
                    JsonObject existente = Lista("clientes").FirstOrDefault(c => Texto(c, "CPF_CNPJ") == Texto(cliente, "CPF_CNPJ"));
                    cliente["ID_Pessoa_ERP"] = existente != null ? Num(existente, "ID_Pessoa_ERP") : Lista("clientes").Max(c => Num(c, "ID_Pessoa_ERP")) + 1;
                    cliente["ID_Empresa"] = iIDEmpresa;
                    cliente["ID_Vendedor"] = iID_Vendedor;
                    cliente["DataAlteracao"] = DateTime.Today.ToString("yyyy-MM-dd");
                    Substituir("clientes", existente, cliente);
                }
                return Json(new JsonArray());
            });

            // Orders: Conteudo is Base64 of a 4-byte little-endian length and the gzip of the orders'
            // JSON. Each is stored or replaced on Chave_APP, with an ERP id and number, under the ERP
            // id of its client.
            app.MapPost("/api/pedidos/", (long iIDEmpresa, long iIDUsuario, JsonArray conteudos) =>
            {
                foreach (JsonNode conteudo in conteudos)
                {
                    byte[] bytes = Convert.FromBase64String(Texto(conteudo, "Conteudo"));
                    using var gzip = new GZipStream(new MemoryStream(bytes, 4, bytes.Length - 4), CompressionMode.Decompress);
                    foreach (JsonObject pedido in JsonNode.Parse(gzip).AsArray().Select(p => p.DeepClone().AsObject()))
                    {
                        JsonObject existente = Lista("pedidos").FirstOrDefault(p => Texto(p, "Chave_APP") == Texto(pedido, "Chave_APP"));
                        long idErp = existente != null ? Num(existente, "ID_Pedido_ERP") : Lista("pedidos").Select(p => Num(p, "ID_Pedido_ERP")).DefaultIfEmpty(0).Max() + 1;
                        long idCliente = Num(pedido, "IDClienteFornecedor_ERP");
                        if (idCliente <= 0)
                            idCliente = Lista("clientes").Where(c => Texto(c, "RazaoSocial") == Texto(pedido, "NomeCliente")).Select(c => Num(c, "ID_Pessoa_ERP")).FirstOrDefault(-1);
                        pedido["IDClienteFornecedor"] = idCliente;
                        pedido["ID_Pedido_ERP"] = idErp;
                        pedido["Numero_Pedido_ERP"] = idErp + 3000;
                        pedido["ID_Usuario"] = iIDUsuario;
                        pedido["IDEmpresa"] = iIDEmpresa;
                        pedido["DataAlteracao"] = DateTime.Today.ToString("yyyy-MM-dd");
                        Substituir("pedidos", existente, pedido);
                    }
                }
                return Json(new JsonArray());
            });
            return app;
        }

        static IEnumerable<JsonObject> Lista(string nome) => Dados[nome].AsArray().Select(n => n.AsObject());

        static void Substituir(string nome, JsonObject antigo, JsonObject novo)
        {
            JsonArray lista = Dados[nome].AsArray();
            if (antigo != null)
                lista.Remove(antigo);
            lista.Add(novo);
        }

        static string Texto(JsonNode no, string campo) => no[campo]?.ToString();

        static long Num(JsonNode no, string campo) => no[campo] == null ? 0 : long.Parse(no[campo].ToString(), CultureInfo.InvariantCulture);

        static bool Excluido(JsonNode cliente) => cliente["Excluido"]?.GetValue<bool>() == true;

        static string Decodificar(string segmento) => segmento.Replace("%2F", "/").Replace("%2f", "/");

        /// <summary>
        /// A changed-since filter: the row's DataAlteracao is on or after the dd-MM-yyyy date.
        /// </summary>
        static bool Desde(JsonNode no, string data) =>
            DateTime.Parse(Texto(no, "DataAlteracao"), CultureInfo.InvariantCulture) >= DateTime.ParseExact(data, "dd-MM-yyyy", CultureInfo.InvariantCulture);

        static IResult Linhas(IEnumerable<JsonNode> linhas) => Json(new JsonArray(linhas.Select(l => l.DeepClone()).ToArray()));

        /// <summary>
        /// Written as the ERP's JSON writer does: a quote in a value as \", other text as it is.
        /// </summary>
        static IResult Json(JsonNode no) => Results.Content(no.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }), "application/json; charset=utf-8");
    }
}
