/*
 * Static helpers shared by the communication code: digit filtering and integer parsing, the
 * ticket-type lookup, error logs appended under C:\temp when the configuration allows it, byte and
 * hex conversions, and ending a reader exchange. Most of them catch their own exceptions and
 * return a neutral value such as "", 0 or null instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brimeno
{
    public class Utils
    {

        /// <summary>
        /// Keeps only the characters 0 to 9, in order: "12-3a4" gives "1234", and null or empty
        /// input gives "".
        /// </summary>
        public static String Sonumeros(String texto)
        {
            String resultado = "";
            if (texto == null || texto == null) { return ""; }
            for (int pos = 0; pos < texto.Length; pos++)
            {
                String c = texto.Substring(pos, 1);
                for (int i = 0; i <= 9; i++)
                {
                    if (c == i.ToString())
                    {
                        resultado += c;
                    }
                }
            }
            return resultado;
        }

        /// <summary>
        /// Parses an integer while ignoring every non-digit, keeping a minus sign only when it is
        /// the first character: "-12a3" gives -123 and "a-5" gives 5. Null, empty or digit-free
        /// input gives 0, and so does a value beyond Int32, because the overflow from Convert is
        /// caught.
        /// </summary>
        public static int RetornaNumero(String valor)
        {
            try
            {
                String sinal = "";
                if (!(valor ?? "").Equals(""))
                {
                    if (valor.Substring(0, 1).Equals("-"))
                    {
                        sinal = "-";
                    }
                    valor = Sonumeros(valor);
                    if (valor.Equals(""))
                    {
                        return 0;
                    }
                    else
                    {
                        return Convert.ToInt32(sinal + valor);
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps ticket-type codes to handler instances, building a new dictionary on each call.
        /// Codes 10 and 11 share the BilheteOnline instance, 1 maps to BilheteOfflinePadraoLivre
        /// and 0 maps to BilheteOfflinePadraoBrimeno.
        /// </summary>
        public static IDictionary<int, Brimeno.Inner.Bilhetes.BilhetesAbstract> DicionarioTipoBilhete()
        {
            IDictionary<int, Brimeno.Inner.Bilhetes.BilhetesAbstract> dicionario = new Dictionary<int, Brimeno.Inner.Bilhetes.BilhetesAbstract>();
            dicionario.Add(1, Brimeno.Inner.Bilhetes.BilheteOfflinePadraoLivre.getInstance());
            dicionario.Add(0, Brimeno.Inner.Bilhetes.BilheteOfflinePadraoBrimeno.getInstance());
            dicionario.Add(11, Brimeno.Inner.Bilhetes.BilheteOnline.getInstance());
            dicionario.Add(10, Brimeno.Inner.Bilhetes.BilheteOnline.getInstance());
            return dicionario;
        }

        /// <summary>
        /// Appends a timestamped line and a separator to LogsSocket.txt, creating the folder first,
        /// but only when IsGravarLogErro is on. Any write error is swallowed. The finally block
        /// closes the writer only if an exception left it open, since a normal run closes it and
        /// sets it to null.
        /// </summary>
        public static void GravarLogs(String log)
        {
            if (Brimeno.Inner.Comunicacao.Equipamento.getInstanceConfiguracao().IsGravarLogErro)
            {
                StreamWriter log1 = null;
                if (!Directory.Exists(@"C:\temp"))
                {
                    Directory.CreateDirectory(@"C:\temp");
                }
                try
                {
                    log1 = new System.IO.StreamWriter(@"C:\Temp\LogsSocket.txt", true);
                    log1.WriteLine("Log " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Erro: ".PadRight(18, ' ') + log);
                    log1.WriteLine("-------------------------------------------------------------");
                    log1.Close();
                    log1 = null;
                }
                catch (Exception) { }
                finally
                {
                    if (log1 != null)
                    {
                        log1.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as GravarLogs, writing the exception message and then its stack
        /// trace, or an empty text when that is null, to logErros.txt.
        /// </summary>
        public static void GravarErros(Exception excecao)
        {
            if (Brimeno.Inner.Comunicacao.Equipamento.getInstanceConfiguracao().IsGravarLogErro)
            {
                StreamWriter log1 = null;
                if (!Directory.Exists(@"C:\temp"))
                {
                    Directory.CreateDirectory(@"C:\temp");
                }
                try
                {
                    log1 = new System.IO.StreamWriter(@"C:\Temp\logErros.txt", true);
                    log1.WriteLine("Log " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Erro: ".PadRight(18, ' ') + excecao.Message.ToString());
                    log1.WriteLine("Log " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Caminho do Erro: ".PadRight(18, ' ') + (excecao.StackTrace == null ? "" : excecao.StackTrace.ToString()));
                    log1.WriteLine("-------------------------------------------------------------");
                    log1.Close();
                    log1 = null;
                    return;
                }
                catch (Exception) { }
                finally
                {
                    if (log1 != null)
                    {
                        log1.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Turns null into an empty array so callers can read Length without a null check.
        /// </summary>
        public static byte[] VerificaPacote(byte[] pacote)
        {
            if (pacote == null) { pacote = new byte[0]; }
            return pacote;
        }

        /// <summary>
        /// Joins bytes as decimal text with the separator between them: {1, 2, 255} from 0, length
        /// 3 and "-" give "1-2-255". A start past the end gives "", and so does any read beyond the
        /// buffer, rather than a partial string. A length of 0 also gives "".
        /// </summary>
        public static String ByteArrayToString(byte[] buff, int indexBuff, int LenghtBuff, string Caracter)
        {
            try
            {
                if (indexBuff > buff.Length) { return ""; }
                StringBuilder Str = new StringBuilder();
                for (int nCont = indexBuff; nCont < (indexBuff + LenghtBuff); nCont++)
                {
                    Str.Append(nCont == indexBuff ? buff[nCont].ToString() : Caracter + buff[nCont].ToString());
                }
                return Str.ToString();
            }
            catch (IndexOutOfRangeException)
            {
                return "";
            }
        }

        public static void MostrarErros(String Estado, String Inner, String Erro)
        {

        }

        /// <summary>
        /// Ends the current request: in online mode it clears the machine's Executando flag, and in
        /// every mode it sends the inner back to ManterConexao.
        /// </summary>
        public static void FinalizarMaquina(Brimeno.ComunicacaoBio.Entidades.EquipamentoInner inner)
        {
            if (Brimeno.ComunicacaoBio.Comunicacao.Maquina.getInstance().ModoOnline)
            {
                Brimeno.ComunicacaoBio.Comunicacao.Maquina.getInstance().Executando = false;
            }
            inner.EstadoAtual = Brimeno.ComunicacaoBio.Comunicacao.Estados.ManterConexao.getInstance();
        }

        /// <summary>
        /// Decodes a hex string two characters per byte: "0AFF" gives {10, 255}. Null input,
        /// non-hex characters or an odd length, where the last Substring runs past the end, all
        /// make it return null.
        /// </summary>
        public static byte[] FormarTemplate(string template)
        {
            try
            {
                byte[] sTemp2 = new byte[template.Length / 2];
                int i = 0;
                for (int iPos = 0; iPos < template.Length; iPos += 2)
                {
                    sTemp2[i] = Convert.ToByte(Convert.ToInt32(template.Substring(iPos, 2), 16));
                    i++;
                }
                return sTemp2;
            }
            catch (Exception) { return null; }
        }
    }
}
