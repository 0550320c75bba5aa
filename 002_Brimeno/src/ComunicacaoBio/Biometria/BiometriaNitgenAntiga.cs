/*
 * Adapts the shared Biometria protocol to one reader family whose Emulado and Light flags choose
 * among three packet layouts. Requests are 17-byte frames with the command at byte 0 and the card
 * from PosicaoInicial. Received template buffers are split into a card and hex templates. Outgoing
 * templates become 844-byte emulated frames or 472/876-byte non-emulated frames. The class also
 * picks EquipamentoInner states for enrollment, replies and settings, gives per-command reply
 * timeouts and clamps reader settings to allowed ranges, and both flags must be set before
 * InicializarItens runs because the receive size depends on Light.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;
using System.Linq;

namespace Brimeno.ComunicacaoBio.Biometria
{
    public class BiometriaNitgenAntiga : Biometria
    {
        public BiometriaNitgenAntiga()
        {
            this.InicializarItens();
            this.TempoRespostaRequisicaoBio = 56 ;
            this.AguardandoModeloBio = true;
        }

        /// <summary>
        /// Setup shared by both constructors; it also replaces ListaUsuarios with a new empty list.
        /// </summary>
        private void InicializarItens()
        {
            // Comando starts as 0x78, the same value ComandoRequisicao returns. MontarAjustesBio
            // later replaces it with 0x85, which changes the default key used by
            // DefinirTempoRespostaRequisicao.
            Comando = 0x78;
            ComandoResposta = 220;
            ListaUsuarios = new List<string>();
            // The size depends on Light, which the two-argument constructor sets before this runs.
            // The default constructor leaves its default value, so the size is 404 there.
            DefinirTamanhoPacote();
            // Byte 0 of every request holds the command (see MontarRequisicao), so the card field
            // that MontarUsuario writes starts at 1.
            PosicaoInicial = 1;
        }

        //CONSTRUTOR ADICIONADO PRA DEFINIR SE É LIGHT E EMULADO, POIS NESTE MODELO TEM AS EM AMBOS E EM AMBOS OS CASOS
        //EH DIFERENTE O TAMANHO DOS PACOTES DE RETORNO DE DIGITAIS. 
        public BiometriaNitgenAntiga(Boolean light, Boolean emulado)
        {
            this.Light = light;
            this.Emulado = emulado;
            this.InicializarItens();

            // Emulated readers use the fixed 250-entry card list of Bio250; the others use
            // BioVariavel.
            if (this.Emulado)
            {
                UsuariosSemDigital = new Bio250();
            }
            else
            {
                UsuariosSemDigital = new BioVariavel();
            }
        }

        private void DefinirTamanhoPacote()
        {
            if (this.Light)
            {
                TamanhoPacoteReceber = 400;
            }
            else
            {
                TamanhoPacoteReceber = 404;
            }
        }

        /// <summary>
        /// Splits the buffer in this.Template into a card and two hex templates, using the offsets
        /// the send side writes. Emulated non-Light frames have a 10-byte card at 1 and 404-byte
        /// templates at 28 and 432 (28 + 404 = 432). Emulated Light frames have an 8-byte card and
        /// 400-byte templates at 27 and 427. TrimStart removes the zero padding, so "0000001234"
        /// becomes "1234" and an all-zero card becomes empty.
        /// </summary>
        public override void MontarDigitalRecebida(AbstractRequisicao requisicao)
        {
            byte[] Buffer = this.Template;
            if (Emulado)
            {
                requisicao.Usuario = this.MontarUsuarioDigitalEmulada(Buffer).TrimStart('0');

                if (!Light)
                {
                    requisicao.Template1 = this.DecimalToHex(Buffer, 28, 404);
                    requisicao.Template2 = this.DecimalToHex(Buffer, 432, 404);
                }
                else
                {
                    requisicao.Template1 = this.DecimalToHex(Buffer, 27, 400);
                    requisicao.Template2 = this.DecimalToHex(Buffer, 427, 400);
                }
            }
            else
            {
                // Non-emulated frames carry the first template at 68. A buffer of at most 472
                // bytes (68 + 404) holds only that one, so the second repeats it; longer buffers
                // have the second at 472, as in the 876-byte frame TemplateNaoEmulado builds.
                requisicao.Usuario = this.MontarUsuarioDigitalNaoEmulada(Buffer).TrimStart('0');
                requisicao.Template1 = this.DecimalToHex(Buffer, 68, 404);

                if (Buffer.Length <= 472)
                {
                    requisicao.Template2 = requisicao.Template1;
                }
                else
                {
                    requisicao.Template2 = this.DecimalToHex(Buffer, 472, 404);
                }
            }
        }

        /// <summary>
        /// Copies the card bytes that follow the command byte, positions 1 to 8 for Light or 1 to
        /// 10 otherwise, and passes them to MontarUsuarioRecebido with the Emulado flag.
        /// </summary>
        protected string MontarUsuarioDigitalEmulada(byte[] Buffer)
        {
            byte[] usuario = null;
            if (Light)
            {
                usuario = new byte[8];
            }
            else
            {
                usuario = new byte[10];
            }
            
            int i = 0;
            for (int Pos = 1; Pos < (usuario.Length + 1); Pos++)
            {
                usuario[i] = Buffer[Pos];
                i++;
            }
            return this.MontarUsuarioRecebido(usuario, this.Emulado);
        }

        /// <summary>
        /// Returns a zeroed 17-byte frame, the size TamanhoRequisicao reports, with only the
        /// command at byte 0, so MontarUsuario can fill the card from byte 1. It also sets the
        /// expected reply code back to 220.
        /// </summary>
        public override byte[] MontarRequisicao(byte requisicao)
        {
            ComandoResposta = 220;
            byte[] pacote = new byte[17];
            pacote[0] = requisicao;
            return pacote;
        }

        public override int TamanhoRequisicao()
        {
            return 17;
        }

        /// <summary>
        /// Non-emulated readers get the header and BCD-card layout. Emulated ones get the
        /// ASCII-card layout, with 400-byte templates for Light and 404-byte templates otherwise.
        /// </summary>
        public override byte[] MontarTemplateEnvio(AbstractRequisicao requisicao)
        {
            byte[] pacoteEnvio = null;

            if (!Emulado)
            {
                return pacoteEnvio = this.TemplateNaoEmulado(requisicao);
            }
            else
            {
                if (Light)
                {
                    return this.TemplateLight(requisicao);
                }
                else
                {
                    return this.TemplateNaoLight(requisicao);
                }
            }
        }

        /// <summary>
        /// Emulated Light layout: ASCII card at offset 1, which is 8 bytes, then two 400-byte
        /// templates at 27 and 427, in an 844-byte frame. Like the other layouts it reads the
        /// string or the byte templates as TemplateString says, and a missing second template
        /// repeats the first.
        /// </summary>
        private byte[] TemplateLight(AbstractRequisicao requisicao)
        {
            byte[] aux = new byte[844];
            byte[] Cartao = new byte[8];
            
            VerificaTemplate2(requisicao);
            Array.Copy(requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template1) : requisicao.bTemplate1, 0, aux, 27, 400);
            Array.Copy(requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template2) : requisicao.bTemplate2, 0, aux, 427, 400);
            // Padding to 8 and resizing to 8 makes the card field exactly 8 bytes: "123" becomes
            // "00000123", and a longer card keeps only its first 8 encoded bytes.
            Cartao = System.Text.Encoding.Default.GetBytes(requisicao.Usuario.PadLeft(8, '0').ToCharArray());
            Array.Resize(ref Cartao, 8);
            Array.Copy(Cartao, 0, aux, 1, 8);

            return aux;
        }

        /// <summary>
        /// Builds the 844-byte emulated non-Light frame: a 10-byte ASCII card at 1, 404-byte
        /// templates at 28 and 432, and the current date and time in the last 8 bytes from 836 (432
        /// + 404). VerificaTemplate2 runs before template2Aux is read, so a missing second template
        /// becomes the first.
        /// </summary>
        private byte[] TemplateNaoLight(AbstractRequisicao requisicao)
        {
            ComandoResposta = 220;
            byte[] template1Aux = requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template1) : requisicao.bTemplate1;
            VerificaTemplate2(requisicao);
            byte[] template2Aux = requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template2) : requisicao.bTemplate2;
            byte[] aux = new byte[844];
            byte[] Cartao = new byte[10];

            DateTime data = DateTime.Now;
            byte[] dataHora = new byte[8];

            Array.Copy(template1Aux, 0, aux, 28, 404);
            Array.Copy(template2Aux, 0, aux, 432, 404);
            // Same pad-and-resize rule as the Light layout, but to 10 bytes: "42" becomes
            // "0000000042".
            Cartao = System.Text.Encoding.Default.GetBytes(requisicao.Usuario.PadLeft(10, '0').ToCharArray());
            Array.Resize(ref Cartao, 10);
            Array.Copy(Cartao, 0, aux, 1, 10);

            // The year is split into century and two-digit remainder so each part fits one byte;
            // byte 7 stays zero.
            dataHora[0] = (byte)(data.Year / 100);
            dataHora[1] = (byte)(data.Year % 100);
            dataHora[2] = (byte)data.Month;
            dataHora[3] = (byte)data.Day;
            dataHora[4] = (byte)data.Hour;
            dataHora[5] = (byte)data.Minute;
            dataHora[6] = (byte)data.Second;
            dataHora[7] = 0x00;

            Array.Copy(dataHora, 0, aux, 836, 8);

            return aux;
        }

        /// <summary>
        /// Fills an empty or missing second template with the first, in the string or byte fields
        /// as TemplateString selects. The result is written back into the request, so the caller
        /// sees the change too.
        /// </summary>
        private static void VerificaTemplate2(AbstractRequisicao requisicao)
        {
            if (requisicao.TemplateString)
            {
                if (requisicao.Template2 == null || requisicao.Template2 == "")
                {
                    requisicao.Template2 = requisicao.Template1;
                }
            }
            else
            {
                if (requisicao.bTemplate2 == null || requisicao.bTemplate2.Count() == 0 )
                {
                    requisicao.bTemplate2 = requisicao.bTemplate1;
                }
            }
        }

        /// <summary>
        /// Builds the non-emulated frame: a 4-byte header and a zero at 4, the card as BCD from 16
        /// padded digits at 5, two fixed bytes at 32 and 33, date and time at 40, both template
        /// sizes at 48 and 50, and the first template at 68. The first template is not copied in as
        /// a second one here. Instead the frame is 472 bytes when the second template is empty, or
        /// 876 bytes with the second template at 472.
        /// </summary>
        private byte[] TemplateNaoEmulado(AbstractRequisicao requisicao)
        {
            ComandoResposta = 220;
            byte[] template1Aux = requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template1) : requisicao.bTemplate1;
            byte[] template2Aux = requisicao.TemplateString ? Utils.FormarTemplate(requisicao.Template2) : requisicao.bTemplate2;

            byte[] header = new byte[] {0xC3, 0x00, 0x00, 0x00};

            byte[] cartao = new byte[11];
            // With TemplateString set and an empty Template2 string, FormarTemplate returns a
            // zero-length array, which selects the shorter 472-byte frame.
            byte[] aux = new byte[(template2Aux != null && template2Aux.Length > 0) ? 876 : 472];
            byte[] dataHora;

            Array.Copy(header, 0, aux, 0, 4);
            aux[4] = 0x00;

            cartao = this.ConverterNumeroCartaoParaBCDMaisUm(requisicao.Usuario.PadLeft(16,'0'), 8);
            Array.Copy(cartao, 0, aux, 5, cartao.Length);

            aux[32] = 0xfc;
            aux[33] = 0x09;

            dataHora = DataHoraBytes();
            Array.Copy(dataHora, 0, aux, 40, 8);
            Array.Copy(DefinirTamanhoTemplate(template1Aux), 0, aux, 48, 2);
            Array.Copy(DefinirTamanhoTemplate(template2Aux), 0, aux, 50, 2);
            Array.Copy(template1Aux, 0, aux, 68, 404);

            if(template2Aux != null && template2Aux.Length > 0)
                Array.Copy(template2Aux, 0, aux, 472, 404);
            
            return aux;
        }

        /// <summary>
        /// Offline mode, or any emulated reader, waits for a reply in SolicitarResposta; only an
        /// online non-emulated reader goes to TratarRespostaBilhete.
        /// </summary>
        public override void DefinirEstadoInner(EquipamentoInner inner)
        {
            if (!Comunicacao.Maquina.getInstance().ModoOnline || Emulado)
            {
                inner.ProximoEstado = Comunicacao.Estados.SolicitarResposta.getInstance();
            }
            else
            {
                inner.ProximoEstado = Comunicacao.Estados.TratarRespostaBilhete.getInstance();
            }
        }

        public override String FormarModelo(EquipamentoInner inner, int posicao)
        {
            return inner.Pacote[posicao].ToString();
        }

        public override String FormarVersao(EquipamentoInner inner, int posicao)
        {
            // Prints two bytes as major and minor in decimal: 3 and 10 give "3.10".
            return inner.Pacote[posicao] + "." + inner.Pacote[posicao + 1];
        }

        public override String FormarCartao(EquipamentoInner inner, int posicao)
        {
            // Reads 16 bytes as ASCII starting at posicao; the byte-array overload further down
            // does the same from byte 1.
            return System.Text.Encoding.ASCII.GetString(inner.Pacote, posicao, 16);
        }

        public override int DefinirTempoRequisicao()
        {
            return 7;
        }

        /// <summary>
        /// Reports whether enrollment is over. Any result other than 1 ends it. A result of 1 ends
        /// it only at template step 1 for non-emulated readers and at step 2 for emulated ones, so
        /// a successful emulated step 1 continues. In both tests &amp;&amp; binds before ||.
        /// </summary>
        public override bool FinalizaCadastro(byte resultado, AbstractRequisicao requisicao)
        {
            if (Emulado)
            {
               return FinalizaEmulado(resultado, requisicao);
            }
            else
            {
                return FinalizaNaoEmulado(resultado, requisicao);
            }
        }

        private bool FinalizaNaoEmulado(byte resultado, AbstractRequisicao requisicao)
        {
            if (requisicao.SolicitarTemplate == 1 && resultado == 1 || resultado != 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool FinalizaEmulado(byte resultado, AbstractRequisicao requisicao)
        {
            if (requisicao.SolicitarTemplate == 2 && resultado == 1 || resultado != 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the prompt for the current template step, then queues a beep (EnviarBip) followed
        /// by a wait for the reply (SolicitarResposta).
        /// </summary>
        public override void EnvioMensagemCadastro(EquipamentoInner inner)
        {
            inner.MensagemPadrao = DefinirMensagemRequisicao(inner.requisicao.SolicitarTemplate);
            inner.EstadoAtual = Comunicacao.Estados.EnviarBip.getInstance();
            inner.EstadoSubsequente = Comunicacao.Estados.SolicitarResposta.getInstance();
        }

        /// <summary>
        /// Writes the ASCII bytes of the card from posicao onward with no length check. In a
        /// 17-byte request starting at 1, a card longer than 16 characters throws
        /// IndexOutOfRangeException. Characters outside ASCII are written as '?'.
        /// </summary>
        public void MontarUsuarioAscii(ref Byte[] pacote, int posicao, String cartao)
        {
            int posArray = posicao;
            Byte[] c = System.Text.ASCIIEncoding.ASCII.GetBytes(cartao);

            for (int i = 0; i < c.Length; i++)
            {
                pacote[posArray] = c[i];
                posArray++;
            }
        }

        /// <summary>
        /// Emulated Light cards are padded to 8 digits and other emulated cards to 10 ("42" gives
        /// "0000000042"). Non-emulated cards are written as given.
        /// </summary>
        public override void MontarUsuario(ref byte[] pacote, int posicao, string cartao)
        {       
                if (Emulado && Light)
                {
                    cartao = cartao.PadLeft(8, '0');                    
                }
                else if (Emulado)
                {             
                    cartao = cartao.PadLeft(10, '0');                    
                }
        
            MontarUsuarioAscii(ref pacote, posicao, cartao);
        }

        public override byte ComandoRequisicao()
        {
            return 0x78;
        }

        public override byte ComandoReceberUsuarioBio()
        {
            if (Emulado)
            {
                return 0xdd;
            }
            else
            {
                return 0xe7;
            }
        }

        /// <summary>
        /// Builds a 17-byte list request whose command byte is 11 for non-emulated readers and 10
        /// for emulated ones.
        /// </summary>
        public override byte[] MontarRequisicaoListaUsuariosBio()
        {
            ComandoResposta = 220;
            byte[] pacote = new byte[17];

            if (!Emulado)
            {
                pacote[0] = 11;
            }
            else
            {
                pacote[0] = 10;
            }

            return pacote;
        }

        /// <summary>
        /// Settings are sent in EnviarAjusteBio, after which the inner waits in Espera.
        /// </summary>
        public override void DefinirEstadoAjustesBio(EquipamentoInner innerAtual)
        {
            innerAtual.EstadoProcesso = Brimeno.ComunicacaoBio.Comunicacao.Estados.EnviarAjusteBio.getInstance();
            innerAtual.ProximoEstado = Brimeno.ComunicacaoBio.Comunicacao.Estados.Espera.getInstance();
        }

        /// <summary>
        /// Gives the reply timeout per request type from a table built on each call: 20
        /// (SolicitarTemplate's type) gives 60, 21 (ExcluirTemplate's type) gives 30, 121 and 131
        /// give 50, and anything else gives 20. A key of 0 means the current Comando, 0x78 = 120
        /// after setup, which is not in the table and so gets 20. VerificarUsuarioBio's type 0x1e =
        /// 30 also gets 20.
        /// </summary>
        public override int DefinirTempoRespostaRequisicao(byte Key)
        {
            Dictionary<byte, int> dicBio = new Dictionary<byte, int>();
            dicBio.Add(20, 60);
            dicBio.Add(21, 30);
            dicBio.Add(121, 50);
            dicBio.Add(131, 50);
            Key = Key == 0 ? this.Comando : Key;
            return (!dicBio.ContainsKey(Key) ? 20 : dicBio[Key]);
        }

        public override String FormarModelo(byte[] pacote)
        {
            return pacote[1].ToString();
        }

        public override String FormarVersao(byte[] pacote)
        {            
            return pacote[1] + "." + pacote[2];
        }

        public override String FormarCartao(byte[] pacote)
        {            
            return System.Text.Encoding.ASCII.GetString(pacote, 1, 16);           
        }

        /// <summary>
        /// Reads bytes 1 and 2 as a big-endian count, reversed for BitConverter on a little-endian
        /// host, so 0x01 0x2C gives 300. Values from 0x8000 up come out negative as Int16.
        /// </summary>
        public override Int16 NumeroUsuarioCadastrados(byte[] pacote)
        {
            byte[] Tamanho = new byte[2];
            Array.Copy(pacote, 1, Tamanho, 0, 2);
            Array.Reverse(Tamanho);
            return BitConverter.ToInt16(Tamanho, 0);
        }

        /// <summary>
        /// Sets Comando to 0x85 and copies the 13 stored settings into a 16-byte block, replacing
        /// any value outside its range with a default. Byte 0 must be 1, 2, 4 or 8, otherwise 2.
        /// Byte 3 must be 6 to 9, otherwise 8, so 5 becomes 8. Bytes 7 and 8 must be 0 or 1. Bytes
        /// 13 to 15 stay zero. Because bytes are unsigned, the &gt;= 0 tests always hold, and only
        /// the upper limit matters for bytes 1, 2 and 12.
        /// </summary>
        public override byte[] MontarAjustesBio()
        {
            Comando = 0x85;
            byte[] Ajustes = new byte[16];
            Ajustes[0] = this.Ajustes[0] == 1 || this.Ajustes[0] == 2 || this.Ajustes[0] == 4 || this.Ajustes[0] == 8 ? this.Ajustes[0] : (byte)2;
            Ajustes[1] = this.Ajustes[1] >= 0 && this.Ajustes[1] <= 100 ? this.Ajustes[1] : (byte)40;
            Ajustes[2] = this.Ajustes[2] >= 0 && this.Ajustes[2] <= 100 ? this.Ajustes[2] : (byte)20;
            Ajustes[3] = this.Ajustes[3] >= 6 && this.Ajustes[3] <= 9 ? this.Ajustes[3] : (byte)8;
            Ajustes[4] = this.Ajustes[4] >= 1 && this.Ajustes[4] <= 9 ? this.Ajustes[4] : (byte)5;
            Ajustes[5] = this.Ajustes[5] >= 30 && this.Ajustes[5] <= 100 ? this.Ajustes[5] : (byte)40;
            Ajustes[6] = this.Ajustes[6] >= 10 && this.Ajustes[6] <= 100 ? this.Ajustes[6] : (byte)30;
            Ajustes[7] = this.Ajustes[7] <= 1 ? this.Ajustes[7] : (byte)0;
            Ajustes[8] = this.Ajustes[8] <= 1 ? this.Ajustes[8] : (byte)0;
            Ajustes[9] = this.Ajustes[9] >= 1 && this.Ajustes[9] <= 10 ? this.Ajustes[9] : (byte)5;
            Ajustes[10] = this.Ajustes[10] >= 10 && this.Ajustes[10] <= 70 ? this.Ajustes[10] : (byte)50;
            Ajustes[11] = this.Ajustes[11] >= 10 && this.Ajustes[11] <= 255 ? this.Ajustes[11] : (byte)70;
            Ajustes[12] = this.Ajustes[12] >= 0 && this.Ajustes[12] <= 4 ? this.Ajustes[12] : (byte)1;
            return Ajustes;
        }
    }
}
