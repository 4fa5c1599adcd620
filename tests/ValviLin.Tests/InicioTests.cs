using System.Linq;
using ValviLin.Componentes;
using ValviLin.Regras;
using Xunit;
using static ValviLin.Tests.Aplicativo;

namespace ValviLin.Tests
{
    public class InicioTests
    {
        [Fact]
        public void Primeiro_inicio_mostra_a_configuracao_e_depois_o_login_com_a_URL()
        {
            Iniciar();
            Assert.IsType<Configuracao>(Pagina);

            Configurar();
            Assert.IsType<Login>(Pagina);

            Globais.URLBase_API = null;
            Reiniciar();
            Assert.IsType<Login>(Pagina);
            Assert.Equal("http://" + UrlErp, Globais.URLBase_API);
        }

        [Fact]
        public void Login_e_empresa_abrem_o_menu()
        {
            EntrarNaEmpresa(0);
            System.Console.WriteLine(string.Join("\n", Alertas));
            Assert.IsType<Menu>(Pagina);
        }
    }
}
