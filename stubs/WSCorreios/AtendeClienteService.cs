// Replacement for the Correios CEP web service (the SOAP proxy ValviLin.Droid.WSCorreios), which
// can't be reached here: consultaCEP looks the CEP up in ceps.json beside it, and an unknown CEP
// throws, as the service answered with a fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ValviLin.Droid.WSCorreios
{
    public class enderecoERP
    {
        public string end { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string uf { get; set; }
        public string cidade { get; set; }
    }

    public class AtendeClienteService
    {
        public enderecoERP consultaCEP(string cep)
        {
            var ceps = JsonSerializer.Deserialize<Dictionary<string, enderecoERP>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ceps.json")));
            if (cep == null || !ceps.TryGetValue(cep, out enderecoERP endereco))
                throw new Exception("CEP NAO ENCONTRADO");
            return endereco;
        }
    }
}
