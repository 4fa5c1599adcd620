/*
 * Process-wide static state for the app: the current company, user and seller, the API base URL,
 * cached lists filled elsewhere, and a shared SQLite connection. Conectar must run before the
 * static clsDB_ classes use conexaoSQLite, because that field stays null until then. It also holds
 * helpers that strip punctuation, check digits, unwrap string-encoded JSON and gzip text to
 * Base64. DEFINE_CUSTOMIZACAO_EMPRESAS reads a company list and sets the two customization flags
 * from the first tax ID it recognizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.IO.Compression;
using SQLite.Net;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Globais
    {
        /// <summary>
        /// Starts at -1 until a company is chosen; the other ID fields start at 0.
        /// </summary>
        public static long ID_Empresa_Atual = -1;
        public static Page oFormLoading;
        public static string Nome_Empresa_Atual;
        public static Empresa Empresa_Atual;

        public static long ID_Usuario_Atual;
        public static long ID_Vendedor_Atual;
        public static long ID_Perfil_Usuario_Atual;
        public static string Nome_Usuario_Atual;
        public static string URLBase_API;

        public static Android.Content.Context Contexto;

        /// <summary>
        /// A single connection shared by the clsDB_ classes, unlike the rule classes, which each
        /// open their own connection to the same file.
        /// </summary>
        public static SQLiteConnection conexaoSQLite;


        /// <summary>
        /// Deletes only the listed separators, so letters and other symbols stay in place. For
        /// example, "(11) 2345-6789" becomes "1123456789". A null input makes Replace throw, and
        /// the catch rethrows that error with a message prefix.
        /// </summary>
        public static string SomenteNumeros(string str)
        {
            string retorno = null;

            try
            {
                retorno = str.Replace("-", "");
                retorno = retorno.Replace(".", "");
                retorno = retorno.Replace(",", "");
                retorno = retorno.Replace("_", "");
                retorno = retorno.Replace("/", "");
                retorno = retorno.Replace("%", "");
                retorno = retorno.Replace("(", "");
                retorno = retorno.Replace(")", "");
                retorno = retorno.Replace(":", "");
                retorno = retorno.Replace("'", "");
                retorno = retorno.Replace(" ", "");
                // After every space has been removed, Trim only strips other whitespace such as
                // tabs or line breaks at the ends.
                retorno = retorno.Trim();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro em Validação do SomenteNumeros:" + ex.Message);
            }

            return retorno;
        }

        public static string Estados { get; set; }

        /// <summary>
        /// An empty string returns false, because the flag starts false and the loop never runs.
        /// Char.IsNumber also accepts Unicode numeric characters beyond 0-9. For example, "12a"
        /// sets the flag true, true, then false and stops.
        /// </summary>
        public static bool IsNumeric(string data)
        {
            var isNumeric = false;

            foreach (char character in data.ToCharArray())
            {
                isNumeric = Char.IsNumber(character);
                if (!isNumeric)
                {
                    break;
                }
            }

            return isNumeric;
            
        }

        /// <summary>
        /// A JSON object or list sent as a quoted string is read as that string, so it parses as
        /// an object; any other text is already JSON and is returned as it is. For example
        /// "{\"a\":1}" becomes {"a":1}, and quotes inside field values stay escaped.
        /// </summary>
        public static string AjustaJson(string retornoJSon)
        {
            string retorno = null;

            try
            {
                // Only text whose first non-blank character is a quote goes to the deserializer;
                // anything else is returned unchanged.
                retorno = retornoJSon.TrimStart().StartsWith("\"") ? Newtonsoft.Json.JsonConvert.DeserializeObject<string>(retornoJSon) : retornoJSon;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro em Validação do SomenteNumeros:" + ex.Message);
            }

            return retorno;
        }

        /// <summary>
        /// Output layout: four bytes holding the uncompressed UTF-8 byte count in the machine's
        /// byte order, followed by the gzip data, all encoded as Base64. For "abc", the header
        /// holds 3.
        /// </summary>
        public static string Compacta(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // The gzip stream is opened with leaveOpen set to true, so disposing it flushes the
            // final gzip block without closing memoryStream, which is still read below.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            // The write left the position at the end, so it must be rewound or the Read below
            // would copy nothing.
            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            // Four extra bytes are reserved at the front for the length header, and the compressed
            // bytes are copied in after them at offset 4.
            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);

        }

        /// <summary>
        /// Sets the shared connection to the same TelroTra.db3 file that the rule classes use, then
        /// ensures the tables that the clsDB_ classes need.
        /// </summary>
        public static void Conectar()
        {
            var config = DependencyService.Get<IConfig>();

            string caminhoArquivo = Path.Combine(config.DiretorioSQLite, "TelroTra.db3");
            conexaoSQLite = new SQLiteConnection(config.Plataforma, caminhoArquivo);
            Atualizar_Tabelas();
        }

        /// <summary>
        /// Creates each listed table if it does not exist. It needs conexaoSQLite to be set
        /// already, which Conectar does first.
        /// </summary>
        public static void Atualizar_Tabelas()
        {
            conexaoSQLite.CreateTable<clsDB_Grupos_Clientes>();
            conexaoSQLite.CreateTable<clsDB_Ramo_Atividade>();
            conexaoSQLite.CreateTable<clsDB_Clientes_Ciclo_de_Compras>();
            conexaoSQLite.CreateTable<clsDB_Marcas_Empresas_App>();

            conexaoSQLite.CreateTable<clsDB_Pedido>();
            conexaoSQLite.CreateTable<clsDB_Pedidos_Item>();
        }

        /// <summary>
        /// In-memory caches that this class never fills; code such as Pedido.cliente searches
        /// ListagemClientesAPP directly.
        /// </summary>
        public static List<Empresa> ListagemEmpresas { get; set; }
        public static List<clsDB_Cliente> ListagemClientesAPP { get; set; }
        public static List<Tabela_Preco_Cliente> ListagemTabelaPreco_Clientes {get;set;}
        public static List<Tabela_Preco> ListagemTabelaPreco_Empresas { get; set; }        
        public static List<Produto> ListagemProdutos { get; set; }
        public static List<clsDB_Grupos_Clientes> ListagemGrupos_Clientes { get; set; }

        public static List<clsDB_Ramo_Atividade> ListagemRamos_Atividade { get; set; }
        public static List<Cliente_Vendedor> ListagemClientes_x_Vendedores { get; set; }

        public static List<clsDB_Clientes_Ciclo_de_Compras> ListagemClientes_Ciclo_de_Compras {get;set;}
        public static List<clsDB_Marcas_Empresas_App> ListagemMarcas_Empresas_App { get; set; }
        public static List<Vinculo_Pessoas> Listagem_Vinculos_Pessoas { get; set; }

        public static bool POSSUI_CUSTOMIZACAO_TROCA { get; set; }
        public static bool POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS { get; set; }

        /// <summary>
        /// Returns true and sets both flags only for tax IDs listed in the cases. The input is
        /// compared exactly, so it must already contain digits only, which is why the caller passes
        /// it through SomenteNumeros.
        /// </summary>
        public static bool DEFINE_CUSTOMIZACAO (string _sCPF_CNPJ)
        {
            bool retorno = true;
            
            try
            {
                switch (_sCPF_CNPJ)
                {
                    case "21310751000184":
                    case "82373077000171":
                        Globais.POSSUI_CUSTOMIZACAO_TROCA = true;
                        Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS = false;
                        return retorno;

                    case "06114162000137":
                    case "08286956000103":
                    case "10413632000130":
                    case "02475773000150":
                    case "06979257000113":
                    case "05443989000121":
                    case "04160072000157":
                    case "05655979000150":
                    case "24147437000110":
                    case "02475773000311":
                    case "02475773000230":
                    case "11122233344":
                    case "06114162000218":
                    case "34057676000133":
                        Globais.POSSUI_CUSTOMIZACAO_TROCA = true;
                        Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS = true; //Pré-Lancado nos itens dos pedidos
                        return retorno;

                    case "38770962000100":
                    case "22851425000147":
                        Globais.POSSUI_CUSTOMIZACAO_TROCA = false;
                        Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS = false;
                        return retorno;

                    case "04528015000188":
                        Globais.POSSUI_CUSTOMIZACAO_TROCA = false;
                        Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS = false;
                        return retorno;

                    // For an unknown tax ID, the flags keep whatever values they already had, and
                    // only the false result reports that no match was found.
                    default:
                        retorno = false;
                        return retorno;

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro em [DEFINE_CUSTOMIZACAO]: " + ex.Message);
            }

            
        }

        /// <summary>
        /// A null list does nothing. Otherwise, the companies are checked in list order.
        /// </summary>
        public static void DEFINE_CUSTOMIZACAO_EMPRESAS (List<Empresa> _oLista_Empresa)
        {
            try
            {
                if (_oLista_Empresa != null)
                {
                    foreach(Empresa emp in _oLista_Empresa)
                    {
                        // Stops at the first company that DEFINE_CUSTOMIZACAO recognizes, so that
                        // company's flags win. If no company matches, the flags keep their earlier
                        // values. A null CPF_CNPJ makes SomenteNumeros throw, and that error is
                        // wrapped again here.
                        if (DEFINE_CUSTOMIZACAO(Globais.SomenteNumeros(emp.CPF_CNPJ)))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro em [DEFINE_CUSTOMIZACAO_EMPRESAS]: " + ex.Message);
            }
        }
    }
}
