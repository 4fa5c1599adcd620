/*
 * Lists the stored companies and makes the tapped one the current company before handing
 * navigation to the main page. The constructor builds the list through CarregarEmpresas, binds it
 * to lstEmpresas and assigns the row template. A tap copies the company's id, name and object into
 * Globais and picks the customization from its CPF_CNPJ. The page is then removed from the stack
 * beneath the new MasterPage. CriaProdutos and DeletaProdutos work on the product table through
 * ProdutoRegras and do not touch the company list.
 */
using ValviLin.Regras;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class Empresa : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance of this page.
        /// </summary>
        public static MasterDetailPage masterdetailpage { get; set; }

        public Empresa()
        {
            // The logo toolbar item has no Command, so tapping it does nothing.
            this.ToolbarItems.Add(new ToolbarItem { Icon = "LogoApp.png" });

            InitializeComponent();

            // This must follow InitializeComponent, because lstEmpresas is only assigned there.
            MontaSelecaoEmpresa();
        }

        private void MontaSelecaoEmpresa()
        {
            try
            {
                List<ValviLin.Regras.Empresa> innerList = new List<ValviLin.Regras.Empresa>();
                // The list is passed by ref and appended to. If loading fails partway, whatever
                // was added is still bound below.
                CarregarEmpresas(ref innerList);

                lstEmpresas.ItemsSource = innerList;
                // The template is assigned after ItemsSource, and rows take the custom cell layout
                // once it is set.
                FormataListView();
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em MontaSelecaoEmpresa", erro.Message, "OK");
            }
        }

        private async void lstEmpresas_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Read from SelectedItem rather than e.Item; Globais and the customization are set
                // from this company before the main page opens.
                ValviLin.Regras.Empresa oEmpresa = (ValviLin.Regras.Empresa)lstEmpresas.SelectedItem;

                Globais.ID_Empresa_Atual = oEmpresa.ID_Pessoa;
                Globais.Nome_Empresa_Atual = oEmpresa.RazaoSocial;
                Globais.Empresa_Atual = oEmpresa;
                // The customization is chosen from the company's CPF_CNPJ after it passes through
                // Globais.SomenteNumeros.
                Globais.DEFINE_CUSTOMIZACAO(Globais.SomenteNumeros(oEmpresa.CPF_CNPJ));

                // The main page is put under this one and this one is popped, so Back does not
                // return to company selection.
                this.Navigation.InsertPageBefore(new MasterPage(), this);
                await this.Navigation.PopAsync();

            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [lstEmpresas_ItemTapped]", erro.Message, "OK");
            }
        }

        /// <summary>
        /// Appends to the caller's list; on error the alert shows and the list keeps whatever was
        /// added before the failure.
        /// </summary>
        private void CarregarEmpresas(ref List<ValviLin.Regras.Empresa> oListagem)
        {
            try
            {
                EmpresaRegras oDados = new EmpresaRegras();

                //Buscando emrpesas
                foreach (var item in oDados.GetListagem())
                {
                    // Items are copied one by one into the caller's list, so the list instance
                    // bound to the ListView is the one filled here.
                    oListagem.Add(item);
                }
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em CarregarEmpresas", erro.Message, "OK");
            }
        }

        private void CriaProdutos()
        {
            try
            {
                ProdutoRegras oDados = new ProdutoRegras();

                // Seeds products 0 to 20 (21 rows, price equal to index) only when the product
                // table is empty.
                if (oDados.GetListagem().Count == 0)
                {
                    // For each index the id, price and internal code all equal it. For example, i
                    // = 5 gives "Produto 5", price 5 and code "5", with unit "KG" and an empty
                    // barcode.
                    for (int i = 0; i <= 20; i++)
                    {
                        Produto oProduto = new Produto()
                        {
                            IDProduto = i,
                            DescricaoReduzida = "Produto " + i,
                            UnidadeMedida = "KG",
                            Preco = i,
                            CodigoInterno = Convert.ToString(i),
                            CodigoBarras = ""
                        };

                        oDados.Inserir(oProduto);
                    }
                }
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em CriaProdutos", erro.Message, "OK");
            }
        }

        private void DeletaProdutos()
        {
            try
            {
                ProdutoRegras oDados = new ProdutoRegras();

                // Rows are deleted one at a time. If Deletar throws partway, the rows before it
                // stay deleted and the alert shows.
                foreach (var item in oDados.GetListagem())
                {
                    oDados.Deletar(item);
                }
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em DeletaProdutos", erro.Message, "OK");
            }
        }

        private void FormataListView()
        {
            try
            {
                // The factory runs once per cell, so each row gets its own Label and Image. The
                // "RazaoSocial" binding path must match the Empresa property name.
                lstEmpresas.ItemTemplate = new DataTemplate(() =>
                {
                    var nameCell = new Label();
                    nameCell.SetBinding(Label.TextProperty, "RazaoSocial");
                    nameCell.FontAttributes = FontAttributes.Bold;
                    nameCell.FontSize = 16;

                    // Every row shows the same icon; only the bound name text differs.
                    Image ImgEmpresa = new Image { Source = "Empresa.png" };

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    Spacing = 0,
                                    Children =
                                    {
                                        ImgEmpresa,
                                        nameCell
                                    }
                                }
                            }
                        }
                    };
                });
            }
            catch (Exception erro)
            {
                DisplayAlert("Errom em FormataListView", erro.Message, "OK");
            }
        }
    }
}
