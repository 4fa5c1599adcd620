/*
 * Shows one client's read-only details, looked up by ID in the shared in-memory client list, and
 * offers edit, delete and new-order actions. The constructor stores the ID, which Alterar, Excluir
 * and cmdNovoPedido_Click all reuse, then fills the labels through CarregarDadosCliente and
 * PreencheDadosTela. Excluir refuses to delete clients that have orders or that carry an ERP ID.
 * Otherwise it flags the record as deleted, drops it from the shared list and rearranges the
 * navigation stack so the user lands on a newly built client listing.
 */
namespace ValviLin.Componentes {
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class VisualizarCliente : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Set once in the constructor and reused by every toolbar and button action on this page.
        /// </summary>
        private long ID_Cliente_Atual;
        
        public VisualizarCliente(long ID) {
            
            ToolbarItems.Add(new ToolbarItem {
                    Icon = "Alterar.png",
                    Command = new Command(Alterar),
            });
            
            ToolbarItems.Add(new ToolbarItem {
                    Icon = "Excluir.png",
                    Command = new Command(Excluir),
            });
            this.InitializeComponent();
            ID_Cliente_Atual = ID;
            CarregarDadosCliente(ID);
        }
        
        public void Alterar() {
            try {
                // The push is not awaited, so the catch only sees exceptions raised while the call
                // starts.
                this.Navigation.PushAsync(new AlterarCliente(ID_Cliente_Atual));
            }
            catch (Exception ex) {
                DisplayAlert("Erro em cmdAlterar_Clicked", ex.Message, "OK");
            }
        }
        
        public async void Excluir() {
            Regras.clsDB_Cliente cliente = new Regras.clsDB_Cliente();
            Regras.clsDB_ClienteRegras dados = new Regras.clsDB_ClienteRegras();
            try {
                
                using (Regras.PedidoRegras pedidoscliente = new Regras.PedidoRegras()) {
                    // Any order count above zero blocks deletion. The using block disposes the
                    // order rules object before the later checks run.
                    if (pedidoscliente.GetPedidosCliente(this.ID_Cliente_Atual) > 0) {
                        await DisplayAlert("BrivobexPedidos", "Impossível excluir o Cliente porque já está sendo utilizado em Pedidos.", "OK");
                        return;
                    }
                }
                cliente = Regras.Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == ID_Cliente_Atual);
                // A client with a positive ERP ID is rejected with the synchronized-record
                // message.
                if (cliente.ID_Pessoa_ERP > 0) {
                    await DisplayAlert("BrivobexPedidos", "Impossível excluir o Cliente, o mesmo foi sincronizado do Banco de Dados.", "OK");
                    return;
                }
                if (await DisplayAlert("Excluir Cliente", "Deseja realmente excluir o cliente?", "Sim", "Não")) {
                    // Deletion sets a flag that is saved through Atualizar rather than removing
                    // the stored record. Removing the client from the shared list keeps other
                    // screens from showing it.
                    cliente.ClienteExcluido = true;
                    dados.Atualizar(cliente);
                    Regras.Globais.ListagemClientesAPP.Remove(cliente);
                    await DisplayAlert("Sucesso!", "Registro Excluído com Sucesso.", "OK");
                    // Example with the stack [Home, ListagemClientes, VisualizarCliente] and count
                    // 3: the page at index 1 is removed, a new ListagemClientes is inserted just
                    // below this page, and the pop leaves [Home, new ListagemClientes]. This needs
                    // at least two pages on the stack.
                    int count = this.Navigation.NavigationStack.Count;
                    this.Navigation.RemovePage(this.Navigation.NavigationStack[count - 2]);
                    this.Navigation.InsertPageBefore(new ListagemClientes(), this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]);
                    await this.Navigation.PopAsync();
                }
            }
            catch (Exception ex) {
                await DisplayAlert("Erro em cmdExcluir_Clicked", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// If no client matches the ID, the labels keep their layout defaults.
        /// </summary>
        private void CarregarDadosCliente(long ID_Cliente) {
            try {
                Regras.clsDB_Cliente cliente = new Regras.clsDB_Cliente();
                cliente = Regras.Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == ID_Cliente);
                if (cliente != null) {
                    PreencheDadosTela(cliente);
                }
            }
            catch (Exception ex) {
                DisplayAlert("Erro em CarregarDadosCliente", ex.Message, "OK");
            }
        }
        
        private void PreencheDadosTela(Regras.clsDB_Cliente cliente) {
            try {
                this.lblRazaoSocial.Text = cliente.RazaoSocial;
                this.lblNomeFantasia.Text = cliente.NomeFantasia;
                this.lblCPF_CNPJ.Text = cliente.CPF_CNPJ;
                // The number is appended only when present. For example, "Rua A" with "10" shows
                // "Rua A, 10", and with an empty number it shows "Rua A".
                this.lblLogradouro.Text = cliente.Logradouro + (string.IsNullOrEmpty(cliente.Numero) ? "" : ", " + cliente.Numero);
                this.lblBairro.Text = cliente.Bairro;
                this.lblCidade.Text = cliente.Cidade;
                this.lblUF.Text = cliente.UF;
                this.lblCEP.Text = cliente.CEP;
                // The slash is always added, so a blank mobile number shows as "1234/".
                this.lblFones.Text = cliente.TelefonePrincipal + "/" + cliente.CelularPrincipal;
                this.lblEmail.Text = cliente.EmailPrincipal;
                string grupo = "";
                // The group name is looked up only for a positive ID. An unknown ID leaves the
                // label empty, and the activity sector below follows the same rule.
                if (cliente.IDGrupoCliente > 0) {
                    Regras.clsDB_Grupos_Clientes gru = Regras.Globais.ListagemGrupos_Clientes.FirstOrDefault(f => f.ID == cliente.IDGrupoCliente);
                    if (gru != null) {
                        grupo = gru.Descricao;
                    }
                }
                this.lblGrupo.Text = grupo;
                string ramo_atividade = "";
                if (cliente.ID_Ramo_Atividade > 0) {
                    Regras.clsDB_Ramo_Atividade rat = Regras.Globais.ListagemRamos_Atividade.FirstOrDefault(f => f.ID == cliente.ID_Ramo_Atividade);
                    if (rat != null) {
                        ramo_atividade = rat.Descricao;
                    }
                }
                this.lblRamo_Atividade.Text = ramo_atividade;
            }
            catch (Exception ex) {
                DisplayAlert("Erro em PreencheDadosTela", ex.Message, "OK");
            }
        }
        
        private void cmdNovoPedido_Click(object sender, EventArgs e) {
            try {
                // A global flag chooses between the two order screens. Both receive true, no
                // existing order, and this client's ID.
                if (Regras.Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS) {
                    this.Navigation.PushAsync(new PedidoTab(true, null, ID_Cliente_Atual));
                }
                else {
                    this.Navigation.PushAsync(new Pedido_New(true, null, ID_Cliente_Atual));
                }
            }
            catch (Exception ex) {
                DisplayAlert("Erro em cmdNovoPedido_Click", ex.Message, "OK");
            }
        }
    }
}
