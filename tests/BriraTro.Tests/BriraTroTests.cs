using System;
using System.Collections.Generic;
using System.IO;
using BriraTro;
using Mono.Data.Sqlite;
using Xunit;

// The reader settings are process-wide, so every case lives in this one class (xunit runs a
// class's tests one at a time).
public class BriraTroTests : IDisposable
{
    private readonly string pasta = Path.Combine(Path.GetTempPath(), "briratro-" + Guid.NewGuid().ToString("N"));

    public BriraTroTests()
    {
        Directory.CreateDirectory(pasta);
        Utils.idioma = 2;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MORPHO_LEITORES", null);
        Environment.SetEnvironmentVariable("MORPHO_DEDO", null);
        Directory.Delete(pasta, true);
    }

    private void Leitor(string leitores, int bytesDedo)
    {
        Environment.SetEnvironmentVariable("MORPHO_LEITORES", leitores);
        string dedo = Path.Combine(pasta, "dedo.bin");
        byte[] template = new byte[Math.Max(bytesDedo, 0)];
        for (int i = 0; i < template.Length; i++)
            template[i] = (byte)(i + 1);
        File.WriteAllBytes(dedo, template);
        Environment.SetEnvironmentVariable("MORPHO_DEDO", bytesDedo < 0 ? null : dedo);
    }

    private string Banco()
    {
        string arquivo = Path.Combine(pasta, "banco.db");
        string sql = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../001_BriraTro/banco.sql"));
        using (var conn = new SqliteConnection("Data Source=" + arquivo))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }
        return arquivo;
    }

    private static List<string> Linhas(string arquivo, string sql)
    {
        var linhas = new List<string>();
        using (var conn = new SqliteConnection("Data Source=" + arquivo))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                        linhas.Add(string.Join("|", dr[0], dr[1]));
            }
        }
        return linhas;
    }

    [Fact]
    public void CapturaDuasVezesEGravaOsTemplatesDoCartaoEmCadaTerminal()
    {
        Leitor("L1", 200);
        string banco = Banco();
        var digital = new Template { banco = banco, senha = "senha", usuario = "1234", listInner = new List<int> { 1, 2 } };
        digital.Template1 = LeitoLM.CapturarBio();
        digital.Template2 = LeitoLM.CapturarBio();
        digital.SalvarDados();

        Assert.Equal(512, digital.Template1.Length);
        Assert.StartsWith("010203", digital.Template1);
        Assert.EndsWith("C8" + new string('0', 112), digital.Template1);
        var usuarios = Linhas(banco, "SELECT Cartao, Template1 = Template2 AND length(Template1) = 512 FROM UsuariosBioLM");
        Assert.Equal(new[] { "0000000000001234|1" }, usuarios);
        string codigo = Linhas(banco, "SELECT Codigo, 0 FROM UsuariosBioLM")[0].Split('|')[0];
        Assert.Equal(new[] { codigo + "|0" }, Linhas(banco, "SELECT CodigoUsuario, 0 FROM Bio01"));
        Assert.Equal(new[] { codigo + "|0" }, Linhas(banco, "SELECT CodigoUsuario, 0 FROM Bio02"));
    }

    [Fact]
    public void MensagensNoIdiomaEscolhido()
    {
        var esperado = new Dictionary<int, string>
        {
            { 0, "Nenhum dispositivo biométrico foi encontrado." },
            { 1, "No se encontró ningún dispositivo biométrico." },
            { 2, "No biometric device was found." },
            { 3, "Nenhum dispositivo biométrico foi encontrado." },
            { 4, "No biometric device was found." },
        };
        foreach (var par in esperado)
        {
            Utils.idioma = par.Key;
            Assert.Equal(par.Value, Utils.ResolveResString(3));
            for (int id = 1; id <= 10; id++)
                Assert.NotEqual("Não Traduzido", Utils.ResolveResString(id));
            Assert.Equal("Não Traduzido", Utils.ResolveResString(11));
        }
    }

    [Fact]
    public void ErrosDaCapturaChegamComAMensagem()
    {
        Leitor(null, 10);
        Assert.Equal("Not found the biometric device.", Assert.Throws<Exception>(() => LeitoLM.CapturarBio()).Message);
        Leitor("L1", -1);
        Assert.Equal("Reading timeout of biometric.", Assert.Throws<Exception>(() => LeitoLM.CapturarBio()).Message);
        Leitor("L1", 257);
        Assert.Throws<ArgumentException>(() => LeitoLM.CapturarBio());
    }

    [Fact]
    public void BancoQueNaoAbreFalha()
    {
        var digital = new Template { banco = Path.Combine(pasta, "nao.mdb"), usuario = "1", listInner = new List<int>() };
        Assert.ThrowsAny<Exception>(() => digital.SalvarDados());
    }

    [Fact]
    public void VerificaDispositivosNomeiaOTipoOuFalhaComAMensagem3()
    {
        Leitor("L1,L2", 10);
        Assert.Equal("Usb", LeitoLM.VerificaDispositivos());
        Leitor("", 10);
        Assert.Equal("No biometric device was found.", Assert.Throws<Exception>(() => LeitoLM.VerificaDispositivos()).Message);
    }
}
