namespace ValviLin.Regras
{
    /// <summary>
    /// Company data found by CNPJ, used to fill the customer form.
    /// </summary>
    public class clsDadosCNPJ
    {
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string IE { get; set; }
        public string CEP { get; set; }
        public string TipoLogradouro { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string UF { get; set; }
        public string Cidade { get; set; }

        /// <summary>
        /// Short summary showing the company name and street.
        /// </summary>
        public override string ToString()
        {
            return "Razão Social: " + RazaoSocial + " Endereço: " + TipoLogradouro + " " + Logradouro;
        }
    }
}
