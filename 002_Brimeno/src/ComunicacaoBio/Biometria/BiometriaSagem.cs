/*
 * Specializes Biometria for one biometric module model by building its fixed-size outgoing frames
 * and reading fields out of its replies. Request and settings frames are 18 bytes, with 2 in byte
 * 0 and a request code in byte 1. Template uploads are 273 or 529 bytes, depending on whether a
 * second template is present. A received template packet is turned back into a user id and hex
 * strings on the request object. Several builders also write ComandoResposta or Comando, fields
 * shared with the base class, so calling a builder changes what those fields hold afterwards.
 * DefinirEstadoInner and DefinirEstadoAjustesBio set the states an EquipamentoInner passes through
 * after a request.
 */
using System;
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria
{
    class BiometriaSagem : Biometria
    {
        /// <summary>
        /// Fixes the values the base class uses for this model; TamanhoPacoteReceber of 272 is the
        /// byte count asked for when ReceberTemplateSensorBio receives a template, and
        /// PosicaoInicial of 2 equals the offset the byte[] overloads below read from.
        /// </summary>
        public BiometriaSagem()
        {
            Comando                     = 0x8C;
            ComandoResposta             = 0xF0;
            ListaUsuarios               = new List<string>();
            TamanhoPacoteReceber        = 272;
            PosicaoInicial              = 2;
            TempoRespostaRequisicaoBio  = 070;
            AguardandoModeloBio         = false;
            UsuariosSemDigital          = new BioVariavel();
        }

        /// <summary>
        /// Reads the packet last stored in Template: the user id comes from the helper with leading
        /// zeros removed ("0001234" becomes "1234", all zeros become empty), and the first template
        /// is turned to hex from bytes 17 to 272.
        /// </summary>
        public override void MontarDigitalRecebida(AbstractRequisicao requisicao)
        {

            Byte[] template         = Template;
            requisicao.Usuario      = MontarUsuarioDigitalSagem(template).TrimStart(new char[] { '0' });
            requisicao.Template1    = DecimalToHex(template, 17, 256);
            // A packet of at most 273 bytes holds only one template, so the second is a copy of
            // the first; a longer packet gives a second template read from byte 273 on.
            if (template.Length <= 273)
            {
                requisicao.Template2 = requisicao.Template1;
            }
            else
                requisicao.Template2 = DecimalToHex(template, 273, 256);            
        }

        /// <summary>
        /// Builds the 18-byte request frame with 2 in byte 0, the request code in byte 1 and zeros
        /// elsewhere; the length agrees with TamanhoRequisicao.
        /// </summary>
        public override byte[] MontarRequisicao(byte requisicao)
        {
            ComandoResposta = 0XF0;
            byte[] buffer = new byte[18];
            buffer[0] = 2;
            buffer[1] = requisicao;
            return buffer;
        }

        public override Int32 TamanhoRequisicao()
        {
            return 18;
        }

        /// <summary>
        /// Frame layout: byte 0 is 2, bytes 1 on hold the converted user id, byte 12 the template
        /// count, bytes 13 to 16 zero flags, bytes 17 to 272 the first template and bytes 273 to
        /// 528 the second, if there is one.
        /// </summary>
        public override byte[] MontarTemplateEnvio(AbstractRequisicao requisicao)
        {
            try
            {
                ComandoResposta         = 0XF0;

                // A string template is padded with '0' to 512 hex characters, which gives 256
                // bytes. A byte template is padded with zeros to 256. A missing second template
                // (null or empty) gives the one-template frame.
                Byte[] template1        = requisicao.TemplateString  ? Utils.FormarTemplate(requisicao.Template1.PadRight(512, '0')) 
                                            : requisicao.bTemplate1 != null && requisicao.bTemplate1.Length > 0 ? CompletaTemplate(requisicao.bTemplate1) : requisicao.bTemplate1;

                Byte[] template2        = requisicao.TemplateString  ? (string.IsNullOrEmpty(requisicao.Template2) ? null : Utils.FormarTemplate(requisicao.Template2.PadRight(512, '0')))
                                            : requisicao.bTemplate2 != null && requisicao.bTemplate2.Length > 0 ? CompletaTemplate(requisicao.bTemplate2) : requisicao.bTemplate2;

                Byte[] command          = new byte[] { 2 };
                Byte[] flags            = new Byte[4];
                Byte[] kindId           = new Byte[11];
                Byte[] buffer           = new byte[(template2 == null || template2.Length <= 0) ? 273 : 529];

                Array.Copy(command, 0, buffer, 0, 1);

                // The user id is left-padded with '0' to 16 characters before conversion, so
                // "1234" is converted as "0000000000001234".
                kindId                  = ConverterNumeroCartaoParaBCDMaisUm(requisicao.Usuario.PadLeft(16, '0'), 8);
                Array.Copy(kindId, 0, buffer, 1, kindId.Length);
                // Gives 1 when there is no second template and 2 otherwise, by the same test that
                // chose the 273 or 529 byte buffer.
                buffer[12]              = (template2 == null || template2.Length <= 0) ? (byte)1 : (byte)2;
                Array.Copy(flags, 0, buffer, 13, 4);
                Array.Copy(template1, 0, buffer, 17, 256);
                if (template2 != null && template2.Length > 0)
                {
                    Array.Copy(template2, 0, buffer, 273, 256);
                }
                return buffer;
            }
            catch (Exception)
            {
                // Any failure above, such as a null user or a byte template over 256 bytes in
                // CompletaTemplate, becomes this one Exception, and the original exception is not
                // attached.
                throw new Exception("Não foi possível enviar o template. Por favor, verifique se o template está com um formato correto.");                
            }
        }

        /// <summary>
        /// Both modes first wait in Espera; offline, the next state is SolicitarResposta, and
        /// online it is TratarRespostaBilhete.
        /// </summary>
        public override void DefinirEstadoInner(EquipamentoInner inner) {
            if (!Brimeno.ComunicacaoBio.Comunicacao.Maquina.getInstance().ModoOnline)
            {
                inner.EstadoAtual   = Espera.getInstance();
                inner.ProximoEstado = SolicitarResposta.getInstance();
            }
            else {
                inner.EstadoAtual   = Espera.getInstance();
                inner.ProximoEstado = TratarRespostaBilhete.getInstance();
             }
        }
        
        public override String FormarModelo(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }

        public override String FormarVersao(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }

        /// <summary>
        /// Copies 8 bytes from posicao and converts them with BCDToDecSub using -1, so the packet
        /// needs at least posicao + 8 bytes.
        /// </summary>
        public override String FormarCartao(EquipamentoInner inner, int posicao) {
            Byte[] arrCartao = new Byte[8];
            Array.Copy(inner.Pacote, posicao, arrCartao, 0, 8);
            return BCDToDecSub(arrCartao, -1);
        }

        public override Int32 DefinirTempoRequisicao() {
            return 30;
        }
        
        /// <summary>
        /// Always reports the registration as finished, whatever the result byte.
        /// </summary>
        public override bool FinalizaCadastro(byte resultado, AbstractRequisicao requisicao) {
            return true;
        }

        /// <summary>
        /// Does nothing for this model.
        /// </summary>
        public override void EnvioMensagemCadastro(EquipamentoInner inner) { }

        public override void MontarUsuario(ref Byte[] pacote, int posicao, String cartao)
        {
            MontarUsuarioFPID(ref pacote, posicao, cartao);
        }

        public override byte ComandoRequisicao()
        {
            return 0x8C;
        }

        public override byte ComandoReceberUsuarioBio()
        {
            return 0xE7;
        }
        /// <summary>
        /// Same 18-byte layout as MontarRequisicao, with request code 0x0b.
        /// </summary>
        public override Byte[] MontarRequisicaoListaUsuariosBio()
        {
            ComandoResposta = 0xF0;
            Byte[] buffer = new byte[18];
            buffer[0] = 2;
            buffer[1] = 0x0b;
            return buffer;
        }

        /// <summary>
        /// Queues the settings request: EstadoProcesso sends a new AjustesBio request, and Espera
        /// follows it.
        /// </summary>
        public override void DefinirEstadoAjustesBio(EquipamentoInner innerAtual)
        {
            innerAtual.EstadoProcesso = Brimeno.ComunicacaoBio.Comunicacao.Estados.EnviarRequisicao.getInstance();
            innerAtual.requisicao = new Brimeno.ComunicacaoBio.Biometria.Requisicao.AjustesBio();
            innerAtual.ProximoEstado = Espera.getInstance();
        }

        /// <summary>
        /// Looks up the reply time by request code: 20 gives 40, 21 gives 55, 131 gives 50 and any
        /// other code gives 20. A code of 0 is treated as 131, so it gives 50; a code of 7 gives
        /// 20.
        /// </summary>
        public override int DefinirTempoRespostaRequisicao(byte Key)
        {
            Dictionary<byte, Int32> tempoExecucaoListaUsuarios = new Dictionary<byte, Int32>();

            tempoExecucaoListaUsuarios.Add((byte)20, 40);
            tempoExecucaoListaUsuarios.Add((byte)21, 55);
            tempoExecucaoListaUsuarios.Add((byte)131, 50);

            Key = Key == 0 ? (byte)131 : Key;

            if (!tempoExecucaoListaUsuarios.ContainsKey(Key))
                return 20;

            return tempoExecucaoListaUsuarios[Key];
        }

        public override String FormarModelo(byte[] pacote)
        {
            return FormatarAscii(pacote, 2);
        }

        public override String FormarVersao(byte[] pacote)
        {
            return FormatarAscii(pacote, 2);
        }

        /// <summary>
        /// These byte[] overloads read from the fixed offset 2 instead of a given position.
        /// </summary>
        public override String FormarCartao(byte[] pacote)
        {
            Byte[] arrCartao = new Byte[8];
            Array.Copy(pacote, 2, arrCartao, 0, 8);
            return BCDToDecSub(arrCartao, -1);
        }

        /// <summary>
        /// On a little-endian host, the reversal makes bytes 2 and 3 read as a big-endian 16-bit
        /// count: 0x01, 0x2C gives 300, and a first byte of 0x80 or more gives a negative value.
        /// </summary>
        public override Int16 NumeroUsuarioCadastrados(byte[] pacote) {
            byte[] valor = new byte[2];
            Array.Copy(pacote, 2, valor, 0, 2);
            Array.Reverse(valor);
            return BitConverter.ToInt16(valor, 0);
        }

        /// <summary>
        /// Builds the 18-byte settings frame from the first four Ajustes bytes, replacing any value
        /// outside its range with a default: byte 2 keeps 4 or 5, else 5; byte 3 keeps 3 to 9, else
        /// 5; byte 4 keeps 0 or 1, else 0; byte 5 keeps 0 to 4, else 0. For example, an Ajustes[1]
        /// of 12 becomes 5.
        /// </summary>
        public override Byte[] MontarAjustesBio() 
        {
             // This builder sets Comando, where the other builders set ComandoResposta.
             Comando = 0x8C;
            Byte[] arrRetorno = new Byte[18];                      
            arrRetorno[0]   = 0x02;
            arrRetorno[1]   = 0x3d;
            arrRetorno[2]   = (Ajustes[0] >= 4 && Ajustes[0] <= 5) ? Ajustes[0] : (byte)5;
            arrRetorno[3]   = (Ajustes[1] >= 3 && Ajustes[1] <= 9) ? Ajustes[1] : (byte)5;
            arrRetorno[4]   = (((Ajustes[2] == 0) || (Ajustes[2] == 1)) ? Ajustes[2] : (byte)0);
            arrRetorno[5]   = ((Ajustes[3] < 0) || (Ajustes[3] > 4)) ? (byte)0 : Ajustes[3];
            return arrRetorno;
        }

        /// <summary>
        /// Copies the given bytes into a zeroed 256-byte array, so a 200-byte template gets 56
        /// trailing zeros; more than 256 bytes makes Array.Copy throw.
        /// </summary>
        private byte[] CompletaTemplate(byte[] bTemplate)
        {
            byte[] template = new byte[256];
            Array.Copy(bTemplate, 0, template, 0, bTemplate.Length);
            return template;
        }
    }
}
