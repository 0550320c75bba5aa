/*
 * Drives the BriraTro program end to end and checks its helpers. Environment variables set the
 * fingerprint readers and a template file, and each test works on a fresh SQLite database built
 * from banco.sql in a temporary folder. Executar runs the assembly's entry point on an STA thread,
 * collects and closes each message box it shows, and returns their texts. Tests then read back the
 * rows it wrote and check that the database file was left closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BriraTro;
using Mono.Data.Sqlite;
using Xunit;

// The reader settings are process-wide, so every case lives in this one class (xunit runs a
// class's tests one at a time).
public class BriraTroTests : IDisposable
{
    /// <summary>
    /// The folder name contains a space, which is why one test passes the path with asterisks in
    /// place of spaces.
    /// </summary>
    private readonly string pasta = Path.Combine(Path.GetTempPath(), "briratro " + Guid.NewGuid().ToString("N"));

    public BriraTroTests()
    {
        Directory.CreateDirectory(pasta);
        // Language 2 gives the English texts that the expected strings use.
        Utils.idioma = 2;
    }

    public void Dispose()
    {
        // Cleared so one test's reader settings do not leak into the next.
        Environment.SetEnvironmentVariable("MORPHO_LEITORES", null);
        Environment.SetEnvironmentVariable("MORPHO_DEDO", null);
        Directory.Delete(pasta, true);
    }

    private void Leitor(string leitores, int bytesDedo)
    {
        Environment.SetEnvironmentVariable("MORPHO_LEITORES", leitores);
        string dedo = Path.Combine(pasta, "dedo.bin");
        // bytesDedo below zero still writes an empty file, but leaves MORPHO_DEDO unset. A null
        // leitores unsets MORPHO_LEITORES.
        byte[] template = new byte[Math.Max(bytesDedo, 0)];
        for (int i = 0; i < template.Length; i++)
            template[i] = (byte)(i + 1);
        File.WriteAllBytes(dedo, template);
        Environment.SetEnvironmentVariable("MORPHO_DEDO", bytesDedo < 0 ? null : dedo);
    }

    private string Banco()
    {
        string arquivo = Path.Combine(pasta, "banco.db");
        // The schema is found five directories above the test output folder.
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

    [DllImport("libc")]
    private static extern int readlink(string caminho, byte[] destino, int tamanho);

    // How many of this process's open files are this one (Linux lists them under /proc/self/fd).
    private static int Abertos(string arquivo)
    {
        var destino = new byte[4096];
        // readlink returns -1 on failure. Math.Max turns that into an empty name, which never
        // matches. A result of 0 means no descriptor still refers to the file.
        return Directory.GetFiles("/proc/self/fd").Count(fd => Encoding.UTF8.GetString(destino, 0, Math.Max(readlink(fd, destino, destino.Length), 0)) == arquivo);
    }

    /// <summary>
    /// Runs the program's entry point with these arguments, as its command line does, and
    /// dismisses each box it shows; returns the boxes' texts (read from Mono's MessageBoxForm).
    /// </summary>
    private static List<string> Executar(params string[] args)
    {
        var caixas = new List<string>();
        var vistas = new HashSet<Form>();
        // STA is set because the program shows Windows Forms message boxes.
        var programa = new Thread(() => typeof(Template).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        programa.SetApartmentState(ApartmentState.STA);
        programa.Start();
        // The loop polls every 100 ms for up to 30 seconds while the program runs.
        for (DateTime fim = DateTime.Now.AddSeconds(30); programa.IsAlive && DateTime.Now < fim; Thread.Sleep(100))
            foreach (Form caixa in Application.OpenForms)
                if (vistas.Add(caixa))
                {
                    // The box's text is taken from a private field through reflection.
                    caixas.Add((string)caixa.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa));
                    // Close is run on the box's own thread. The loop then breaks out of the forms
                    // enumeration and finds any further box on a later poll.
                    caixa.BeginInvoke((Action)caixa.Close);
                    break;
                }
        // The program must end within the 30 seconds after its last box is closed.
        Assert.False(programa.IsAlive);
        return caixas;
    }

    [Fact]
    public void CapturaDuasVezesEGravaOsTemplatesDoCartaoEmCadaTerminal()
    {
        Leitor("L1", 200);
        string banco = Banco();
        Assert.Equal(new[] { "To utilize your index finger of the right hand for biometric capture.", "To utilize your index finger of the right hand for biometric capture again." },
            Executar("2", banco.Replace(" ", "*"), "senha", "1234", "1", "2"));

        // Template1 equals Template2 and is 512 hex digits, which is 256 bytes. The card "1234" is
        // stored padded to 16 digits.
        var usuarios = Linhas(banco, "SELECT Cartao, Template1 = Template2 AND length(Template1) = 512 FROM UsuariosBioLM");
        Assert.Equal(new[] { "0000000000001234|1" }, usuarios);
        string template = Linhas(banco, "SELECT Template1, 0 FROM UsuariosBioLM")[0].Split('|')[0];
        Assert.StartsWith("010203", template);
        // 200 data bytes ending in C8, then 112 zeros (56 bytes), fill the 256 bytes.
        Assert.EndsWith("C8" + new string('0', 112), template);
        string codigo = Linhas(banco, "SELECT Codigo, 0 FROM UsuariosBioLM")[0].Split('|')[0];
        Assert.Equal(new[] { codigo + "|0" }, Linhas(banco, "SELECT CodigoUsuario, 0 FROM Bio01"));
        Assert.Equal(new[] { codigo + "|0" }, Linhas(banco, "SELECT CodigoUsuario, 0 FROM Bio02"));
        // Every connection the program opened on the database must be closed.
        Assert.Equal(0, Abertos(banco));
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
            // Ids 1 to 10 are translated in all five languages, and id 11 falls back to "Não
            // Traduzido".
            Assert.Equal("Não Traduzido", Utils.ResolveResString(11));
        }
    }

    [Fact]
    public void ErrosChegamAoUsuarioNumaCaixa()
    {
        string banco = Banco();
        // With no readers set, the program reports the missing device.
        Leitor(null, 10);
        Assert.Equal(new[] { "Not found the biometric device." }, Executar("2", banco, "senha", "1234"));
        // With no template file, capture times out.
        Leitor("L1", -1);
        Assert.Equal(new[] { "Reading timeout of biometric." }, Executar("2", banco, "senha", "1234"));
        Leitor("L1", 10);
        string semBanco = Path.Combine(pasta, "nao.mdb");
        // A missing database still shows the first capture prompt before the file error.
        Assert.Equal(new[] { "To utilize your index finger of the right hand for biometric capture.", "Could not find file '" + semBanco + "'." },
            Executar("2", semBanco, "senha", "1234"));
        // Without the fourth argument, the program reports an index error in a box.
        Assert.Equal(new[] { "Erro Index was outside the bounds of the array." }, Executar("2", banco, "senha"));
        Assert.Empty(Linhas(banco, "SELECT Cartao, 0 FROM UsuariosBioLM"));
    }

    [Fact]
    public void TemplateDeMaisDe256BytesNaoPassa()
    {
        Leitor("L1", 257);
        // 257 bytes exceeds the 256-byte template and throws ArgumentException.
        Assert.Throws<ArgumentException>(() => LeitoLM.CapturarBio());
    }

    [Fact]
    public void VerificaDispositivosNomeiaOTipoOuFalhaComAMensagem3()
    {
        Leitor("L1,L2", 10);
        // Two readers are reported as "Usb".
        Assert.Equal("Usb", LeitoLM.VerificaDispositivos());
        Leitor("", 10);
        Assert.Equal("No biometric device was found.", Assert.Throws<Exception>(() => LeitoLM.VerificaDispositivos()).Message);
        // A list of only a comma counts as no reader, the same as an empty list.
        Leitor(",", 10);
        Assert.Equal("No biometric device was found.", Assert.Throws<Exception>(() => LeitoLM.VerificaDispositivos()).Message);
    }
}
