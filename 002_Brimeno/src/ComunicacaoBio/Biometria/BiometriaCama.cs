/*
 * Reader protocol built on 18-byte request frames, each holding 0x01 and the request type, with
 * replies expected under command 0xF0. Template frames start with 0x55 0x55 0xAA 0xAA and carry
 * the id at offset 5, two template lengths at 48 and 50, and 502-byte templates at 68 and, in
 * 1072-byte frames, at 570. MontarTemplateEnvio builds that layout and MontarDigitalRecebida reads
 * it back from Template. The reply delay per request type and the next state after a send depend
 * on the request and on Maquina's online mode.
 */
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeno.ComunicacaoBio.Biometria
{
    /// <summary>
    /// Neste arquivo todos os métodos que por ventura forem iguais ao arquivo BiometriaEmulada)
    /// serão documentados neste arquivo.
    /// </summary>
    public class BiometriaCama : Biometria
    {
        public BiometriaCama()
        {
            Comando = 0x8C;                                 //Possui comensageamento
            ComandoResposta = 0xF0;                     //Possui comensageamento
            ListaUsuarios = new List<string>();           //Possui comensageamento 
            // Size of a one-template frame: 68 header bytes plus 502 template bytes.
            TamanhoPacoteReceber = 570;
            PosicaoInicial = 2;                                 //Possui comensageamento 
            // Replaced by DefinirTempoRespostaRequisicao on every SolicitarResposta pass.
            TempoRespostaRequisicaoBio = 70;
            AguardandoModeloBio = false;                    //Possui comensageamento 
            UsuariosSemDigital = new BioVariavel();
        }



        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="requisicao"></param>
        /// <returns></returns>
        public override void MontarDigitalRecebida(AbstractRequisicao requisicao)
        {
            // Template holds a frame in the MontarTemplateEnvio layout; a 570-byte frame yields
            // the first template twice. Id bytes 0x01 six times, then 0x13 0x35, decode to
            // "0000000000001234", and trimming gives "1234".
            byte[] pacote = Template;


            requisicao.Usuario = MontarUsuarioDigitalNaoEmulada(pacote).TrimStart('0');
            requisicao.Template1 = DecimalToHex(pacote, 68, 502);
            requisicao.Template2 = (pacote.Length > 570) ? DecimalToHex(pacote, 570, 502) : requisicao.Template1;

        }


        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="requisicao"></param>
        /// <returns></returns>
        public override byte[] MontarRequisicao(byte requisicao)
        {
            // Request frame: 0x01, the request type, then zeros; SolicitarResposta then waits for
            // a reply with command 0xF0.
            ComandoResposta = 0xF0;
            byte[] pacoteEnviar = new byte[18];

            pacoteEnviar[0] = 0x01;
            pacoteEnviar[1] = requisicao;
            return pacoteEnviar;
        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="requisicao"></param>
        /// <returns></returns>

        public override int TamanhoRequisicao()
        {
            // SolicitarResposta also uses this as the reply length, so replies are read as 18
            // bytes.
            return 18;
        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="requisicao"></param>
        /// <returns></returns>
        public override byte[] MontarTemplateEnvio(AbstractRequisicao requisicao)
        {
            try
            {
                ComandoResposta = 0xF0;
                // Templates arrive either as hex strings, converted by Utils.FormarTemplate, or as
                // raw bytes.
                var template1 = (requisicao.TemplateString) ? Utils.FormarTemplate(requisicao.Template1) : requisicao.bTemplate1;
                var template2 = (requisicao.TemplateString) ? Utils.FormarTemplate(requisicao.Template2) : requisicao.bTemplate2;
                var inicio = new byte[] { 0x55, 0x55, 0xAA, 0xAA };//bytes inicio
                var temporarioBytesUsuario = new byte[11];

                // A second template grows the frame from 570 to 1072 bytes (570 + 502).
                var tamTemplate = (template2 != null && template2.Length != 0) ? 1072 : 570;

                byte[] msgEnviar = new byte[tamTemplate];
                Array.Copy(inicio, 0, msgEnviar, 0, 4);
                msgEnviar[4] = 0x00;

                // The id is padded to 16 digits and packed into 8 bytes at offsets 5 to 12.
                temporarioBytesUsuario = ConverterNumeroCartaoParaBCDMaisUm(requisicao.Usuario.PadLeft(16, '0'), 8);

                Array.Copy(temporarioBytesUsuario, 0, msgEnviar, 5, temporarioBytesUsuario.Length);
                // Big-endian lengths go at offsets 48 and 50; a null second template writes 0x00
                // 0x00 through DefinirTamanhoTemplate's fallback.
                Array.Copy(DefinirTamanhoTemplate(template1), 0, msgEnviar, 48, 2);
                Array.Copy(DefinirTamanhoTemplate(template2), 0, msgEnviar, 50, 2);
                // Each template must hold at least 502 bytes, and only the first 502 are sent.
                Array.Copy(template1, 0x0, msgEnviar, 68, 502);
                if (template2 != null && template2.Length > 0)
                {
                    Array.Copy(template2, 0x0, msgEnviar, 570, 502);
                }
                return msgEnviar;

            }
            catch (Exception)
            {
                // Any failure, such as a short template or an id with non-hex characters, surfaces
                // as this one message.
                throw new Exception("Não foi possível enviar o template. Por favor, verifique se o template está com um formato correto.");
            }

        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="inner"></param>
        public override void DefinirEstadoInner(EquipamentoInner inner)
        {
            // Both modes wait first; offline, the next step polls the reply through
            // SolicitarResposta, and online it goes to TratarRespostaBilhete.
            if (!Maquina.getInstance().ModoOnline)
            {
                inner.EstadoAtual = Espera.getInstance();
                inner.ProximoEstado = SolicitarResposta.getInstance();
            }
            else
            {


                inner.EstadoAtual = Espera.getInstance();
                inner.ProximoEstado = TratarRespostaBilhete.getInstance();
            }

        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="posicao"></param>
        /// <returns></returns>
        public override string FormarModelo(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="posicao"></param>
        /// <returns></returns>
        public override string FormarVersao(EquipamentoInner inner, int posicao)
        {
            return FormatarAscii(inner.Pacote, posicao);
        }
        /// <summary>
        /// NA BiometriaEmulada
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="posicao"></param>
        /// <returns></returns>
        public override string FormarCartao(EquipamentoInner inner, int posicao)
        {
            // Eight bytes from posicao, each lowered by one, with zero bytes skipped.
            var cartaoTMP = new byte[8];
            Array.Copy(inner.Pacote, posicao, cartaoTMP, 0, 8);
            return BCDToDecSub(cartaoTMP, -1);
        }

        public override int DefinirTempoRequisicao()
        {
            return 30;
        }
        public override bool FinalizaCadastro(byte resultado, AbstractRequisicao requisicao)
        {
            // Always reports the enrollment as finished, whatever resultado holds.
            return true;
        }

        public override void EnvioMensagemCadastro(EquipamentoInner inner)
        { }

        public override void MontarUsuario(ref byte[] pacote, int posicao, string cartao)
        { MontarUsuarioFPID(ref pacote, posicao, cartao); }

        /// <summary>
        /// Same byte as the Comando set in the constructor.
        /// </summary>
        public override byte ComandoRequisicao()
        { return 0x8C; }

        public override byte ComandoReceberUsuarioBio()
        { return 0xE7; }

        public override byte[] MontarRequisicaoListaUsuariosBio()
        {
            // Same frame shape as MontarRequisicao, with type 0x0B.
            ComandoResposta = 0xF0;
            byte[] pacoteEnviar = new byte[18];

            pacoteEnviar[0] = 0x01;
            pacoteEnviar[1] = 0x0B; //listar usuarios
            return pacoteEnviar;
        }

        public override void DefinirEstadoAjustesBio(EquipamentoInner innerAtual)
        {
            // Queues an AjustesBio request: the process state sends it, and the state after that
            // waits.
            innerAtual.EstadoProcesso = EnviarRequisicao.getInstance();
            innerAtual.requisicao = new AjustesBio();
            innerAtual.ProximoEstado = Espera.getInstance();
        }

        public override int DefinirTempoRespostaRequisicao(byte Key)
        {
            // Reply delay in milliseconds per request type, rebuilt on each call. Type 0 counts as
            // 131 (50 ms), types 20 and 21 get 40 and 55, and any other type gets 20.
            var dictMensagens = new Dictionary<byte, int>();
            dictMensagens.Add(20, 40);
            dictMensagens.Add(21, 55);
            dictMensagens.Add(131, 50);

            Key = (Key == 0) ? (byte)131 : Key;

            if (!dictMensagens.ContainsKey(Key))
            {
                return 20;
            }
            else
            {
                return dictMensagens[Key];
            }
        }


        public override string FormarModelo(byte[] pacote)
        {
            // Model and version replies both carry 16 ASCII bytes at offset 2.
            return FormatarAscii(pacote, 2);
        }
        /// <summary>
        /// Método que formata a versão na requisição 10 e 14 recebidas
        /// </summary>
        /// <param name="pacote"></param>
        /// <returns></returns>
        public override string FormarVersao(byte[] pacote)
        {
            return FormatarAscii(pacote, 2);
        }
        public override string FormarCartao(byte[] pacote)
        {
            var cartaoTMP = new byte[8];
            Array.Copy(pacote, 2, cartaoTMP, 0, 8);
            return BCDToDecSub(cartaoTMP, -1);
        }

        public override short NumeroUsuarioCadastrados(byte[] pacote)
        {
            // Count is a big-endian 16-bit value at offsets 2 and 3, so 0x01 0x2C gives 300; it is
            // reversed for BitConverter on a little-endian host.
            var fieldSize = new byte[2];
            Array.Copy(pacote, 2, fieldSize, 0, 2);
            Array.Reverse(fieldSize);
            return BitConverter.ToInt16(fieldSize, 0);
        }

        public override byte[] MontarAjustesBio()
        {
            // Ajustes must hold at least three bytes, and out-of-range values fall back. Byte 0
            // outside 1 to 5 becomes 3, byte 1 above 60 becomes 5, and byte 2 other than 0 or 1
            // becomes 1. So {9, 70, 2} is sent as 3, 5, 1 after type 0x3D.
            Comando = 0x8C;
            byte[] pacoteEnviar = new byte[18];

            pacoteEnviar[0] = 0x01;
            pacoteEnviar[1] = 0x3D;
            pacoteEnviar[2] = (Ajustes[0] >= 1 && Ajustes[0] <= 5) ? Ajustes[0] : (byte)0x03;
            pacoteEnviar[3] = (Ajustes[1] >= 0 && Ajustes[1] <= 60) ? Ajustes[1] : (byte)0x05;
            pacoteEnviar[4] = (Ajustes[2] == 0 || Ajustes[2] == 1) ? Ajustes[2] : (byte)0x01;

            return pacoteEnviar;
        }
    }
}
