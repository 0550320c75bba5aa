/*
 * Abstract base for a biometric reader. It holds the state that the communication states read and
 * write, such as request and reply command bytes, reply size, reply delay, the last received
 * frame, and flags for model lookup, light and emulated mode. It also supplies byte-level helpers
 * for the subclasses. Ids go out through ConverterNumeroCartaoParaBCDMaisUm, which adds one to
 * each byte. They come back through BCDToDecSub with -1, which reverses that. Date and time are
 * packed as BCD, and template lengths as big-endian shorts. Subclasses implement the abstract
 * members that build frames, parse replies and pick state transitions.
 */
using System;
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;
using System.Linq;


namespace Brimeno.ComunicacaoBio.Biometria
{
    public abstract class Biometria
    {

        public int UltimoPacoteLista { get; set; }
        public List<string> ListaUsuarios { get; set; }
        public bool Requisitando { get; set; }
        public bool RequisitandoSensor { get; set; }
        /// <summary>
        /// Raw received frame that MontarDigitalRecebida parses for the user id and the templates.
        /// </summary>
        public byte[] Template { get; set; }
        /// <summary>
        /// Command byte of outgoing requests; subclasses set it in their constructor and again when
        /// building some frames.
        /// </summary>
        public byte Comando { get; set; }
        public int TamanhoPacoteReceber { get; set; }
        /// <summary>
        /// Delay in milliseconds that SolicitarResposta sleeps before reading a reply; it
        /// overwrites this value from DefinirTempoRespostaRequisicao on every poll.
        /// </summary>
        public int TempoRespostaRequisicaoBio { get; set; }
        /// <summary>
        /// Command byte that SolicitarResposta expects in the reply; request builders reset it
        /// before each send.
        /// </summary>
        public byte ComandoResposta { get; set; }
        public byte PacoteSolicitado { get; set; }
        public int PosicaoInicial { get; set; }
        public byte ResultadoCadastro { get; set; }
        /// <summary>
        /// While true, TratarResposta sends replies from an EnviarRequisicao process to the
        /// old-board model handler; ModeloBio clears it once the model byte is read.
        /// </summary>
        public bool AguardandoModeloBio { get; set; }
        /// <summary>
        /// Set by ModeloBio from its model table; unknown model codes leave it false.
        /// </summary>
        public bool Light { get; set; }
        public bool Emulado { get; set; }
        public byte[] Ajustes { get; set; }
        public UsuariosSemDigital UsuariosSemDigital { get; set; }

        /// <summary>
        /// Resets the packet counter and replaces the user list with a new empty one, so lists
        /// handed out earlier keep their old contents.
        /// </summary>
        public void Inicializar()
        {
            PacoteSolicitado = 0;
            ListaUsuarios = new List<string>();
        }

       
        /// <summary>
        /// Packs a value 0 to 99 into one BCD byte: 59 puts 9 in the low nibble and 5 in the high
        /// nibble, giving 0x59.
        /// </summary>
        private byte DecimalToBCD(byte valor)
        {
            byte convertido;
            convertido = Convert.ToByte((valor % 10));
            convertido = Convert.ToByte((((Convert.ToByte(valor / 10)) << 4) + convertido));
            return convertido;
        }

        /// <summary>
        /// Drops only leading '0' characters: "00120" gives "120" and "000" gives an empty string.
        /// </summary>
        protected string RemZerosEsquerda(string valor)
        {
            string retorno = "";
            bool encontrouDigito = false;
            for (int i = 0; i < valor.Length; i++)
            {
                if (encontrouDigito || !(valor.Substring(i, 1).Equals("0")))
                {
                    encontrouDigito = true;
                    retorno += valor.Substring(i, 1);
                }
            }

            return retorno;
        }
        /// <summary>
        /// Appends each byte from indexDecimal on as two lowercase hex digits, so bytes 0x0A, 0xFF
        /// give "0aff"; the whole range must lie inside the array.
        /// </summary>
        protected string DecimalToHex(byte[] Decimal, int indexDecimal, int LengthDecimal)
        {

            System.Text.StringBuilder retorno = new System.Text.StringBuilder();
            for (int i = indexDecimal; i < (LengthDecimal + indexDecimal); i++)
            {
                retorno.Append(Decimal[i].ToString("x2"));
            }
            return retorno.ToString();

        }

        /// <summary>
        /// MontarUsuario fundamentado em Bid (consulta de digital) e Bij (identificação)
        /// FPid: máximo 8 bytes, 
        /// sendo o byte mais significativo: high = bits 63-56, 
        /// mais o byte mais significativo +1: Lhigh = bits 55-48;
        /// </summary>
        /// <param name="Buffer"></param>
        /// <returns></returns>
            protected string MontarUsuarioDigitalNaoEmulada(byte[] Buffer)
        {
            // The ten bytes from offset 5 cover the eight-byte id that MontarTemplateEnvio writes
            // there plus two more bytes; zero bytes among them are skipped by BCDToDecSub.
            byte[] intUsuario = new byte[10];
            Array.Copy(Buffer, 5, intUsuario, 0, 10);

            return BCDToDecSub(intUsuario, -1);
        }
        protected string MontarUsuarioDigitalSagem(byte[] Buffer)
        {
            byte[] usuarioSagem = new byte[10];
            // Same decoding as the non-emulated layout, but the id starts at offset 2.
            Array.Copy(Buffer, 2, usuarioSagem, 0, 10);
            return BCDToDecSub(usuarioSagem, -1);
        }

        protected string MontarUsuarioRecebido(byte[] Usuario, bool emulado)
        {
            string usuario = "";

            // Emulated readers send the id as ASCII text; others send each byte raised by one,
            // which BCDToDecSub undoes.
            if (emulado)
            {
                usuario = System.Text.Encoding.ASCII.GetString(Usuario);
            }
            else
            {
                usuario = BCDToDecSub(Usuario, -1);
            }

            return usuario;
        }

        /// <summary>
        /// Método que faz a conversão BCD-Decimal. Esse método só deve ser utilizado em casos
        /// específicos para formatar as informações enviadas pelo relógio. Se a conversão for 
        /// para realizar tratamento lógico de números como operações aritméticas, utilizar o 
        /// método BCDToDec
        /// </summary>
        /// <param name="bcd"></param>
        /// <param name="adicao"></param>
        /// <returns>String no formato decimal</returns>
        public string BCDToDecSub(byte[] bcd, int adicao)
        {
            // Each nonzero byte is shifted by adicao and written as two hex digits; zero bytes are
            // skipped, so padding adds nothing. With -1, bytes 0x01 0x13 0x35 give "00", "12" and
            // "34", i.e. "001234", and callers trim the leading zeros.
            System.Text.StringBuilder decimalBuilder = new System.Text.StringBuilder();
            for (int j = 0; j < bcd.Length; j++)
            {
                if (bcd[j] != 0)
                {
                    byte b = bcd[j];
                    b = Convert.ToByte(int.Parse(b.ToString()) + adicao);
                    decimalBuilder.Append(b.ToString("x").PadLeft(2, '0'));
                }
            }
            return decimalBuilder.ToString();
        }

        public byte[] ConverterNumeroCartaoParaBCDMaisUm(string card, int tamanho)
        {
            // Left-pads the card to tamanho*2 digits, reads it as hex pairs from the right and
            // stores each pair plus one, so no id byte is zero. "1234" with tamanho 8 becomes 0x01
            // six times, then 0x13, 0x35.
            byte[] ret = new byte[tamanho];
            int k2 = ret.Length - 1;
            card = card.PadLeft(tamanho * 2, '0');
            if (card.Length % 2 != 0)
            {
                card = "0" + card;
            }

            for (int i = card.Length; i > 0; i -= 2)
            {
                ret[k2] = Convert.ToByte((int.Parse(card.Substring(i - 2, 2), System.Globalization.NumberStyles.HexNumber) + 1));
                k2--;
            }

            return ret;
        }


        /// <summary>
        /// Este método define a DataHora no padrão BCD.
        /// </summary>
        /// <returns></returns>
        public byte[] DataHoraBytes()
        {
            // Layout is century, year, month, day, hour, minute, second in BCD, then a zero byte,
            // e.g. 2024 gives 0x20 0x24.
            DateTime data = DateTime.Now;
            // The local clock is read once, so every field comes from the same instant.
            return new byte[]{
                DecimalToBCD(Convert.ToByte(data.Year   / 100)),
                DecimalToBCD(Convert.ToByte(data.Year   % 100)),
                DecimalToBCD(Convert.ToByte(data.Month)),
                DecimalToBCD(Convert.ToByte(data.Day)),
                DecimalToBCD(Convert.ToByte(data.Hour)),
                DecimalToBCD(Convert.ToByte(data.Minute)),
                DecimalToBCD(Convert.ToByte(data.Second)),
                0x00
            };

        }

        public byte[] DefinirTamanhoTemplate(byte[] template)
        {
            try
            {
                // Length as a signed 16-bit big-endian value: 502 (0x01F6) gives 0x01, 0xF6.
                // BitConverter gives little-endian order on a little-endian host, so the bytes are
                // reversed.
                var tamanhoTemplate = BitConverter.GetBytes(Convert.ToInt16(template.Length));
                Array.Reverse(tamanhoTemplate);
                return tamanhoTemplate;
            }
            catch (Exception)
            {
                // A null template (reading Length throws) or one longer than short.MaxValue ends
                // here with a zero length; MontarTemplateEnvio relies on this when there is no
                // second template.
                return new byte[2];
            }
        }

        /// <summary>
        /// Formata o conteúdo recebido pelo relógio em ascii.
        /// </summary>
        /// <param name="conteudo"></param>
        /// <param name="posicao"></param>
        /// <returns></returns>
        public string FormatarAscii(byte[] conteudo, int posicao)
        {
            byte[] bAscii = new byte[16];

            // Needs 16 bytes from posicao; a shorter packet makes Array.Copy throw.
            Array.Copy(conteudo, posicao, bAscii, 0, 16);

            return System.Text.Encoding.ASCII.GetString(bAscii);
        }

        /// <summary>
        /// Monta o usuário para formato FPid (Enviar Template)
        /// </summary>
        /// <param name="pacote"></param>
        /// <param name="posicao"></param>
        /// <param name="cartao"></param>
        public void MontarUsuarioFPID(ref byte[] pacote, int posicao, string cartao)
        {
            // Writes the eight encoded id bytes into pacote from posicao on, so pacote must have
            // room up to posicao+8.
            int k2 = posicao;
            byte[] bcardTemp = ConverterNumeroCartaoParaBCDMaisUm(cartao, 8);
            for (int i = 0; i < bcardTemp.Length; i++)
            {
                pacote[k2] = bcardTemp[i];
                k2++;
            }
        }
        /// <summary>
        /// Define uma mensagem de requisição idêntica ao rep09
        /// </summary>
        /// <param name="SolicitarTEmplate"></param>
        /// <returns></returns>
        public string DefinirMensagemRequisicao(byte SolicitarTEmplate)
        {
            // Prompt per enrollment step: 1, 2 and 4 ask for the same finger, 3 asks for another
            // one, and any other value falls back to the mixed-case prompt.
            switch (SolicitarTEmplate)
            {
                case 0:
                    return "INSIRA O DEDO";
                case 1:
                    return "     INSIRA       O MESMO DEDO";
                case 2:
                    return "     INSIRA       O MESMO DEDO";
                case 3:
                    return "     INSIRA       OUTRO   DEDO";
                case 4:
                    return "     INSIRA       O MESMO DEDO";
                default:
                    return "Insira o dedo";
            }
        }
        #region Abstracts

        /// <summary>
        /// Per-reader protocol: subclasses supply the frame builders, reply parsers, timings and
        /// state transitions that the communication states call.
        /// </summary>
        public abstract byte[] MontarRequisicao(byte requisicao);
        public abstract byte[] MontarRequisicaoListaUsuariosBio();
        public abstract byte[] MontarTemplateEnvio(AbstractRequisicao requisicao);
        public abstract byte ComandoRequisicao();
        public abstract byte ComandoReceberUsuarioBio();
        public abstract int TamanhoRequisicao();
        public abstract int DefinirTempoRequisicao();
        public abstract byte[] MontarAjustesBio();
        public abstract int DefinirTempoRespostaRequisicao(byte Key);
        public abstract string FormarModelo(EquipamentoInner inner, int posicao);
        public abstract string FormarVersao(EquipamentoInner inner, int posicao);
        public abstract string FormarCartao(EquipamentoInner inner, int posicao);

        public abstract short NumeroUsuarioCadastrados(byte[] pacote);
        public abstract string FormarModelo(byte[] pacote);
        public abstract string FormarVersao(byte[] pacote);
        public abstract string FormarCartao(byte[] pacote);
        public abstract void EnvioMensagemCadastro(EquipamentoInner inner);
        public abstract void MontarUsuario(ref byte[] pacote, int posicao, string cartao);
        public abstract void MontarDigitalRecebida(AbstractRequisicao requisicao);
        public abstract void DefinirEstadoAjustesBio(EquipamentoInner innerAtual);
        public abstract void DefinirEstadoInner(EquipamentoInner inner);
        public abstract bool FinalizaCadastro(byte resultado, AbstractRequisicao requisicao);
        #endregion

    }
}
